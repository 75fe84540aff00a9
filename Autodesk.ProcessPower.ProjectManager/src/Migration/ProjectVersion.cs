/*
 * Lists project version numbers, with eVersionCurrent aliasing eVersion11.
 */
namespace Autodesk.ProcessPower.ProjectManager.Migration
{
    /// <summary>
    /// Enumeration of possible project versions.
    /// </summary>
    internal enum ProjectVersion
    {
        eVersion0 = 0,
        eVersion1 = 1,
        eVersion2 = 2,
        eVersion3 = 3,
        eVersion4 = 4,
        eVersion5 = 5,
        eVersion6 = 6,
        eVersion7 = 7,
        eVersion8 = 8,
        eVersion9 = 9,
        /// <summary>
        /// Values jump from 9 to 91 here, so numeric order still holds but values are not
        /// contiguous.
        /// </summary>
        eVersion10 = 91,
        eVersion11 = 92,
        eVersionCurrent = eVersion11
    };
}
