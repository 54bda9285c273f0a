namespace jalviTec.Enums
{
    /// <summary>
    /// Расположение фоновых горизонтальных стержней относительно вертикальных
    /// </summary>
    public enum BackgroundHorizontalRebarsLocation
    {
        /// <summary>
        /// Снаружи вертикальных стержней
        /// </summary>
        Outside,

        /// <summary>
        /// Внутри вертикальных стержней
        /// </summary>
        Inside
    }
}
