namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Extra parameter types passed as part of intents.
    /// </summary>
    public enum IntentParameterType
    {
        /// <summary>
        /// User-friendly error was encountered. Message should be displayed to the user.
        /// See ErrorMessageDialogFragment.
        /// </summary>
        ErrorMessage,

        /// <summary>
        /// The fragment that should by displayed by LogicalViewActivity.
        /// See LogicalViewActivityStartParams.
        /// </summary>
        FragmentToDisplay,

        /// <summary>
        /// The id of the entity being opened in full-screen mode.
        /// See CameraFullScreenActivity and AlarmFullScreenActivity.
        /// </summary>
        FullScreenEntity,

        /// <summary>
        /// Members of this enum take implicit values from their position, so this one is 3 and each
        /// later member counts up from it. Adding, removing or reordering a member above any point
        /// changes the numbers of every member after it. Any code that stores or compares these
        /// members as integers would then read them as different members.
        /// </summary>
        EntityGuid,

        /// <summary>
        /// Result of an activity started for a result.
        /// </summary>
        StringActivityResult,

        /// <summary>
        /// The id of the entity opening in PTZ mode.
        /// See CameraPtzActivity
        /// </summary>
        PtzModeEntity,

        /// <summary>
        /// A serialized string representation of an IEntity instance.
        /// For example, the main LogicalViewActivity sends a camera to a fullscreen camera activity.
        /// </summary>
        SerializedEntity,

        /// <summary>
        /// DateTime of the frame. Used when currently visible tile is switched to fullscreen
        /// and has to display exact frame.
        /// </summary>
        FrameTimeInformation,

        /// <summary>
        /// Time of the frame in server's timezone. Used when currently visible tile is switched to fullscreen
        /// and has to display exact frame. To take advantage of this value, pass <see cref="SerializedEntity" />
        /// also.
        /// </summary>
        FrameTimeLocalToCamera,

        /// <summary>
        /// DateTime of the frame (UTC timezone). Used when currently visible tile is switched to fullscreen
        /// and has to display exact frame. To take advantage of this value, pass <see cref="SerializedEntity" />
        /// also.
        /// </summary>
        FrameTimeUtc,

        /// <summary>
        /// Timezone of the frame. Used when currently visible tile is switched to fullscreen
        /// and has to display exact frame. To take advantage of this value, pass <see cref="SerializedEntity" />
        /// also.
        /// </summary>
        FrameTimeTimezoneAbbreviation,

        /// <summary>
        /// Server timezone identifier. Provided by server.
        /// </summary>
        FrameTimeServerSideTimezoneId,

        /// <summary>
        /// Used to pass an object between activities that cannot be serialized to string
        /// because of an Android intent size limitation.
        /// </summary>
        RelayedObjectKey,

        /// <summary>
        /// The id of the entity opening in Digital Zoom mode.
        /// See CameraFullScreenActivity.
        /// </summary>
        DigitalZoomEntity,

        /// <summary>
        /// The connection item being renamed.
        /// </summary>
        ConnectionRenamingItem
    }

    /// <summary>
    /// Failure reason for login encounterd by our LoginData object.
    /// </summary>
    public enum LoginFailureReason
    {
        /// <summary>Provided user name is invalid (empty?).</summary>
        InvalidCredentials = 0,

        /// <summary> No server responded at the provided address </summary>
        InvalidServerAddress,

        /// <summary>Generic failure.</summary>
        CannotContactServer,

        /// <summary>Power is off.</summary>
        NetworkNotReachable,

        /// <summary>THe server is too old.</summary>
        UnsupportedServerVersion,

        /// <summary>We missed a case.</summary>
        UnexpectedError,

        /// <summary>The user requested to cancel.</summary>
        Cancelled,

        /// <summary>The server's certificate is not trusted (place holder).</summary>
        InvalidServerCertificate,

        /// <summary>The server address is valid but is missing the port. Check your operation manager (place holder).</summary>
        InvalidPort
    }

    /// <summary>
    /// Type of the state of a login operation.
    /// </summary>
    public enum LoginStateType
    {
        /// <summary>
        /// Placeholder.
        /// </summary>
        None = 0,

        /// <summary>
        /// Login command not executed yet.
        /// </summary>
        Pending,

        /// <summary>
        /// Gaining server information (address and certificate thumbprint).
        /// </summary>
        ContactingServer,

        /// <summary>
        /// Authenticating against Web SDK Server.
        /// </summary>
        ValidatingCredentials,

        /// <summary>
        /// Whole login operation completed successfully.
        /// </summary>
        Success,

        /// <summary>
        /// Whole login operation complete with an error.
        /// </summary>
        Error,

        /// <summary>
        /// Either connectivity or certificate (or both) are invalid.
        /// </summary>
        InsecureLoginConfirmation
    }

    /// <summary>
    /// Ids for menu items from modules.
    /// </summary>
    public enum MenuItemIdentifiers
    {
        /// <summary>
        /// Opens settings window
        /// </summary>
        Settings = 1000,

        /// <summary>
        /// Opens about window
        /// </summary>
        About = 1001,

        /// <summary>
        /// Log out
        /// </summary>
        LogOut = 1002,

        /// <summary>
        /// Saves engineering logs, doesn't clear them.
        /// The name is temporary, keeping it to not brake old code backstage.
        /// </summary>
        SaveEngLogs = 1003,

        /// <summary>
        /// Sends logs to support.
        /// </summary>
        SendEngLogs = 1004,

        /// <summary>
        /// Creates communication error log and sends it to server.
        /// </summary>
        SecureCommunication = 1005,

        /// <summary>
        /// Initiates beta feedback screen with all logs.
        /// </summary>
        BetaFeedback = 1006,

        /// <summary>
        /// Clears all the tiles at once.
        /// </summary>
        ClearAllTiles = 1007,

        /// <summary>
        /// Saves current layout of tiles as new layout.
        /// </summary>
        SaveLayout = 1008
    }

    /// <summary>
    /// NavigationDrawer item selection types which can be handled by 
    /// CriticalNavigationDrawerItem.OnNavDrawerItemSelection handler.
    /// </summary>
    public enum NavDrawerItemSelection
    {
        /// <summary>
        /// Navigation drawer item click clicks can be ignored.
        /// </summary>
        IgnoreSelection,

        /// <summary>
        /// Navigation drawer item click clicks should be reacted normally.
        /// </summary>
        AcceptSelection,

        /// <summary>
        /// Navigation drawer item click clicks are a self update.
        /// </summary>
        SelfUpdateSelection,
    }

    /// <summary>
    /// An enumeration of values representing a state of an agent performing a playback source sequence
    /// query.
    /// </summary>
    public enum PlaybackSequenceQueryState
    {
        /// <summary>
        /// Initial status. Nothing has been done yet.
        /// </summary>
        None,

        /// <summary>
        /// A query is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// A query is in progress and takes time.
        /// </summary>
        InProgressLengthy,

        /// <summary>
        /// Server doesn't support the required packet.
        /// </summary>
        ServiceNotProvidedByServer,

        /// <summary>
        /// Data is available.
        /// </summary>
        DataAvailable,

        /// <summary>
        /// User cancels the operations either manually or due to the deactivation of the app.
        /// </summary>
        Canceled,

        /// <summary>
        /// There has been an error in performing the query.
        /// </summary>
        Error
    }

    /// <summary>
    /// Regular PTZ commands.
    /// </summary>
    public enum PtzCommand
    {
        /// <summary>
        /// Either center & zoom or click.
        /// </summary>
        CenterAndClick,

        /// <summary>
        /// Either pan or tilt.
        /// </summary>
        PanTilt,

        /// <summary>
        /// Zoom in or zoom out.
        /// </summary>
        Zoom
    }

    /// <summary>
    /// This command is meant to be called when a PTZ command failed to be completed
    /// successfully.
    /// </summary>
    public delegate void PtzCommandCancelledDelegate();

    /// <summary>
    /// This command is meant to be called every time a PTZ command has been sent.
    /// </summary>
    public delegate void PtzCommandSentDelegate(PtzCommand command);

    /// <summary>
    /// Possible PTZ zesture commands.
    /// </summary>
    public enum PtzGesture
    {
        /// <summary>
        /// Any single-finger gesture.
        /// </summary>
        Swipe,

        /// <summary>
        /// Any two-finger gesture.
        /// </summary>
        Pinch
    }

    /// <summary>
    /// This command is meant to be called everytime a two-finger PTZ movement is sent.
    /// </summary>
    /// <remarks>
    /// The point of origin is relative to the specified PTZ surface.
    /// </remarks>
    public delegate void PtzGestureInProgressDelegate(
        PtzGesture gesture, System.Drawing.Rectangle ptzSurface,
        ScreenPointerMovement finger1, ScreenPointerMovement finger2);

    /// <summary>
    /// Possible PTZ preset commands. Includes numbered presets, pattern, and flip.
    /// </summary>
    public enum PtzPreset
    {
        /// <summary>
        /// Go home position.
        /// </summary>
        Home = -1,

        /// <summary>
        /// Go to preset 0.
        /// </summary>
        Preset0 = 0,

        /// <summary>
        /// Go to preset 1.
        /// </summary>
        Preset1 = 1,

        /// <summary>
        /// Go to preset 2.
        /// </summary>
        Preset2 = 2,

        /// <summary>
        /// Go to preset 3.
        /// </summary>
        Preset3 = 3,

        /// <summary>
        /// Go to preset 4.
        /// </summary>
        Preset4 = 4,

        /// <summary>
        /// Go to preset 5.
        /// </summary>
        Preset5 = 5,

        /// <summary>
        /// Go to preset 6.
        /// </summary>
        Preset6 = 6,

        /// <summary>
        /// Go to preset 7.
        /// </summary>
        Preset7 = 7,

        /// <summary>
        /// Go to preset 8.
        /// </summary>
        Preset8 = 8,

        /// <summary>
        /// Go to preset 9.
        /// </summary>
        Preset9 = 9,

        /// <summary>
        /// Flip camera 180 degrees.
        /// </summary>
        Flip = 10
    }

    /// <summary>
    /// This command is meant to be called everytime a PTZ preset command is sent.
    /// </summary>
    public delegate void PtzPresetCommandSentDelegate(PtzPreset preset);

    /// <summary>
    /// The reason for the failure of a GET request.
    /// </summary>
    public enum RestCallFailureReason
    {
        /// <summary>
        /// Placeholder.
        /// </summary>
        None = 0,

        /// <summary>
        /// Credentials provided with the REST API call were not valid.
        /// </summary>
        Unauthorized,

        /// <summary> No server responded at the provided address </summary>
        CannotContactServer,

        /// <summary>Power is off.</summary>
        NetworkNotReachable,

        /// <summary>The exception does not fit in any previous category.</summary>
        UnexpectedError,

        /// <summary>The user cancelled the operation.</summary>
        Cancelled,

        /// <summary>Placeholder: the server's certificate was not valid.</summary>
        InvalidServerCertificate,

        /// <summary>Other error as returned in a Web SDK Server response.</summary>
        RestApiError
    }

    /// <summary>
    /// This command is meant to be called every time a PTZ command is in progress.
    /// </summary>
    /// <remarks>
    /// The PTZ Surface rectangle value has the same dimensions as the current view,
    /// with the upper left corner being the origin.
    /// </remarks>
    public delegate void SendingPtzCommandDelegate(
        PtzCommand command, System.Drawing.Rectangle ptzSurface,
        ScreenPointerMovement finger1, ScreenPointerMovement finger2);

    /// <summary>
    /// This command is meant to be called every time a PTZ preset command is sent.
    /// </summary>
    public delegate void SendingPtzPresetCommandDelegate(PtzPreset preset);

    /// <summary>
    /// An enumeration of values representing a state of an agent performing a timeline data
    /// query.
    /// </summary>
    public enum TimelineDataQueryState
    {
        /// <summary>
        /// Initial status. Nothing has been done yet.
        /// </summary>
        None,

        /// <summary>
        /// A query is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// A query is in progress and takes time.
        /// </summary>
        InProgressLengthy,

        /// <summary>
        /// Server doesn't support the required packet.
        /// </summary>
        ServiceNotProvidedByServer,

        /// <summary>
        /// Data is available.
        /// </summary>
        DataAvailable,

        /// <summary>
        /// User cancels the operations either manually or due to the deactivation of the app.
        /// </summary>
        Canceled,

        /// <summary>
        /// There has been an error in performing the query.
        /// </summary>
        Error
    }
}
