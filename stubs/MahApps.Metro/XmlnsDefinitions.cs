// Stand-in for the outside library MahApps.Metro: maps its XAML namespace URI to the controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
