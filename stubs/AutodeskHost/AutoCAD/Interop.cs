// Stand-in for the CAD host's API: its COM automation interfaces (Autodesk.AutoCAD.Interop), served by the open documents.
namespace Autodesk.AutoCAD.Interop
{
    public interface AcadApplication
    {
        AcadDocuments Documents { get; }
    }

    public interface AcadDocuments
    {
        AcadDocument Add(object template);
    }

    public interface AcadDocument
    {
        bool Saved { get; }

        void Save();

        void SaveAs(object fullFileName, object saveAsType, object securityParams);

        void Close(object saveChanges, object fileName);
    }

    sealed class HostApplication : AcadApplication, AcadDocuments
    {
        public AcadDocuments Documents => this;

        public AcadDocument Add(object template) => ApplicationServices.Application.DocumentManager.Add(template as string);
    }
}
