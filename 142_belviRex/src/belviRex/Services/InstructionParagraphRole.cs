namespace belviRex.Services
{
    /// <summary>
    /// Роль абзаца справки по выражениям
    /// </summary>
    public enum InstructionParagraphRole
    {
        /// <summary>
        /// Текст
        /// </summary>
        Body,

        /// <summary>
        /// Заголовок раздела
        /// </summary>
        SectionHeader,

        /// <summary>
        /// Заголовок группы функций
        /// </summary>
        GroupHeader,

        /// <summary>
        /// Заголовок функции
        /// </summary>
        FunctionHeader,

        /// <summary>
        /// Описание функции
        /// </summary>
        Function,

        /// <summary>
        /// Заголовок функции записи значения
        /// </summary>
        WriteBackFunctionHeader,

        /// <summary>
        /// Описание функции записи значения
        /// </summary>
        WriteBackFunction,

        /// <summary>
        /// Пример
        /// </summary>
        Example,

        /// <summary>
        /// Примечание
        /// </summary>
        Note
    }
}
