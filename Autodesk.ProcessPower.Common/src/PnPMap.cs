namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// The map handed to data change managers, their sources and targets.
    /// </summary>
    public class PnPMap
    {
    }
}
