// Stand-in for Xceed's Extended WPF Toolkit: the XAML namespace the toolkit's controls are named under.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
