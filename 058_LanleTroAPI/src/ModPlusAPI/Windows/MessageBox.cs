namespace ModPlusAPI.Windows
{
    using System.Windows;

    /// <summary>
    /// Окна сообщений
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Показать сообщение над активным окном программы
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        public static void Show(string message) => ShowWindow(message, GetTitle(MessageBoxIcon.Alert), MessageBoxIcon.Alert, false);

        /// <summary>
        /// Показать сообщение со значком над активным окном программы
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="icon">Значок</param>
        public static void Show(string message, MessageBoxIcon icon) => ShowWindow(message, GetTitle(icon), icon, false);

        /// <summary>
        /// Показать сообщение с заголовком над активным окном программы
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="title">Заголовок окна</param>
        /// <param name="icon">Значок</param>
        public static void Show(string message, string title, MessageBoxIcon icon) => ShowWindow(message, title, icon, false);

        /// <summary>
        /// Показать сообщение
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="icon">Значок</param>
        /// <param name="owner">Окно-владелец</param>
        public static void Show(string message, MessageBoxIcon icon = MessageBoxIcon.Alert, Window owner = null)
        {
            Show(message, GetTitle(icon), icon, owner);
        }

        /// <summary>
        /// Показать сообщение с заголовком
        /// </summary>
        /// <param name="message">Текст сообщения</param>
        /// <param name="title">Заголовок окна</param>
        /// <param name="icon">Значок</param>
        /// <param name="owner">Окно-владелец</param>
        public static void Show(string message, string title, MessageBoxIcon icon = MessageBoxIcon.Alert, Window owner = null)
        {
            var window = new MessageWindow(title, message, icon, false);
            SetOwner(window, owner);
            window.ShowDialog();
        }

        /// <summary>
        /// Задать вопрос с ответами "Да" и "Нет" над активным окном программы
        /// </summary>
        /// <param name="message">Текст вопроса</param>
        /// <returns>True - ответ "Да"</returns>
        public static bool ShowYesNo(string message) => ShowYesNo(message, MessageBoxIcon.Question);

        /// <summary>
        /// Задать вопрос с ответами "Да" и "Нет" над активным окном программы
        /// </summary>
        /// <param name="message">Текст вопроса</param>
        /// <param name="icon">Значок</param>
        /// <returns>True - ответ "Да"</returns>
        public static bool ShowYesNo(string message, MessageBoxIcon icon) => ShowWindow(message, GetTitle(icon), icon, true);

        /// <summary>
        /// Задать вопрос с ответами "Да" и "Нет" с заголовком
        /// </summary>
        /// <param name="message">Текст вопроса</param>
        /// <param name="title">Заголовок окна</param>
        /// <returns>True - ответ "Да"</returns>
        public static bool ShowYesNo(string message, string title) => ShowWindow(message, title, MessageBoxIcon.Question, true);

        /// <summary>
        /// Задать вопрос с ответами "Да" и "Нет"
        /// </summary>
        /// <param name="message">Текст вопроса</param>
        /// <param name="icon">Значок</param>
        /// <param name="owner">Окно-владелец</param>
        /// <returns>True - ответ "Да"</returns>
        public static bool ShowYesNo(string message, MessageBoxIcon icon = MessageBoxIcon.Question, Window owner = null)
        {
            var window = new MessageWindow(GetTitle(icon), message, icon, true);
            SetOwner(window, owner);
            return window.ShowDialog() == true;
        }

        /// <summary>
        /// Задать вопрос с ответами "Да" и "Нет" и флажком под вопросом (например, "Больше не спрашивать")
        /// </summary>
        /// <param name="message">Текст вопроса</param>
        /// <param name="checkBoxText">Текст флажка</param>
        /// <param name="isChecked">Отмечен ли флажок при закрытии окна</param>
        /// <returns>True - ответ "Да"</returns>
        public static bool ShowYesNo(string message, string checkBoxText, ref bool isChecked)
        {
            var window = new MessageWindow(GetTitle(MessageBoxIcon.Question), message, MessageBoxIcon.Question, true, checkBoxText);
            SetOwner(window, null);
            var result = window.ShowDialog() == true;
            isChecked = window.IsChecked;
            return result;
        }

        /// <summary>
        /// The overloads without an owner window reach the window only here, so that calling them
        /// needs no WPF type until a message is really shown.
        /// </summary>
        private static bool ShowWindow(string message, string title, MessageBoxIcon icon, bool yesNo)
        {
            var window = new MessageWindow(title, message, icon, yesNo);
            SetOwner(window, null);
            return window.ShowDialog() == true;
        }

        private static string GetTitle(MessageBoxIcon icon)
        {
            return icon switch
            {
                MessageBoxIcon.Question => MessageWindow.GetText("question", "Question"),
                MessageBoxIcon.Warning => MessageWindow.GetText("warning", "Warning"),
                MessageBoxIcon.Error => MessageWindow.GetText("error", "Error"),
                _ => MessageWindow.GetText("message", "Message")
            };
        }

        private static void SetOwner(Window window, Window owner)
        {
            // Without an owner the dialog is put over the active window of the host program.
            owner = owner ?? (Application.Current?.Windows.Count > 0 ? GetActiveWindow() : null);
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private static Window GetActiveWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive)
                    return window;
            }

            return null;
        }
    }
}
