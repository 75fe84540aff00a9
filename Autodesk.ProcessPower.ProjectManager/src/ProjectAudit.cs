/*
 * Defines the vocabulary of project audit events and the payload they carry, plus the empty
 * progress payloads for download, check-out and check-in. A subscriber reads which object an event
 * concerns, its state and, for drawings, its status, and can halt the audit through Cancel.
 */
using System;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// What an audit event reports on.
    /// </summary>
    public enum PnPAuditObjectType
    {
        eCustom,
        eProjectDrawing,
        eDrawing,
        eTagRegistry,
        eTag,
        eAcquisition
    }

    public enum PnPAuditState
    {
        Processing,
        Completed,
        FixedErrors,
        Failed
    }

    public enum DrawingAuditStatus
    {
        eDrawingNotFound,
        eDrawingNotConsistent,
        eDrawingNotFoundInProjectXml,
        eDrawingInvalidParent,
        eDrawingCheckedOutByOther,
        eDrawingCheckingOut,
        eDrawingCheckOutFailed,
        eDrawingCheckingIn,
        eDrawingCheckInFailed
    }

    public delegate void PnPProjectAuditionEventHandler(object sender, PnPProjectAuditionEventArgs args);

    /// <summary>
    /// One audit event raised through Project.AuditEvents. A subscriber sets Cancel to stop the
    /// audit.
    /// </summary>
    public class PnPProjectAuditionEventArgs : EventArgs
    {
        public PnPAuditObjectType ObjectType { get; set; }
        public PnPAuditState State { get; set; }
        public DrawingAuditStatus DrawingStatus { get; set; }
        public string Name { get; set; }
        public object CustomObjectValue { get; set; }
        public int RowsCount { get; set; }
        /// <summary>
        /// Carries the data links layer's own audit event arguments.
        /// </summary>
        public AuditionEventArgs DataLinkManagerArgs { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Payload of PlantProject's show/hide download progress events.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Both derived payloads add nothing, so a handler typed for DownloadProgressEventArgs also
    /// accepts check-out and check-in progress.
    /// </summary>
    public class CheckoutProgressEventArgs : DownloadProgressEventArgs
    {
    }

    public class CheckinProgressEventArgs : DownloadProgressEventArgs
    {
    }
}
