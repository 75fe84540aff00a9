// Stand-in for the CAD host's API: runtime errors (Autodesk.AutoCAD.Runtime).
namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus { OK, FileNotFound, BadDwgFile, KeyNotFound, NullObjectId }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status, string message) : base(status + ": " + message) { ErrorStatus = status; }

        public ErrorStatus ErrorStatus { get; }
    }
}
