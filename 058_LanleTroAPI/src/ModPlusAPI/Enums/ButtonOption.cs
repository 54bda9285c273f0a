namespace ModPlusAPI.Enums
{
    /// <summary>
    /// Вариант кнопки с вариантами (<see cref="Windows.Controls.ButtonWithOptionsArgs"/>): первый, второй или
    /// третий вариант; имена областей (вид, проект) и частей кнопки (слева, в центре, справа) - те же номера
    /// </summary>
    public enum ButtonOption
    {
        /// <summary>Первый вариант</summary>
        Option1,

        /// <summary>Второй вариант</summary>
        Option2,

        /// <summary>Третий вариант</summary>
        Option3,

        /// <summary>Первая кнопка (то же, что <see cref="Option1"/>)</summary>
        Button1 = Option1,

        /// <summary>Вторая кнопка (то же, что <see cref="Option2"/>)</summary>
        Button2 = Option2,

        /// <summary>Левая часть кнопки (то же, что <see cref="Option1"/>)</summary>
        Left = Option1,

        /// <summary>Средняя часть кнопки (то же, что <see cref="Option2"/>)</summary>
        Center = Option2,

        /// <summary>Правая часть кнопки (то же, что <see cref="Option3"/>)</summary>
        Right = Option3,

        /// <summary>Текущий вид (то же, что <see cref="Option1"/>)</summary>
        ThisView = Option1,

        /// <summary>Текущий вид (то же, что <see cref="Option1"/>)</summary>
        CurrentView = Option1,

        /// <summary>Весь проект (то же, что <see cref="Option2"/>)</summary>
        WholeProject = Option2
    }
}
