namespace SupportedProducts
{
    using System;

    /// <summary>
    /// Связь продуктов с программой, которая их подключает: показ ошибок и папки
    /// </summary>
    public static class SupportProductInteraction
    {
        /// <summary>
        /// Показ ошибки подключения (с записью в лог)
        /// </summary>
        public static Action<Exception> ShowExceptionAction { get; set; }

        /// <summary>
        /// Показ ошибки, вызванной условиями у пользователя (нет прав), без записи в лог
        /// </summary>
        public static Action<Exception> ShowExceptionActionWithoutLog { get; set; }

        /// <summary>
        /// Папка расширений ModPlus: сборки модулей продуктов (LanleTro_{продукт}_{версия}.dll); рядом с
        /// ней, в папке ModPlus, лежит программа подключения к Renga
        /// </summary>
        public static string ExtensionsDirectory { get; set; }

        /// <summary>
        /// Сообщение о том, что для подключения к Renga не хватает прав
        /// </summary>
        public static string MessageForRengaNoPermissionException { get; set; }

        /// <summary>
        /// Папка программ, в которой ищутся установленные продукты
        /// </summary>
        public static string ProgramFilesDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// Папка данных приложений пользователя, в которой продукты ищут подключенные модули
        /// </summary>
        public static string ApplicationDataDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    }
}
