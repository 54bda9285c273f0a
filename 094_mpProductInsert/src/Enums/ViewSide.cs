namespace mpProductInsert.Enums
{
    /// <summary> Сторона вида </summary>
    public enum ViewSide
    {
        Side = 0,
        Front = 1,
        Top = 2
    }
}
