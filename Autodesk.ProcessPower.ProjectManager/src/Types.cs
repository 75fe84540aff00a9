/*
 * Declares project manager enums and two delegate types for sign-in failure events.
 */
namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Members are distinct powers of two, so they could be combined as bit flags, though the enum
    /// lacks the Flags attribute.
    /// </summary>
    public enum ValidationState
    {
        eArchiveProject = 1,
        eReport = 2,
        eRefreshProject = 4,
        eLoadProject = 8,
        ePlotPublish = 16
    };

    public enum SyncType
    {
        CheckInDrawing, 
        CheckInDrawings, 
        AddDrawing, 
        CheckOut,
        CheckOutMetadata,
        CheckInMetadata
    }

    public delegate void UnableToSignInEventHandler(object sender, UnableToSignInEventArgs args);
    public delegate void UnableToSignInDocumentManagerEventHandler(object sender, UnableToSignInEventArgs args);

    public enum VariableOperationStatus
    {
        Success,
        Failed,
        FailedUnassigned,
        FailedUnresolvable,
        FailedReadOnly,
        FailedNoSource
    }


    public enum WorkHistoryPromptType
    {
        /// <summary>
        /// No member has value 0, so a default-initialized value matches no named member.
        /// </summary>
        eUnknown = -1,
        eFileOpen = 1,
        eFileClose = 2,
        eNoAutoPrompt = 3
    }
}
