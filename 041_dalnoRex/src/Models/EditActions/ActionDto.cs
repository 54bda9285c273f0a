namespace dalnoRex.Models.EditActions
{
    /// <summary>
    /// Класс передачи данных об изменении параметра, заполняемый пользователем
    /// </summary>
    public class ActionDto
    {
        /// <summary>
        /// Тип действия
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Полное наименование действия
        /// </summary>
        public string FullTitle { get; set; }

        /// <summary>
        /// Данные действия (зависит от типа)
        /// </summary>
        public object ActionData { get; set; }
    }
}
