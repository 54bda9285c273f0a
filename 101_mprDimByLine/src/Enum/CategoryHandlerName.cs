/*
 * Names the element categories the dimension-by-line tool can work with, one value per handler.
 * Because saved settings hold names rather than numbers, new values may be inserted anywhere in
 * the list, even though insertion shifts the underlying integer of every later value.
 */
namespace mprDimByLine.Enum
{
    /// <summary>
    /// Обрабатываемая категория. Настройки хранят имя значения, поэтому значения не переименовываются
    /// </summary>
    public enum CategoryHandlerName
    {
        Walls,
        CurtainWalls,
        CurtainWallsPanels,
        CurtainWallsMullions,
        CurtainGridLines,
        Parts,
        Grids,
        Columns,
        StructuralColumns,
        Floors,
        Roofs,
        FoundationSlabs,
        Ceilings,
        Lines,
        DetailLines,
        RoomSeparationLines,
        Ramps,
        Rebar,
        RebarDimensions,
        IfcRebar,
        Truss,
        StructuralFraming,
        StructuralFoundation,
        Duct,
        RoundDuct,
        Pipe,
        CableTray,
        Conduit,
        MechanicalEquipment,
        DuctTerminal,
        Windows,
        Doors,
        ReferencePlanes,
        StairsRailing,
        GenericModel,
        Levels,
        AreaReinforcement,
        PathReinforcement,
        PipeInsulations,
        DuctInsulations,
        ReferenceLines,
        Casework
    }
}
