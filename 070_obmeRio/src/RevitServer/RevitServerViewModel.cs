using ModPlusAPI.Mvvm;

namespace obmeRio.RevitServer
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using ServerClient;

    /// <summary>
    /// Модель представления сервера Revit
    /// </summary>
    public class RevitServerViewModel
    {
        /// <summary>
        /// Создание нового экземпляра класса <see cref="RevitServerViewModel"/>
        /// </summary>
        /// <param name="serverName">Имя сервера</param>
        /// <param name="serverVersion">Версия Revit</param>
        public RevitServerViewModel(string serverName, string serverVersion)
        {
            ServerName = serverName;
            ServerVersion = serverVersion;
            // One client is built per view model, and every node below the root reaches the server
            // through it.
            IRevitServerClient client = new RevitServerClientBuilder()
                .SetServerName(serverName)
                .SetServerVersion(serverVersion)
                .SetJsonSerializer(new JsonNetSerializer())
                .Build();
            var serverInfo = new RevitServerInfo(client);

            // Загружаем корневую папку
            serverInfo.ExpandCommand.Execute(null);
            // Root holds the root node's children, not the node itself, so the top level of the
            // tree is the server's first folder level.
            Root = serverInfo.Children;
        }

        /// <summary>
        /// Имя сервера
        /// </summary>
        public string ServerName { get; }

        /// <summary>
        /// Версия Revit
        /// </summary>
        public string ServerVersion { get; }

        /// <summary>
        /// Корневые элементы для <see cref="RevitServerExplorerContext.ServerViewModel"/>
        /// </summary>
        public ObservableCollection<RevitServerInfo> Root { get; }

        /// <summary>
        /// Возвращает пути всех RevitModelInfo с IsChecked == true
        /// </summary>
        public IEnumerable<string> GetCheckedModelPaths()
        {
            // Обходим каждый корневой элемент
            foreach (var serverInfo in Root)
            {
                // Обход рекурсивно по потомкам
                foreach (string modelPath in GetCheckedModelPaths(serverInfo))
                    yield return modelPath;
            }
        }

        /// <summary>
        /// Walks the tree depth-first. A folder whose children were never loaded is skipped, so
        /// models inside folders the user never expanded are not returned, even if the folder
        /// itself is checked. Only IsChecked equal to true counts.
        /// </summary>
        private IEnumerable<string> GetCheckedModelPaths(RevitServerInfo revitServerInfo)
        {
            // Если элемент — модель и IsChecked == true, возвращаем её Path
            if (revitServerInfo is RevitModelInfo model && revitServerInfo.IsChecked == true)
                yield return model.Path;

            // Иначе, если это папка и она уже раскрылась, рекурсивно обходим детей
            if (revitServerInfo is RevitFolderInfo folder && revitServerInfo.ChildrenLoaded)
            {
                foreach (var child in folder.Children)
                {
                    // Output order follows the order of Children at each level.
                    foreach (string modelPath in GetCheckedModelPaths(child))
                        yield return modelPath;
                }
            }
        }
    }
}
