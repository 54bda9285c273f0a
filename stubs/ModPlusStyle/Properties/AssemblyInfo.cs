// Stand-in of ModPlusStyle: the XAML namespaces that the add-ins' windows map to the controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Controls")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Controls.Dialogs")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Services")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Helpers")]
[assembly: XmlnsPrefix("https://modplus.org/winfx/xaml/controls", "mps")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/pres/styles", "ModPlusStyle.Controls")]
[assembly: XmlnsPrefix("https://modplus.org/winfx/pres/styles", "mps")]
