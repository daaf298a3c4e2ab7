/*
 * Walks alarms, alarm instances, areas, cameras, doors, door sides, door events and generic
 * entities, turning each into BeginNode, AddAttribute, AddElement and EndNode calls on an
 * ICustomSerializer, so one walk can feed any output format. Single-object overloads write nothing
 * for a null object, throw for a null serializer, and close every node they open before returning.
 * Collection overloads wrap items in an array node and switch on each object's type to pick the
 * matching overload. Alarm instances recurse into these for their trigger and attached entities.
 * The bare braces after BeginNode calls only indent the code, and two static switches shared
 * across the process decide which streaming types cameras advertise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Net.RestApi
{
	/// <summary>
	/// This is a very naive way to serialize stuff up instead of using an external assembly for json or simple xml deserialization.
	/// </summary>
	internal static class SerializationHelper
	{
		#region Constants

		// node names
		#region Entity node names
		internal const string AlarmRootName = @"alarm";
		/// <summary>
		/// Node names passed to BeginNode and BeginArrayNode. alarm names both an array of alarm
		/// instances and each item inside it, while entities holds mixed items whose own node names
		/// differ from it.
		/// </summary>
		internal const string AreaRootName = @"area";
		internal const string CameraRootName = @"camera";
		internal const string DoorRootName = @"door";
        /// <summary>
        /// doorSide is the key for a door side's Guid inside a door event, while doorside names the
        /// node of a full door side object.
        /// </summary>
        internal const string DoorSideRootName = @"doorSide";
        internal const string DoorSideEntityRootName = @"doorside";
	    internal const string EntitiesRootName = @"entities";
		internal const string EntityRootName = @"unknownTypeEntity";
		internal const string TriggerEntityRootName = @"triggerentity";
		internal const string AttachedEntitiesRootName = @"attachedentities";
		internal const string RspRootName = @"rsp";
		internal const string CameraInfoRootName = @"cameraInfo";
		internal const string DoorEventNotificationRootName = @"doorEvent";
		internal const string DoorOverrideRootName = @"override";
		internal const string VideoRootName = @"video";
		#endregion

		#region Attribute names
		/// <summary>
		/// Element and attribute keys, plus a few fixed values written under them, such as online,
		/// offline, live and playback.
		/// </summary>
		internal const string DefaultObjectGuidKey = @"guid";
		internal const string DefaultObjectNameKey = @"name";
		internal const string DefaultObjectStatusKey = @"status";
		internal const string DefaultObjectStatusOnlineValue = @"online";
		internal const string DefaultObjectStatusOfflineValue = @"offline";
		internal const string DefaultObjectIsSynchronisedKey = @"isSynchronized";
		internal const string DefaultObjectIsSharedKey = @"isShared";
		internal const string DefaultObjectIsSharedOverrideKey = @"isSharedOverride";
		internal const string AlarmInstanceIdKey = @"instanceId";
		internal const string TotalAttribute = @"total";
		internal const string RspStatusOk = @"ok";
		internal const string RspStatusFail = @"fail";
		internal const string CameraIsPtzKey = @"isPtz";
        internal const string CameraIsGhostKey = @"isGhost";
		internal const string CanAddBookmarkElement = @"canAddBookmark";
		internal const string CanExecuteBasicPtzOperationsElement = @"canExecuteBasicPtzOperations";
		internal const string CanRecordManuallyElement = @"canRecordManually";
		internal const string CanUsePresetsElement = @"canUsePresets";
		internal const string CanUseSpecificCommandsElement = @"canUseSpecificCommands";
		internal const string CanViewPlaybackElement = @"canViewPlayback";
		internal const string CanViewLiveElement = @"canViewLive";
		internal const string CanCenterOnClickElement = @"canCenterOnClick";
		internal const string CameraStreamingTypes = @"streamingTypes";
		internal const string DoorIsLockedKey = @"isLocked";
		internal const string DoorMaintenanceModeKey = @"maintenanceMode";
		internal const string DoorIsOpenKey = @"isOpen";
		internal const string DoorEventNotificationImageKey = @"image";
		internal const string DoorEventNotificationTimestampKey = @"timestamp";
		internal const string DoorOverrideLockedKey = @"locked";
		internal const string DoorOverrideStartTimeKey = @"startTime";
		internal const string DoorOverrideEndTimeKey = @"endTime";
		internal const string DoorEventNotificationDetailsKey = @"details";
		internal const string DoorEventNotificationTimeZoneAbbr = @"timezoneabbr";
		internal const string DoorEventNotificationTimeZoneOffset = @"timezoneoffset";
		internal const string TypeKey = @"type";
		internal const string IsFederatedDirectoryKey = @"isFederatedDirectory";
		internal const string TriggerEventKey = @"triggerEvent";
		internal const string AcknowledgedTimeKey = @"acknowledgedTime";
		internal const string TriggerTimeKey = @"triggerTime";
		internal const string DefaultVideoModeKey = @"defaultMode";
        internal const string DefaultVideoModeLiveValue = @"live";
		internal const string DefaultVideoModePlaybackValue = @"playback";
		internal const string TriggerPlaybackStart = "triggerPlaybackStart";
		internal const string RoleTypeElementName = @"roleType";
		#endregion

		#endregion

		#region Private fields
		/// <summary>
		/// Process-wide switches, both on until set. Every Camera serialization reads them, so
		/// changing one affects all later output.
		/// </summary>
		private static bool m_configAllowsH264 = true;
		private static bool m_configAllowsMjpeg = true;
		#endregion

		#region Public members

		/// <summary>
		/// Serializes an alarm object
		/// </summary>
		/// <param name="alarm">alarm to serialize</param>
		/// <param name="serializer">serializer to use</param>
		public static void Serialize( Alarm alarm, ICustomSerializer serializer )
		{
			if ( alarm == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			serializer.BeginNode( AlarmRootName );
			{
				serializer.AddAttribute( DefaultObjectGuidKey, alarm.Guid );
				serializer.AddElement( DefaultObjectNameKey, alarm.Name );
				serializer.AddElement( DefaultObjectIsSynchronisedKey, alarm.IsSynchronised );
				serializer.AddElement( DefaultObjectIsSharedKey, alarm.IsShared );
				serializer.AddElement( DefaultObjectIsSharedOverrideKey, alarm.IsSharedOverride );
			}
			serializer.EndNode();
		}

		/// <summary>
		/// Serializes an alarm instane object.
		/// </summary>
		/// <param name="alarmInstance">Alarm instance to serialize</param>
		/// <param name="serializer">Serializer to use</param>
		/// <param name="culture">Language to use</param>
		public static void Serialize( AlarmInstance alarmInstance, ICustomSerializer serializer, System.Globalization.CultureInfo culture )
		{
			if ( alarmInstance == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			// Identity comes from the parent alarm plus the instance id and acknowledgement time.
			// Then follow a trigger entity node, the trigger event and time, a video node, and the
			// optional attached entities.
			serializer.BeginNode( AlarmRootName );
			{
				serializer.AddAttribute( DefaultObjectGuidKey, alarmInstance.Alarm.Guid );
				serializer.AddAttribute( AlarmInstanceIdKey, alarmInstance.InstanceId );
				serializer.AddElement( DefaultObjectNameKey, alarmInstance.Alarm.Name );

				serializer.AddElement( AcknowledgedTimeKey, alarmInstance.AckedTime );

				serializer.BeginNode( TriggerEntityRootName );
				{
					// total records how many trigger entities follow, 0 or 1. The single entity
					// goes through the unfiltered path, so even types without a dedicated overload
					// appear.
					if ( alarmInstance.TriggerEntity == null )
					{
						serializer.AddAttribute( TotalAttribute, 0 );
					}
					else
					{
						serializer.AddAttribute( TotalAttribute, 1 );
						SerializeWithoutFiltering( new[] { alarmInstance.TriggerEntity }, serializer, culture );
					}
				}
				serializer.EndNode();

				// The trigger event text comes from EventType for the requested culture, so the
				// same instance can read differently for each caller.
				serializer.AddElement( TriggerEventKey, alarmInstance.EventType( culture ) );
				serializer.AddElement( TriggerTimeKey, alarmInstance.TriggerTime );

				serializer.BeginNode( VideoRootName );
				serializer.AddAttribute( DefaultVideoModeKey,
					alarmInstance.Alarm.DefaultVideoMode == Common.SecurityCenterVideoMode.Playback
						? DefaultVideoModePlaybackValue
						: DefaultVideoModeLiveValue );

				// Playback starts PlaybackPreTriggerTime seconds before the trigger, in UTC,
				// formatted with the sortable pattern and passed as a string. A trigger at
				// 10:00:30 UTC with 30 seconds gives a value ending in T10:00:00.
				if( alarmInstance.Alarm.DefaultVideoMode == Common.SecurityCenterVideoMode.Playback )
				{
					serializer.AddAttribute( TriggerPlaybackStart, (alarmInstance.TriggerTime.ToUniversalTime() - TimeSpan.FromSeconds( alarmInstance.Alarm.PlaybackPreTriggerTime )).ToString("s") );
				}
				serializer.EndNode();

				// Attached entities are skipped entirely when null. When empty, the node is still
				// written with total 0 but no array, since SerializeWithoutFiltering writes
				// nothing for an empty collection. Count() and the serialization each enumerate
				// the collection.
				if ( alarmInstance.AttachedEntities != null )
				{
					serializer.BeginNode( AttachedEntitiesRootName );
					{
						serializer.AddAttribute( TotalAttribute, alarmInstance.AttachedEntities.Count() );
						SerializeWithoutFiltering( alarmInstance.AttachedEntities, serializer, culture );
					}
					serializer.EndNode();
				}
			}
			serializer.EndNode();
		}

		public static bool ConfigAllowsH264
		{
			get { return m_configAllowsH264; }
			set { m_configAllowsH264 = value; }
		}
		public static bool ConfigAllowsMjpeg
		{
			get { return m_configAllowsMjpeg; }
			set { m_configAllowsMjpeg = value; }
		}

		/// <summary>
		/// Serializes an area object
		/// </summary>
		/// <param name="area">area to serialize</param>
		/// <param name="serializer">serializer</param>
		public static void Serialize( Area area, ICustomSerializer serializer )
		{
			if ( area == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			serializer.BeginNode( AreaRootName );
			{
				serializer.AddAttribute( DefaultObjectGuidKey, area.Guid );
				serializer.AddElement( DefaultObjectNameKey, area.Name );
			    serializer.AddElement(IsFederatedDirectoryKey, area.IsFederatedDirectory);
                // The role type goes out as the name Enum<RoleType>.GetName returns for it,
                // lowercased with the invariant culture so the server's culture cannot change it.
                serializer.AddElement(RoleTypeElementName, Enum<Common.Messages.RoleType>.GetName(area.RoleType).ToLowerInvariant());
				serializer.AddElement( DefaultObjectIsSynchronisedKey, area.IsSynchronised );
				serializer.AddElement( DefaultObjectIsSharedKey, area.IsShared );
				serializer.AddElement( DefaultObjectIsSharedOverrideKey, area.IsSharedOverride );
			}
			serializer.EndNode();
		}

		/// <summary>
		/// Serializes a Camera object
		/// </summary>
		/// <param name="camera">camera to serialize</param>
		/// <param name="serializer">serializer</param>
		public static void Serialize( Camera camera, ICustomSerializer serializer )
		{
			if ( camera == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			// streamingTypes lists the formats a client may request, joined with |. MJPEG depends
			// only on configuration, while H264 needs both camera support and configuration. With
			// both switches on and an H264-capable camera, the value is mjpeg|h264.
			var cameraStreams = new List<string>();

			if ( ConfigAllowsMjpeg )
				cameraStreams.Add( "mjpeg" );

			if ( camera.CanStreamH264 && ConfigAllowsH264 )
				cameraStreams.Add( "h264" );

			serializer.BeginNode( CameraRootName );
			{
				serializer.AddAttribute( DefaultObjectGuidKey, camera.Guid );
			    serializer.AddAttribute(CameraIsPtzKey, camera.IsPtz);
			    serializer.AddAttribute(CameraIsGhostKey, camera.IsGhostCamera);
				serializer.AddElement( DefaultObjectNameKey, camera.Name );
				serializer.AddElement( DefaultObjectStatusKey, camera.IsOnline ? DefaultObjectStatusOnlineValue : DefaultObjectStatusOfflineValue );
				serializer.AddElement( CameraStreamingTypes, String.Join( "|", cameraStreams ) );
				serializer.AddElement( DefaultObjectIsSynchronisedKey, camera.IsSynchronised );
				serializer.AddElement( DefaultObjectIsSharedKey, camera.IsShared );
				serializer.AddElement( DefaultObjectIsSharedOverrideKey, camera.IsSharedOverride );
			}
			serializer.EndNode();
		}

		/// <summary>
		/// Serializes ability of camera request
		/// </summary>
		/// <param name="content">ability of camera</param>
		/// <param name="serializer">serializer</param>
		public static void Serialize( CameraContent content, ICustomSerializer serializer )
		{
			if ( content == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			// Every capability is a boolean. canViewLive reads HasAllowVideoPrivilege and
			// canCenterOnClick reads SupportCenterOnClick; these are the two keys whose source
			// names differ.
			serializer.BeginNode( CameraInfoRootName );
			{
				serializer.AddElement( CanAddBookmarkElement, content.CanAddBookmark );
				serializer.AddElement( CanExecuteBasicPtzOperationsElement, content.CanExecuteBasicPtzOperations );
				serializer.AddElement( CanRecordManuallyElement, content.CanRecordManually );
				serializer.AddElement( CanUsePresetsElement, content.CanUsePresets );
				serializer.AddElement( CanUseSpecificCommandsElement, content.CanUseSpecificCommands );
				serializer.AddElement( CanViewPlaybackElement, content.CanViewPlayback );
				serializer.AddElement( CanViewLiveElement, content.HasAllowVideoPrivilege );
				serializer.AddElement( CanCenterOnClickElement, content.SupportCenterOnClick );
			}
			serializer.EndNode();
		}

		/// <summary>
		/// Serializes a Door object
		/// </summary>
		/// <param name="door">door to serialize</param>
		/// <param name="serializer">serializer</param>
		public static void Serialize( Door door, ICustomSerializer serializer )
		{
			if ( door == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			serializer.BeginNode( DoorRootName );
			{
				serializer.AddAttribute( DefaultObjectGuidKey, door.Guid );
				serializer.AddAttribute( DoorIsLockedKey, door.IsLocked );
				serializer.AddAttribute( DoorIsOpenKey, door.IsOpen );
				serializer.AddElement( DefaultObjectNameKey, door.Name );
				serializer.AddElement( DefaultObjectStatusKey, door.IsOnline ? DefaultObjectStatusOnlineValue : DefaultObjectStatusOfflineValue );
				serializer.AddElement( DoorMaintenanceModeKey, door.UnlockedForMaintenance );
				// The override node appears only while an automatic unlock override is set. locked
				// is the inverse of IsUnlocking, so an unlocking override is sent as locked false.
				if ( door.AutoUnlockOverride != null )
				{
					serializer.BeginNode( DoorOverrideRootName );
					serializer.AddElement( DoorOverrideLockedKey, !door.AutoUnlockOverride.IsUnlocking );
					serializer.AddElement( DoorOverrideStartTimeKey, door.AutoUnlockOverride.StartTime );
					serializer.AddElement( DoorOverrideEndTimeKey, door.AutoUnlockOverride.EndTime );
					serializer.EndNode();
				}
				serializer.AddElement( DefaultObjectIsSynchronisedKey, door.IsSynchronised );
				serializer.AddElement( DefaultObjectIsSharedKey, door.IsShared );
				serializer.AddElement( DefaultObjectIsSharedOverrideKey, door.IsSharedOverride );
			}
			serializer.EndNode();
		}

		public static void Serialize( DoorEventNotification e, ICustomSerializer serializer, System.Globalization.CultureInfo culture )
		{
			if ( e == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			if ( culture == null )
				throw new ArgumentNullException( "culture" );

			// The door is written first as a separate node, so it goes out even when the event has
			// no name. A null door writes nothing here.
			Serialize( e.Door, serializer );

			// Without a name there is no event node at all, so the timestamp, details, door side
			// and image are only sent with a named event.
			if ( e.Name != null )
			{
				serializer.BeginNode( DoorEventNotificationRootName );
				{
					serializer.AddElement( DoorEventNotificationTimestampKey, e.Timestamp );

					// The offset uses the server's local time zone at the event's own timestamp,
					// so daylight saving at that moment counts. A zone at UTC-5 gives -300
					// minutes, truncated to whole minutes.
					TimeZoneInfo timeZone = TimeZoneInfo.Local;
					var timeZoneOffset = (int)timeZone.GetUtcOffset( e.Timestamp ).TotalMinutes;
					string timeZoneAbbr = StringManager.GetTimeZoneAbbreviation( culture, timeZone, e.Timestamp );
					serializer.AddElement( DoorEventNotificationTimeZoneAbbr, timeZoneAbbr );
					serializer.AddElement( DoorEventNotificationTimeZoneOffset, timeZoneOffset );

					// Name and details are resource codes with parameters, resolved here to text
					// in the requested culture.
					string nameString = StringManager.GetString( culture, e.Name.LanguageResourceCode, e.Name.Parameters );
					serializer.AddElement( DefaultObjectNameKey, nameString );

					if ( e.Details != null )
					{
						string detailsString = StringManager.GetString( culture, e.Details.LanguageResourceCode, e.Details.Parameters );
						serializer.AddElement( DoorEventNotificationDetailsKey, detailsString );
					}

					// An empty door side Guid is left out rather than sent.
					if( Guid.Empty != e.DoorSide)
					{
                        serializer.AddElement(DoorSideRootName, e.DoorSide);
					}

					if ( e.Image != null )
					{
						// Image bytes travel as Base64 text in a string element.
						string refBase64String = Convert.ToBase64String( e.Image );
						serializer.AddElement( DoorEventNotificationImageKey, refBase64String );
					}
				}
				serializer.EndNode();
			}
		}

        /// <summary>
        /// Serializes a Door Side object
        /// </summary>
        /// <param name="doorSide">Door side to serialize</param>
        /// <param name="serializer">serializer</param>
        public static void Serialize(DoorSide doorSide, ICustomSerializer serializer)
        {
            if (doorSide == null)
                return;

            if (serializer == null)
                throw new ArgumentNullException("serializer");

            // A door side node carries its guid, status and name, plus an attachedentities node
            // with the child count as total followed by the children.
            serializer.BeginNode(DoorSideEntityRootName);
            {
                serializer.AddAttribute(DefaultObjectGuidKey, doorSide.Guid);
                serializer.AddElement(DefaultObjectStatusKey, doorSide.IsOnline ? DefaultObjectStatusOnlineValue : DefaultObjectStatusOfflineValue);
                serializer.AddElement(DefaultObjectNameKey, doorSide.Name);
                serializer.BeginNode(AttachedEntitiesRootName);
                {
                    serializer.AddAttribute(TotalAttribute, doorSide.Children.Count());
                    // Children are enumerated twice: once for the total above and once here.
                    Serialize(doorSide.Children, serializer);
                }
                serializer.EndNode();
            }
            serializer.EndNode();
        }


		/// <summary>
		/// Extension method on a collection of alarm instances. The array is named alarm because
		/// each item is written as an alarm node. An empty collection still writes an empty array.
		/// </summary>
		public static void Serialize( this IEnumerable<AlarmInstance> alarmInstances, ICustomSerializer serializer, System.Globalization.CultureInfo cultureInfo )
		{
			if ( alarmInstances == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			serializer.BeginArrayNode( AlarmRootName );
			{
				foreach ( var ai in alarmInstances )
				{
					Serialize( ai, serializer, cultureInfo );
				}
			}
			serializer.EndArrayNode();
		}

		/// <summary>
		/// Writes only areas, cameras, doors and alarms, and silently drops any other type. The
		/// serializer is checked first, so a null serializer throws even with a null collection. An
		/// empty collection writes no array at all.
		/// </summary>
		public static void Serialize( this IEnumerable<ISecurityCenterObject> securityCenterObjects, ICustomSerializer serializer )
		{
			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			if ( securityCenterObjects == null )
				return;

			if (securityCenterObjects.Count() == 0)
				return;

			serializer.BeginArrayNode( EntitiesRootName );
			{
				foreach ( var sco in securityCenterObjects )
				{
					// The casts rely on SecurityCenterObjectType matching the object's runtime
					// class; a mismatch raises InvalidCastException.
					switch ( sco.SecurityCenterObjectType )
					{
						case Common.SecurityCenterObjectType.Area:
							Serialize( (Area)sco, serializer );
							break;
						case Common.SecurityCenterObjectType.Camera:
							Serialize( (Camera)sco, serializer );
							break;
						case Common.SecurityCenterObjectType.Door:
							Serialize( (Door)sco, serializer );
							break;
						case Common.SecurityCenterObjectType.Alarm:
							Serialize( (Alarm)sco, serializer );
							break;
					}
				}
			}
			serializer.EndArrayNode();
		}

		/// <summary>
		/// Fallback for any entity, written under unknownTypeEntity. Its type attribute holds the
		/// localized text found through the resource id on the type's enumeration attribute.
		/// </summary>
		public static void Serialize( ISecurityCenterObject entity, ICustomSerializer serializer, System.Globalization.CultureInfo culture )
		{
			if ( entity == null )
				return;

			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			serializer.BeginNode( EntityRootName );
			{
				serializer.AddAttribute( DefaultObjectGuidKey, entity.Guid );
				serializer.AddAttribute( TypeKey, StringManager.GetString(culture, entity.SecurityCenterObjectType.GetEnumerationAttribute().ResourceId) );
				serializer.AddElement( DefaultObjectNameKey, entity.Name );
				serializer.AddElement( DefaultObjectIsSynchronisedKey, entity.IsSynchronised );
				serializer.AddElement( DefaultObjectIsSharedKey, entity.IsShared );
				serializer.AddElement( DefaultObjectIsSharedOverrideKey, entity.IsSharedOverride );
			}
			serializer.EndNode();
		}

		/// <summary>
		/// Works like the filtered overload, except that types without a dedicated overload go
		/// through the generic entity writer, so every item in the collection is written.
		/// </summary>
		public static void SerializeWithoutFiltering( IEnumerable<ISecurityCenterObject> securityCenterObjects, ICustomSerializer serializer, System.Globalization.CultureInfo culture )
		{
			if ( serializer == null )
				throw new ArgumentNullException( "serializer" );

			if ( securityCenterObjects == null )
				return;

			if (securityCenterObjects.Count() == 0)
				return;

			serializer.BeginArrayNode( EntitiesRootName );
			{
				foreach ( var sco in securityCenterObjects )
				{
					switch ( sco.SecurityCenterObjectType )
					{
						case Common.SecurityCenterObjectType.Area:
							Serialize( (Area)sco, serializer );
							break;
						case Common.SecurityCenterObjectType.Camera:
							Serialize( (Camera)sco, serializer );
							break;
						case Common.SecurityCenterObjectType.Door:
							Serialize( (Door)sco, serializer );
							break;
						case Common.SecurityCenterObjectType.Alarm:
							Serialize( (Alarm)sco, serializer );
							break;
						default:
							Serialize( sco, serializer, culture );
							break;
					}
				}
			}
			serializer.EndArrayNode();
		}
		#endregion
	}
}
