// Small working replacement for Prism: maps the XAML namespace http://prismlibrary.com/ onto the
// CLR namespaces whose attached properties the views set (RegionManager.RegionName,
// ViewModelLocator.AutoWireViewModel).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
