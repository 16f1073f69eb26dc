// Plain stand-in for Xceed WPF Toolkit: maps the XAML namespace http://schemas.xceed.com/wpf/xaml/toolkit to the stand-in controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]
