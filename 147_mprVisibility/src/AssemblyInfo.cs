using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Видимость элементов в видах")]
[assembly: AssemblyDescription("Плагин для установки видимости категорий, типов линий, связей, типов, фильтров рабочих наборов и других объектов модели и надстроек в видах.\r\n\r\nМодуль проекта ModPlus.")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("© Example Author, ModPlus")]
[assembly: AssemblyProduct("mprVisibility Plugin")]
[assembly: AssemblyCopyright("Copyright © Example Author, ModPlus")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("720583f1-8080-4e87-9d87-c5b6fc061ed1")]

[assembly: AssemblyVersion("1.1.6.0")]
[assembly: AssemblyFileVersion("1.1.6.0")]

[assembly: NeutralResourcesLanguage("RU")]

// Allow your DLL to work with external .xaml-file without wrong style of UserControls
[assembly: ThemeInfo(
    ResourceDictionaryLocation.None, //where theme specific resource dictionaries are located
    //(used if a resource is not found in the page,
    // or application resource dictionaries)
    ResourceDictionaryLocation.SourceAssembly //where the generic resource dictionary is located
    //(used if a resource is not found in the page,
    // app, or any theme specific resource dictionaries)
)]
