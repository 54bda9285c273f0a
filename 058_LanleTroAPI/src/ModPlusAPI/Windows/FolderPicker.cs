namespace ModPlusAPI.Windows
{
    using System;
    using System.Windows;
    using Microsoft.Win32;

    /// <summary>
    /// Выбор папки в диалоге Windows
    /// </summary>
    public class FolderPicker
    {
        /// <summary>
        /// Заголовок диалога
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Папка, открытая в диалоге при показе
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// Выбирать только папки файловой системы (диалог папок Windows других и не дает)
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
        /// <param name="throwOnError">Ошибку диалога передать вызывающему (иначе - результат null)</param>
        /// <returns>True - папка выбрана, false - выбор отменен, null - ошибка диалога</returns>
        public bool? ShowDialog(Window owner = null, bool throwOnError = false)
        {
            try
            {
                var dialog = new OpenFolderDialog { Title = Title, InitialDirectory = InputPath };
                var result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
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
