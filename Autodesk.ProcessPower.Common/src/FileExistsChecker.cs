using System.IO;
using System.Threading.Tasks;

namespace Autodesk.ProcessPower.Common
{
    public static class FileExistsChecker
    {
        /// <summary>
        /// True when the file exists. A check that takes longer than timeoutMs (an unreachable
        /// share) counts as not existing.
        /// </summary>
        public static bool FileExists( string path, int timeoutMs )
        {
            Task<bool> check = Task.Run( () => File.Exists( path ) );
            return check.Wait( timeoutMs ) && check.Result;
        }
    }
}
