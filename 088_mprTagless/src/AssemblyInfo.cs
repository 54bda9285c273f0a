using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyDescription("Пакетное управление свойством \"Без бирок\"")]
[assembly: AssemblyVersion("1.7.11.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: ComVisible(false)]
