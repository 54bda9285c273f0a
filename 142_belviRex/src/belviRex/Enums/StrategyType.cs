namespace belviRex.Enums
{
    /// <summary>
    /// Вид стратегии: как связаны исходные и целевые элементы. Номера входят в отображаемое имя и в ключи описаний (ssd, sld) и не меняются
    /// </summary>
    public enum StrategyType
    {
        /// <summary>
        /// Сам элемент
        /// </summary>
        Self = 1,

        OnlyFamilies,

        Types,

        InHost,

        InGroup,

        InRoom,

        InSpace,

        InMass,

        InSolid,

        SolidTouch,

        RoomBoundaries,

        ConnectionSubElements,

        NestedFamilies,

        MepInsulation,

        RebarInSystem,

        Materials,

        InMEPSystem,

        CurtainWallComponents,

        OneToMany,

        Parts,

        InAssembly,

        ViewSpecific,

        StairComponents,

        RoomOpenings,

        ManyToMany,

        RoomFinishing,

        OnLevel,

        RebarCouplers,

        LevelViews
    }
}
