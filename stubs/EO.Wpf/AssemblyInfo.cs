// Plain stand-in for EO.Wpf: maps the XAML namespace http://www.essentialobjects.com/wpf/ to the stand-in controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.essentialobjects.com/wpf/", "EO.Wpf")]
