/*
 * Two window modes, stored as explicit integer values zero and one.
 */
namespace mpProductInsert.Enums
{
    public enum ProductInsertWindowVariant
    {
        AddNew = 0,
        ShowData = 1
    }
}
