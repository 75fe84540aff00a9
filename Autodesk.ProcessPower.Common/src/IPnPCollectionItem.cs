/*
 * Declares an item contract with a settable name and an untyped owner object.
 */
namespace Autodesk.ProcessPower.Common
{
    public interface IPnPCollectionItem
    {
        string Name { get; set; }
        object Owner { get; set; }
    }
}
