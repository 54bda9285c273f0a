namespace ModPlusAPI.Windows
{
    using System;
    using System.Windows;
    using Microsoft.Win32;

    /// <summary>
    /// Диалог выбора папки
    /// </summary>
    public class FolderPicker
    {
        /// <summary>
        /// Заголовок диалога
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Папка, открытая в диалоге сначала
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// Только папки файловой системы (диалог папок выбирает только их)
        /// </summary>
        public bool ForceFileSystem { get; set; }

        /// <summary>
        /// Выбранная папка
        /// </summary>
        public string ResultPath { get; private set; }

        /// <summary>
        /// Показать диалог
        /// </summary>
        /// <param name="owner">Окно-владелец</param>
        /// <param name="throwOnError">Передавать ошибку диалога исключением (иначе - результат null)</param>
        /// <returns>true - папка выбрана, false - отмена, null - ошибка</returns>
        public bool? ShowDialog(Window owner = null, bool throwOnError = false)
        {
            try
            {
                var dialog = new OpenFolderDialog
                {
                    Title = Title ?? string.Empty,
                    InitialDirectory = InputPath ?? string.Empty
                };
                var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                if (result == true)
                    ResultPath = dialog.FolderName;
                return result;
            }
            catch (Exception) when (!throwOnError)
            {
                return null;
            }
        }
    }
}
