using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using mideDor.Model.Printer;

namespace mideDor.Services.Impl.Common
{
    /// <summary>
    /// Чтение и запись значений реестра Windows в ветке текущего пользователя (HKCU) - там виртуальные
    /// PDF принтеры хранят свои настройки
    /// </summary>
    public class WindowsRegistryManager
    {
        /// <summary>
        /// Существует ли раздел HKCU\<paramref name="path"/>
        /// </summary>
        public bool IsPathExists(string path)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(path))
                return key != null;
        }

        /// <summary>
        /// Создает раздел HKCU\<paramref name="path"/> (со всеми недостающими родительскими)
        /// </summary>
        public void CreateCurrentUserKey(string path)
        {
            Registry.CurrentUser.CreateSubKey(path)?.Dispose();
        }

        /// <summary>
        /// Удаляет раздел HKCU\<paramref name="path"/> со всеми вложенными, если он есть
        /// </summary>
        public void RemoveCurrentUserKey(string path)
        {
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }

        /// <summary>
        /// Значение раздела HKCU\<paramref name="address"/> с именем <paramref name="property"/> или null, если
        /// раздела или значения нет
        /// </summary>
        public RegistryValue GetCurrentUserValue(string address, string property)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(address))
            {
                var value = key?.GetValue(property, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                return value == null ? null : new RegistryValue(address, property, value, key.GetValueKind(property));
            }
        }

        /// <summary>
        /// Все значения раздела HKCU\<paramref name="path"/> (пусто, если раздела нет)
        /// </summary>
        public IEnumerable<RegistryValue> GetCurrentUserValues(string path)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                if (key == null)
                    return Enumerable.Empty<RegistryValue>();
                return key.GetValueNames()
                    .Select(name => new RegistryValue(
                        path,
                        name,
                        key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames),
                        key.GetValueKind(name)))
                    .ToList();
            }
        }

        /// <summary>
        /// Записывает значение (раздел создается, если его нет)
        /// </summary>
        /// <returns>true - значение записано</returns>
        public bool SetCurrentUserValue(RegistryValue registryValue)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(registryValue.Address))
                {
                    if (key == null)
                        return false;
                    key.SetValue(registryValue.Property, registryValue.Value, registryValue.RegistryValueKind);
                    return true;
                }
            }
            catch (System.Exception exception)
            {
                Commands.PrintCommand.Logger?.Warn(
                    $"[WindowsRegistryManager] HKCU\\{registryValue.Address} -> {registryValue.Property}: {exception.Message}",
                    nameof(SetCurrentUserValue));
                return false;
            }
        }

        /// <summary>
        /// Записывает значения в раздел HKCU\<paramref name="path"/>
        /// </summary>
        public void SetCurrentUserValues(string path, IEnumerable<RegistryValue> registryValues)
        {
            foreach (var registryValue in registryValues)
                SetCurrentUserValue(new RegistryValue(path, registryValue.Property, registryValue.Value, registryValue.RegistryValueKind));
        }
    }
}
