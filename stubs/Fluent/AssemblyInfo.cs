// Plain stand-in for Fluent.Ribbon: maps the XAML namespace urn:fluent-ribbon to the stand-in controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
