namespace Expression.Core.Expression
{
    /// <summary>
    /// Экземпляр класса содержит функции для чтения параметров из элементов проекта и Excel
    /// </summary>
    public class Readers
    {
        /// <summary>
        /// Читатель для чтения параметров исходного элемента
        /// </summary>
        public ParameterValueReader SourceParameterValueReader { get; init; }

        /// <summary>
        /// Читатель для чтения параметров элементов на которые нужно влиять
        /// </summary>
        public ParameterValueReader TargetParameterValueReader { get; init; }

        /// <summary>
        /// Читатель для чтения значения параметра из информации проекта
        /// </summary>
        public ParameterValueReader ProjectParameterValueReader { get; init; }

        /// <summary>
        /// Читатель для чтения значения параметра из глобальных параметров
        /// </summary>
        public ParameterValueReader GlobalParameterValueReader { get; init; }


        /// <summary>
        /// Читатель для проверки наличия значения параметра у исходного элемента
        /// </summary>
        public ParameterHasValueReader SourceParameterHasValueReader { get; init; }

        /// <summary>
        /// Читатель для проверки наличия значения параметра у элемента  на которые нужно влиять
        /// </summary>
        public ParameterHasValueReader TargetParameterHasValueReader { get; init; }

        /// <summary>
        /// Читатель для проверки наличия значения параметра проекта
        /// </summary>
        public ParameterHasValueReader ProjectParameterHasValueReader { get; init; }

        /// <summary>
        /// Читатель для проверки наличия значения параметра глобального
        /// </summary>
        public ParameterHasValueReader GlobalParameterHasValueReader { get; init; }


        /// <summary>
        /// Читатель для проверки есть ли вообще параметр у исходного элемента
        /// </summary>
        public ParameterExistsReader SourceParameterExistsReader { get; init; }

        /// <summary>
        /// Читатель для проверки есть ли вообще параметр у элемента на которые нужно влиять
        /// </summary>
        public ParameterExistsReader TargetParameterExistsReader { get; init; }

        /// <summary>
        /// Читатель для проверки есть ли вообще параметр проекта
        /// </summary>
        public ParameterExistsReader ProjectParameterExistsReader { get; init; }

        /// <summary>
        /// Читатель для проверки есть ли вообще параметр из глобальных параметров
        /// </summary>
        public ParameterExistsReader GlobalParameterExistsReader { get; init; }


        /// <summary>
        /// Эта функция должна для экземпляра семейства возвращать true, если он отзеркален
        /// </summary>
        public FamilyInstanceMirrored SourceFamilyInstanceMirrored { get; init; }

        /// <summary>
        /// Эта функция должна для экземпляра семейства возвращать true, если он отзеркален
        /// </summary>
        public FamilyInstanceMirrored TargetFamilyInstanceMirrored { get; init; }

        /// <summary>
        /// Эта функция должна для экземпляра семейства возвращать ориентацию
        /// </summary>
        public FamilyInstanceOrientationReader SourceFamilyInstanceOrientation { get; init; }

        /// <summary>
        /// Эта функция должна для экземпляра семейства возвращать ориентацию
        /// </summary>
        public FamilyInstanceOrientationReader TargetFamilyInstanceOrientation { get; init; }

        /// <summary>
        /// Эта функция должна для элемента возвращать отметку Z
        /// </summary>
        public ElementZ TargetElementZ { get; init; }

        /// <summary>
        /// Эта функция должна для элемента возвращать отметку Z
        /// </summary>
        public ElementZ SourceElementZ { get; init; }

        /// <summary>
        /// Эта функция должна для элементов с осью возвращать угол их оси
        /// </summary>
        public ElementAxisAngle TargetElementAxisAngle { get; init; }

        /// <summary>
        /// Читатель заголовка документа
        /// </summary>
        public DocumentTitleReader DocumentTitleReader { get; init; }

        /// <summary>
        /// Для информации о текущем виде
        /// </summary>
        public CurrentViewParameterValueReader CurrentViewParameterValueReader { get; init; }

        /// <summary>
        /// Читатель значения ячейки Excel
        /// </summary>
        public ExcelCellValueReader ExcelCellValueReader { get; init; }

        /// <summary>
        /// Читатель значения ячейки Excel по условию
        /// </summary>
        public ExcelConditionCellValueReader ExcelConditionCellValueReader { get; init; }

        /// <summary>
        /// Читатель значений строки Excel
        /// </summary>
        public ExcelLineValuesReader ExcelLineValuesReader { get; init; }
    }
}
