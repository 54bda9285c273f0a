using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModPlusAPI.Abstractions;

namespace ModPlus.Helpers.Internal
{
    internal static class LoadPluginsHelper
    {
        /// <summary>
        /// Получить данные из типа в сборке плагина, предназначенной для сохранения в реестре с целью дальнейшего
        /// использования при загрузке плагинов в Renga
        /// </summary>
        /// <param name="loadedFuncAssembly">Загруженная сборка с плагином</param>
        /// <param name="fileName">Имя файла плагина</param>
        /// <returns></returns>
        internal static LoadedPlugin GetDataFromPluginInterface(Assembly loadedFuncAssembly, string fileName)
        {
            // Types that failed to load are skipped, so one broken type does not prevent finding
            // the plugin.
            var types = GetLoadableTypes(loadedFuncAssembly);
            foreach (Type type in types)
            {
                // The interface is matched by name only. The first type that both matches and
                // casts to the interface is used, and later ones are ignored.
                var pluginType = type.GetInterface(nameof(IModPlusPluginForRengaWithVersion));
                if (pluginType != null)
                {
                    // Requires a public parameterless constructor. Activator throws otherwise, and
                    // the exception is not caught here. A name match that fails the cast moves the
                    // search on.
                    if (Activator.CreateInstance(type) is IModPlusPluginForRengaWithVersion plugin)
                    {
                        return new LoadedPlugin
                        {
                            Name = plugin.Name,
                            AvailRengaVersion = plugin.AvailRengaVersion,
                            ViewTypes = plugin.ViewTypes,
                            UiLocation = plugin.UiLocation,
                            ContextMenuShowCase = plugin.ContextMenuShowCase,
                            IsAddingToMenuBySelf = plugin.IsAddingToMenuBySelf,
                            PluginAssembly = loadedFuncAssembly
                        };
                    }
                }
            }

            // Null means no loadable type implements the plugin interface.
            return null;
        }

        /// <summary>
        /// Гарантирует возврат списка, если невозможно загрузить
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            // Throws for a null assembly instead of returning an empty list.
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));

            IEnumerable<Type> types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load are null in Types, so only the loaded ones are kept.
                types = e.Types.Where(t => t != null);
            }

            return types;
        }
    }
}
