// Stand-in of ModPlusStyle: the XAML namespace that the add-ins' windows map to the controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Controls")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Controls.Dialogs")]
[assembly: XmlnsDefinition("https://modplus.org/winfx/xaml/controls", "ModPlusStyle.Services")]
[assembly: XmlnsPrefix("https://modplus.org/winfx/xaml/controls", "mps")]
