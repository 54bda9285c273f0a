namespace renreRa.Models.DTOs
{
    /// <summary>
    /// Условие конфигурации для записи в Json
    /// </summary>
    public class ConditionDto
    {
        /// <summary>Тип заведения пола в дверной проём</summary>
        public int LeadIntoDoorType { get; set; }

        /// <summary>Значение заведения пола в проём, мм</summary>
        public int LeadIntoDoorValue { get; set; }

        /// <summary>Способ выбора оснований</summary>
        public int BaseSelectionMode { get; set; }

        /// <summary>Строить полы</summary>
        public bool FloorGroupBoxVisible { get; set; }

        /// <summary>Строить потолки</summary>
        public bool CeilingGroupBoxVisible { get; set; }

        /// <summary>Строить стены</summary>
        public bool WallGroupBoxVisible { get; set; }

        /// <summary>Строить плинтуса</summary>
        public bool BaseboardGroupBoxVisible { get; set; }

        /// <summary>Плинтус</summary>
        public BaseboardTypeDto SelectedBaseboard { get; set; }

        /// <summary>Типы полов</summary>
        public FloorTypeDto[] Floors { get; set; }

        /// <summary>Типы потолков</summary>
        public CeilingTypeDto[] Ceilings { get; set; }

        /// <summary>Основания стен со слоями отделки</summary>
        public WallBaseDto[] WallBases { get; set; }

        /// <summary>Правила копирования параметров в полы</summary>
        public ParameterCopyRuleDto[] FloorTypeParameterCopyRules { get; set; }

        /// <summary>Правила копирования параметров в потолки</summary>
        public ParameterCopyRuleDto[] CeilingTypeParameterCopyRules { get; set; }

        /// <summary>Правила копирования параметров в стены</summary>
        public ParameterCopyRuleDto[] WallTypeParameterCopyRules { get; set; }

        /// <summary>Правила копирования параметров в плинтуса</summary>
        public ParameterCopyRuleDto[] BaseboardTypeParameterCopyRules { get; set; }

        /// <summary>Значения параметров полов</summary>
        public ParameterValueRuleDto[] FloorTypeParameterValueRules { get; set; }

        /// <summary>Значения параметров потолков</summary>
        public ParameterValueRuleDto[] CeilingTypeParameterValueRules { get; set; }

        /// <summary>Значения параметров стен</summary>
        public ParameterValueRuleDto[] WallTypeParameterValueRules { get; set; }

        /// <summary>Значения параметров плинтусов</summary>
        public ParameterValueRuleDto[] BaseboardTypeParameterValueRules { get; set; }
    }
}
