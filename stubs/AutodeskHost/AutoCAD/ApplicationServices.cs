// Stand-in for the CAD host's API: the session and its open documents (Autodesk.AutoCAD.ApplicationServices), without a display.
// A caller opens drawings with Application.DocumentManager.Open(file[, forReadOnly]), Open(name, database) or Add(template); the last one is
// MdiActiveDocument (settable); Document.CloseAndDiscard() closes one. Of the command strings only QSAVE does something (it saves).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object AcadApplication { get; } = new HostApplication();
    }

    public sealed class DocumentCollection : IEnumerable
    {
        readonly List<Document> docs = new List<Document>();
        int untitled;

        public int Count => docs.Count;
        public Document MdiActiveDocument { get; set; }

        public IEnumerator GetEnumerator() => docs.ToList().GetEnumerator();

        public Document Open(string fileName, bool forReadOnly = false)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.ReadWrite, true, null);
            return Activate(new Document(fileName, db, forReadOnly));
        }

        /// <summary>A document showing a drawing already in memory, under the file name given.</summary>
        public Document Open(string fileName, Database database) => Activate(new Document(fileName, database, false));

        /// <summary>A new unsaved drawing (named "DrawingN.dwg", no folder) from the template file, or an empty one.</summary>
        public Document Add(string templateFileName)
        {
            var db = new Database(!File.Exists(templateFileName), true);
            if (File.Exists(templateFileName))
            {
                db.ReadDwgFile(templateFileName, FileShare.Read, true, null);
                db.FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            }

            return Activate(new Document("Drawing" + ++untitled + ".dwg", db, false));
        }

        Document Activate(Document doc)
        {
            docs.Add(doc);
            return MdiActiveDocument = doc;
        }

        internal void Remove(Document doc)
        {
            docs.Remove(doc);
            if (MdiActiveDocument == doc)
                MdiActiveDocument = docs.LastOrDefault();
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        /// <summary>
        /// Takes and releases no lock in this stub, while the host's document lock keeps the
        /// document locked until it is disposed.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class Document : AcadDocument
    {
        internal Document(string name, Database db, bool readOnly)
        {
            Name = name;
            Database = db;
            IsReadOnly = readOnly;
        }

        public string Name { get; private set; }
        public Database Database { get; }
        public bool IsReadOnly { get; }
        public Editor Editor { get; } = new Editor();

        public DocumentLock LockDocument() => new DocumentLock();

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // Only QSAVE does anything here, and it runs at once and synchronously; every other
            // command is ignored, whereas the host queues the string for its command line to run
            // later.
            if (string.Equals(command.Trim().TrimStart('_', '.'), "QSAVE", StringComparison.OrdinalIgnoreCase))
                ((AcadDocument)this).Save();
        }

        public void CloseAndDiscard() => Application.DocumentManager.Remove(this);

        bool AcadDocument.Saved => !Database.Modified;

        void AcadDocument.Save()
        {
            if (Path.GetFileName(Name) == Name)
                throw new InvalidOperationException("The drawing " + Name + " has no file yet: use SaveAs.");
            Database.SaveAs(Name, DwgVersion.Current);
        }

        void AcadDocument.SaveAs(object fullFileName, object saveAsType, object securityParams)
        {
            Database.SaveAs((string)fullFileName, DwgVersion.Current);
            Name = (string)fullFileName;
        }

        void AcadDocument.Close(object saveChanges, object fileName)
        {
            if (saveChanges is true)
            {
                if (fileName is string f)
                    ((AcadDocument)this).SaveAs(f, null, null);
                else
                    ((AcadDocument)this).Save();
            }

            CloseAndDiscard();
        }
    }

    public static class DocumentExtension
    {
        public static object GetAcadDocument(Document doc) => doc;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
    }
}
