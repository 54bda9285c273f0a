namespace ModPlusAPI.Windows
{
    /// <summary>
    /// Значок окна сообщения
    /// </summary>
    public enum MessageBoxIcon
    {
        /// <summary>Внимание</summary>
        Alert,

        /// <summary>Вопрос</summary>
        Question,

        /// <summary>Предупреждение</summary>
        Warning,

        /// <summary>Ошибка</summary>
        Error,

        /// <summary>Запрет (действие невозможно)</summary>
        Close,

        /// <summary>Информация</summary>
        Info
    }
}
