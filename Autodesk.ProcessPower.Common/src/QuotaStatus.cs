namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// How a parsed field met its quotes: none, opened but not closed on its line, or closed.
    /// </summary>
    public enum QuotaStatus
    {
        NA,
        BeginWith,
        EndWith
    }
}
