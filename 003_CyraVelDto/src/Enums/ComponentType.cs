namespace CyraVel.Dto.Enums
{
    /// <summary>
    /// Тип компонента
    /// </summary>
    public enum ComponentType
    {
        DwgBase
    }
}
