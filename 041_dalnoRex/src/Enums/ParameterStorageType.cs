/*
 * Seven storage kinds, including multiline text and a None value.
 */
namespace dalnoRex.Enums
{
    public enum ParameterStorageType
    {
        String,
        Multiline,
        Integer,
        Boolean,
        Double,
        ElementId,
        None
    }
}
