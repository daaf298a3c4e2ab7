/*
 * Declares what a door tile needs from its context: the door, its sides and its privileges, state
 * transitions, error reporting and the binding of a door event decoder. It also offers REST
 * commands that fetch door info, the door, attached cameras and a decoder, and commands that
 * change maintenance mode, unlock the door or override the unlock schedule.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Door;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile
{
    public interface IDoorTileContext
    {
        DoorInfoCommandResult DoorPrivileges { get; }

        /// <summary>
        /// Mirrors the GetCameraInfo and SetPrivileges pair of the camera tile context.
        /// </summary>
        Task<RestApiCommandResult<DoorInfoCommandResult>> GetDoorInfo(Guid doorId);

        void SetDoorPrivileges(DoorInfoCommandResult privileges);

        Door Door { get; }

        IList<DoorSide> DoorSides { get; }

        void SetNextState(DoorTileStateType state);

        /// <summary>
        /// Error reporting has the same three overloads as ICameraTileContext but takes
        /// DoorTileFailureReason.
        /// </summary>
        void SetErrorState(DoorTileFailureReason reason, params object[] args);

        void SetErrorState(DoorTileFailureReason reason, string message, params object[] args);

        void SetErrorState(string message);

        /// <summary>
        /// Use this method to attach tile context to decoder prior stream started.
        /// </summary>
        void SetStreamDecoder(IDoorStreamDecoder decoder);

        /// <summary>
        /// Use this method to attach tile context to decoder prior stream started.
        /// </summary>
        bool SetStreamDecoder(IDoorStreamDecoder decoder, Action preBindAction);

        Task<RestApiCommandResult<EmptyCommandResult>> SetMaintenanceMode(bool enabled);

        /// <summary>
        /// The schedule override takes either an explicit start and end or a duration in minutes,
        /// and both forms carry isLocked.
        /// </summary>
        Task<RestApiCommandResult<EmptyCommandResult>> OverrideUnlockSchedule(DateTime start, DateTime end, bool isLocked);

        Task<RestApiCommandResult<EmptyCommandResult>> OverrideUnlockSchedule(int durationInMinutes, bool isLocked);

        Task<RestApiCommandResult<EmptyCommandResult>> Unlock();

        Task<RestApiCommandResult<DoorEntitiesResult>> GetAttachedCameras();

        Task<RestApiCommandResult<DoorStreamDecoder>> GetStreamDecoder();

        Task<RestApiCommandResult<Door>> GetDoor();
    }
}
