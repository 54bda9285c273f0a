/*
 * Lists the view kinds that a configuration can be tied to; the settings context loads every value
 * into ViewTypes for selection.
 */
namespace mprFilterSelection.Enums
{
    public enum ViewType
    {
        Any,
        
        FloorPlan,
        
        CeilingPlan,
        
        Elevation,
        
        ThreeD,
        
        DrawingSheet,
        
        DraftingView,
        
        Legend,
        
        EngineeringPlan,
        
        AreaPlan,
        
        Section,
        
        Detail
    }
}
