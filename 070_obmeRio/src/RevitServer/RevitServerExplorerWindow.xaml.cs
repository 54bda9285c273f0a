using ModPlusStyle.Controls;
using ModPlusStyle.Controls.MultiSelectTreeView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;

namespace obmeRio.RevitServer
{
    /// <summary>
    /// Логика взаимодействия для RevitServerExplorerWindow.xaml
    /// </summary>
    public partial class RevitServerExplorerWindow : ModPlusWindow
    {
        /// <summary>
        /// Выбранные пути моделей
        /// </summary>
        public IEnumerable<string> SelectedModelPaths { get; private set; } = Array.Empty<string>();

        /// <summary>
        /// Создание нового экземпляра класса <see cref="RevitServerExplorerWindow"/>
        /// </summary>
        /// <param name="serverNames">Список имён серверов, которые необходимо отобразить при выборе сервера</param>
        /// <param name="serverVersion">Версия Revit</param>
        public RevitServerExplorerWindow(IList<string> serverNames, string serverVersion)
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
            Title = ModPlusAPI.Language.GetItem("revitServerWindowTitle");
            DataContext = new RevitServerExplorerContext(serverNames, serverVersion);
        }
        
        /// <summary>
        /// Выбранное, с помощью диалогового окна, имя сервера
        /// </summary>
        public string SelectedServerName { get; private set; }

        /// <summary>
        /// Runs when the OK button is clicked and closes the dialog with a positive result.
        /// </summary>
        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            // If no server has been chosen yet, SelectedServerName stays null and
            // SelectedModelPaths stays empty, but the dialog still closes with true.
            if (DataContext is RevitServerExplorerContext context
                && context.ServerViewModel is RevitServerViewModel vm)
            {
                SelectedServerName = vm.ServerName;
                // Собираем все отмеченные модели
                SelectedModelPaths = vm.GetCheckedModelPaths().ToList();
            }

            // DialogResult is true even when nothing is checked, so callers must check
            // SelectedModelPaths for emptiness themselves.
            DialogResult = true;
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // The Expanded event bubbles up from nested items, so OriginalSource is used to find
            // the item that actually opened.
            if (e.OriginalSource is TreeViewItem item
                && item.DataContext is RevitServerInfo node)
            {
                node.IsExpanded = true;
                // The command is optional. A null command leaves the node without its children
                // loaded.
                node.ExpandCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Конвертирует локальные пути в rsn пути
        /// </summary>
        public static IEnumerable<string> ConvertToRsnPaths(string serverName, IEnumerable<string> rawPaths)
        {
            foreach (string rawPath in rawPaths)
            {
                // Нормализуем в "/" и "|" -> "/"
                string normalized = rawPath
                    .Replace("\\", "/")
                    .Replace("|", "/");

                // Собираем rsn://ServerName/<путь>
                string rsnPath = "rsn://" + serverName + "/" + normalized;
                // This is lazy, so nothing is built until the caller enumerates the result.
                yield return rsnPath;
            }
        }
    }
}
