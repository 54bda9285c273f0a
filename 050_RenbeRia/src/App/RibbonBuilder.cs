using System.Linq;
using Autodesk.Windows;

namespace RenbeRia.App
{
    /// <summary>
    /// Помощники кнопок ленты ModPlus
    /// </summary>
    public static class RibbonBuilder
    {
        /// <summary>
        /// Имя для кнопки ленты: имя из нескольких слов переносится на вторую строку у пробела, ближайшего
        /// к середине
        /// </summary>
        /// <param name="name">Локальное имя плагина</param>
        public static string ConvertLName(string name)
        {
            if (string.IsNullOrEmpty(name) || !name.Contains(' '))
                return name;
            var middle = name.Length / 2;
            var split = Enumerable.Range(0, name.Length)
                .Where(i => name[i] == ' ')
                .OrderBy(i => System.Math.Abs(i - middle))
                .First();
            return name.Substring(0, split) + "\n" + name.Substring(split + 1);
        }

        /// <summary>
        /// Адрес справки плагина на сайте
        /// </summary>
        /// <param name="pluginName">Имя плагина</param>
        public static string GetHelpUrl(string pluginName) => "https://lanletro.org/help/" + pluginName;

        /// <summary>
        /// Скрыть подписи маленьких кнопок на вкладке ModPlus (остаются значки)
        /// </summary>
        public static void HideTextOfSmallButtons()
        {
            var tab = ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == "ModPlus");
            if (tab == null)
                return;
            foreach (var item in tab.Panels.SelectMany(p => p.Source.Items).OfType<RibbonItem>())
            {
                if (item.Size == RibbonItemSize.Standard)
                    item.ShowText = false;
            }
        }
    }
}
