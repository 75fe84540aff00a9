/*
 * Collects the shared enums, event payloads and interfaces that the project manager uses: conflict
 * kinds and categories and their display tree for merge review, error and drawing-change event
 * payloads, and the document-control contract. Every type here holds data or states a contract,
 * with no behaviour beyond constructors that store their arguments.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    public enum ConflictType
    {
        NoChange,
        Add,
        Modify,
        Remove,
        /// <summary>
        /// Cannot be merged: such a conflict is never selected and shows only its error.
        /// </summary>
        Fatal
    }

    public enum ConflictCategory
    {
        /// <summary>
        /// Unknown is pinned to 0, the default of an unset field, and the rest follow in order, so
        /// Table is 1 and DataViewLevel is 27.
        /// </summary>
        Unknown = 0,
        Table,
        Picklist,
        PicklistItem,
        Autogen,
        FileFormat,
        ProjectCategory,
        DrawingCategory,
        ProjectVariable,
        TagFormat,
        GraphicalStyle,
        AnnotationStyle,
        Block,
        Connector,
        PainterStyle,
        ColorStyle3D,
        Report,
        ImportExport,
        Equipment,
        AcqRule,
        AcqTrigger,
        Spec,
        GeneralSetting,
        ColorSetting,
        Color,
        DataView,
        DataViewProperty,
        DataViewLevel
    }

    /// <summary>
    /// One line of the merge-review tree.
    /// </summary>
    public class ConflictDisplay
    {
        public string Value { get; set; }
        /// <summary>
        /// Created with the node and get-only, so children are added to this list, never replaced;
        /// nesting forms the tree.
        /// </summary>
        public List<ConflictDisplay> Children { get; } = new List<ConflictDisplay>();
    }

    /// <summary>
    /// Why a conflict cannot be merged.
    /// </summary>
    public class FatalError
    {
        public enum ErrorType
        {
            DuplicatedColumn,
            DifferentParent,
            IncompatibleColumnType,
            DifferentClasses
        }

        public ErrorType Type { get; set; }
        public string Message { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string SourceProjectName { get; set; }
        public string TargetProjectName { get; set; }
        public string SourceTableName { get; set; }
        public string TargetTableName { get; set; }
        public string SourceColumnType { get; set; }
        public string TargetColumnType { get; set; }
    }

    public class ProjectErrorOccurredEventArgs : EventArgs
    {
        /// <summary>
        /// Project.FireErrorOccurred receives these built from a caught exception, with that
        /// exception's Message as the message.
        /// </summary>
        public ProjectErrorOccurredEventArgs(Project project, string message, Exception exception)
        {
            Project = project;
            Message = message;
            Exception = exception;
        }

        public Project Project { get; private set; }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Legacy validation rule ids of the obsolete Project.GetReportErrorState.
    /// </summary>
    public enum ReportErrorState
    {
        eAllEntities,
        eAnnotation,
        eApparentConnection,
        eBlock,
        eCircle,
        eFlowDirectionConflict,
        eLine,
        eNonTerminatingLine,
        eOrphanedAnnotation,
        ePolyline,
        eSizeMismatch,
        eSpecMismatch,
        eUnresolvedOffPageArrow,
        eFlippedReducer,
        eNonReducingReducer
    }

    public class UnableToSignInEventArgs : EventArgs
    {
    }

    public enum PipeSpecsOperation
    {
        eSpecAdded,
        eSpecRemoved,
        eSpecChanged
    }

    public delegate void AddOrRemoveDrawingEventHandler(object sender, AddOrRemoveDrawingEventArgs args);

    public class AddOrRemoveDrawingEventArgs : EventArgs
    {
        /// <summary>
        /// Added is true for a drawing added and false for one removed;
        /// Project.FireAddOrRemoveDrawing passes the project as both sender and Project.
        /// </summary>
        public AddOrRemoveDrawingEventArgs(Project project, string fileName, bool added)
        {
            Project = project;
            FileName = fileName;
            Added = added;
        }

        public Project Project { get; private set; }
        public string FileName { get; private set; }
        public bool Added { get; private set; }
    }

    /// <summary>
    /// Document control (check-in/check-out) of a plant project's files. None is built in:
    /// PlantProject.DocumentService is null when the project is not under document control.
    /// </summary>
    public interface IDocumentService
    {
        string Name { get; }
        bool SignedIn { get; }
        bool IsUnderDocumentControl(PnPProjectFile file);
        /// <summary>
        /// Returns the document-control view of a file, whose CheckedOut flag IDocFile exposes.
        /// </summary>
        IDocFile GetDocFile(PnPProjectFile file);
        bool CheckedOutByMe(PnPProjectFile file);
        /// <summary>
        /// CheckOut and CheckIn report success as a bool and hand back implementation-specific
        /// details through result.
        /// </summary>
        bool CheckOut(PnPProjectFile file, string comment, bool getLatest, object options, out object result);
        /// <summary>
        /// CheckIn also takes the file's associations, such as xref links described by
        /// ProjectFileAssociation.
        /// </summary>
        bool CheckIn(PnPProjectFile file, string comment, bool keepCheckedOut, object options, List<ProjectFileAssociation> associations, out object result);
        string LocalResolvedFilePath(PnPProjectFile file);
        string LocalResolvedFolderPath(PnPProjectFolder folder);
    }

    public interface IDocFile
    {
        bool CheckedOut { get; }
    }
}
