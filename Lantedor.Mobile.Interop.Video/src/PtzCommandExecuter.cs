/*
 * Runs PTZ commands for one camera one at a time. EnqueueDoPtz adds requests to a locked queue and
 * posts to a run port. OnDoPtz, an exclusive handler on the message queue, takes one command,
 * checks that the camera supports it, sends it to the coordinate manager and re-posts the run port
 * to drain the rest. Pan-tilt and zoom starts are held for a fixed time by a one-shot Timer, which
 * sends the stop and then resumes the queue. A self-renewing one-second timer raises the stopped
 * events once the camera's idle delay has passed. Close stops any motion and disposes the manager
 * under the same lock the timer callbacks take.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Mobile.Resources;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Camera = Lantedor.Sdk.Entities.Camera;
using Lantedor.Sdk.Events;
using Lantedor.Sdk.Events.Video;

using genPtzCommandType = Lantedor.Sdk.PtzCommandType;
using PtzCommandType = Lantedor.Mobile.Common.Messages.PtzCommandType;
using PtzCoordinatesType = Lantedor.Mobile.Common.Messages.PtzCoordinatesType;

namespace Lantedor.Mobile.Interop.Video
{
	internal sealed class PtzCommandExecuter
	{
		/// <summary>
		/// How long a pan-tilt start runs before the timer callback sends StopPanTilt; the queue
		/// does not advance during this hold.
		/// </summary>
		private static readonly TimeSpan PanTiltDuration = TimeSpan.FromMilliseconds(500.0);

		/// <summary>
		/// How long a zoom start runs before StopZoom is sent.
		/// </summary>
		private static readonly TimeSpan ZoomDuration = TimeSpan.FromMilliseconds(1000.0);

		private readonly MessagePort<ActivityTrailNotification> m_activityTrailNotificationPort;

		private readonly Camera m_cameraEntity;

		private readonly MessageQueue m_queue;

		private readonly MessagePort<ValidateActivityAndGetCultureCommand> m_validateActivityAndGetCultureCommandPort;

		private readonly MessagePort<ValidateEventAndGetCultureCommand> m_validateEventAndGetCultureCommandPort;

		/// <summary>
		/// Volatile because it is read without a lock in EnqueueDoPtz and OnDoPtz but set under
		/// m_ptzManagerLock in Close.
		/// </summary>
		private volatile bool m_closed;

		private IEngine m_engine;

		/// <summary>
		/// Tick count of the last processed command. Null means no activation session is open, so
		/// the next command raises PtzActivated; OnTimer resets it to null after the idle delay.
		/// </summary>
		private int? m_idleTicks;

		/// <summary>
		/// True from a timed start until its timer callback or Close clears it; while it or
		/// m_isZooming is set, EnqueueDoPtz does not post to the run port.
		/// </summary>
		private volatile bool m_isPanTilting;

		private volatile bool m_isZooming;

		/// <summary>
		/// Supplies the user and session for the PtzStopped event raised later from OnTimer.
		/// </summary>
		private DoConverterPtzAction m_lastActivatedPtzAction;

		private DoConverterPtzAction m_lastZoomAction;

		private readonly ILogger m_logger;

		private IPtzCoordinateManager m_ptzCoordinateManager;

		/// <summary>
		/// Pending commands, guarded by locking the queue object itself.
		/// </summary>
		private readonly Queue<DoConverterPtzAction> m_ptzCommandQueue = new Queue<DoConverterPtzAction>();

		/// <summary>
		/// Serialises use of m_ptzCoordinateManager between the message queue, the timer callbacks
		/// and Close.
		/// </summary>
		private readonly object m_ptzManagerLock = new object();

		/// <summary>
		/// Each post runs OnDoPtz once, and each run takes at most one command.
		/// </summary>
		private readonly MessagePort<EmptyValue> m_runDoPtzPort = new MessagePort<EmptyValue>();

		private readonly MessagePort<DateTime> m_timerPort = new MessagePort<DateTime>();

		/// <summary>
		/// Same role as m_idleTicks but for the zoom started/stopped event pair.
		/// </summary>
		private int? m_zoomTicks;

		private bool IsPanTiltZooming
		{
			get
			{
				return m_isPanTilting || m_isZooming;
			}
		}

		public PtzCommandExecuter(IEngine engine, MessageQueue queue, Camera camera, MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort, MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort, MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
			: this(engine, queue, camera, null, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort)
		{
		}

		/// <summary>
		/// Lets a coordinate manager be supplied; null falls back to a PtzCoordinateManager built
		/// from the engine and camera.
		/// </summary>
		internal PtzCommandExecuter(IEngine engine, MessageQueue queue, Camera camera, IPtzCoordinateManager ptzCoordinatesManager, MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort, MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort, MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
		{
			m_logger = GlobalLogManager.CreateInstanceLogger(this);
			m_cameraEntity = camera;
			m_queue = queue;
			m_engine = engine;
			m_activityTrailNotificationPort = activityTrailNotificationPort;
			m_validateActivityAndGetCultureCommandPort = validateActivityAndGetCulturePort;
			m_validateEventAndGetCultureCommandPort = validateEventAndGetCulturePort;
			MessageDispatcher.ActivateExclusiveHandlers(queue, MessageHandler.Set<EmptyValue>(m_runDoPtzPort, OnDoPtz));
			MessageDispatcher.ActivateHandler(queue, m_timerPort, OnTimer);
			// OnTimer re-arms this timer on every tick, so the check repeats each second.
			MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromSeconds(1.0), m_timerPort);
			m_ptzCoordinateManager = ptzCoordinatesManager ?? new PtzCoordinateManager(engine, camera);
		}

		private void OnDoPtz(EmptyValue pointlessParam)
		{
			DoConverterPtzAction message;
			lock (m_ptzCommandQueue)
			{
				if (m_ptzCommandQueue.Count == 0)
				{
					return;
				}
				message = m_ptzCommandQueue.Dequeue();
			}
			// After Close, this message and every remaining one complete with ActionDone instead
			// of failing.
			if (m_closed)
			{
				message.PostResult(ActionDone.Instance);
				lock (m_ptzCommandQueue)
				{
					ClearQueue();
				}
				return;
			}
			// CenterAndZoom is first translated by the manager into another command, which is then
			// checked and run like any other.
			if (message.PtzCommand.PtzCommandType == PtzCommandType.CenterAndZoom)
			{
				IPtzCoordinates ptzCooordinatesInfo = m_cameraEntity.GetPtzCooordinatesInfo();
				if (ptzCooordinatesInfo == null || !ptzCooordinatesInfo.UseCoordinatesControls || m_cameraEntity.PtzCapabilities == null || !IsPtzSupported(m_cameraEntity, Lantedor.Sdk.PtzCommandType.ControlPtzCoordinates))
				{
					m_logger.TraceInformation("Ignoring ptz action {0}; It is not supported!", message);
					message.PostFailure(new VideoException(VideoExceptionCode.OperatinNotSupported, new LanguageResourceInfo(10, Lantedor.Sdk.PtzCommandType.ControlPtzCoordinates, m_cameraEntity.Guid)));
					MessageDispatcher.ClearCausality();
					// Every early exit re-posts the run port. Without the re-post, commands
					// already queued would wait, because EnqueueDoPtz only posts when the queue
					// goes from empty to one entry.
					m_runDoPtzPort.Post(EmptyValue.SharedInstance);
					return;
				}
				PtzCommand ptzCommandFromCenterAndZoomPtzCommand = m_ptzCoordinateManager.GetPtzCommandFromCenterAndZoomPtzCommand(message.PtzCommand as CenterAndZoomPtzCommand);
				// No translation means there is nothing to do, and the message completes as done.
				if (ptzCommandFromCenterAndZoomPtzCommand == null)
				{
					message.PostResult(ActionDone.Instance);
					MessageDispatcher.ClearCausality();
					m_runDoPtzPort.Post(EmptyValue.SharedInstance);
					return;
				}
				message.PtzCommand = ptzCommandFromCenterAndZoomPtzCommand;
			}
			genPtzCommandType genPtzCommandType = Conversions.ConvertToInternal(message.PtzCommand.PtzCommandType);
			if (!IsPtzSupported(m_cameraEntity, genPtzCommandType))
			{
				m_logger.TraceInformation("Ignoring ptz action {0}; It is not supported!", message);
				message.PostFailure(new VideoException(VideoExceptionCode.OperatinNotSupported, new LanguageResourceInfo(10, genPtzCommandType, m_cameraEntity.Guid)));
				MessageDispatcher.ClearCausality();
				m_runDoPtzPort.Post(EmptyValue.SharedInstance);
				return;
			}
			// A PtzActivated event is raised only for the first command after an idle period.
			if (!m_idleTicks.HasValue)
			{
				RaisePtzActivated(message);
			}
			// Every accepted command restarts the idle clock. With PtzIdleDelay 5, PtzStopped
			// fires on the first tick more than 5000 ms after the last command.
			m_idleTicks = Environment.TickCount;
			m_lastActivatedPtzAction = message;
			m_logger.TraceDebug("Processing ptz action {0}", message);
			switch (genPtzCommandType)
			{
			case genPtzCommandType.StartPanTilt:
			{
				// Created with no due time and declared first so the callback can dispose its own
				// timer; it only fires once Change arms it.
				Timer timer = null;
				timer = new Timer(delegate
				{
					// Runs on a thread-pool thread, so it takes the lock and rechecks m_closed,
					// because Close may already have stopped the motion and disposed the manager.
					lock (m_ptzManagerLock)
					{
						if (!m_closed && m_ptzCoordinateManager != null)
						{
							m_ptzCoordinateManager.ControlPtz(genPtzCommandType.StopPanTilt, 0, 0);
						}
					}
					// The caller's completion is posted only after the stop, so it waits out the
					// full hold.
					message.PostResult(ActionDone.Instance);
					timer.Dispose();
					MessageDispatcher.ClearCausality();
					m_isPanTilting = false;
					// This post is what resumes the queue after a timed move; the branch below
					// does not re-post.
					m_runDoPtzPort.Post(EmptyValue.SharedInstance);
				});
				lock (m_ptzManagerLock)
				{
					if (!m_closed && m_ptzCoordinateManager != null)
					{
						m_ptzCoordinateManager.ControlPtz(genPtzCommandType, message.PtzCommand.Parameter1, message.PtzCommand.Parameter2);
						m_isPanTilting = true;
						// A period of -1 makes the timer fire only once.
						timer.Change((int)PanTiltDuration.TotalMilliseconds, -1);
						break;
					}
					// Closed or no manager: the message completes at once and the timer is never
					// armed.
					message.PostResult(ActionDone.Instance);
					break;
				}
			}
			case genPtzCommandType.StartZoom:
			{
				// The zoom-started event is raised only when no zoom session is open.
				if (!m_zoomTicks.HasValue)
				{
					RaisePtzZoomEvent(message);
				}
				m_lastZoomAction = message;
				m_zoomTicks = Environment.TickCount;
				Timer zoomTimer = null;
				zoomTimer = new Timer(delegate
				{
					lock (m_ptzManagerLock)
					{
						if (!m_closed && m_ptzCoordinateManager != null)
						{
							m_ptzCoordinateManager.ControlPtz(genPtzCommandType.StopZoom, 0, 0);
							// Restarts the zoom idle clock at the stop, so the stopped event
							// follows the idle delay measured from the end of the zoom.
							m_zoomTicks = Environment.TickCount;
						}
					}
					message.PostResult(ActionDone.Instance);
					zoomTimer.Dispose();
					MessageDispatcher.ClearCausality();
					m_isZooming = false;
					m_runDoPtzPort.Post(EmptyValue.SharedInstance);
				});
				lock (m_ptzManagerLock)
				{
					if (!m_closed && m_ptzCoordinateManager != null)
					{
						m_ptzCoordinateManager.ControlPtz(genPtzCommandType, message.PtzCommand.Parameter1, message.PtzCommand.Parameter2);
						m_isZooming = true;
						zoomTimer.Change((int)ZoomDuration.TotalMilliseconds, -1);
						break;
					}
					message.PostResult(ActionDone.Instance);
					break;
				}
			}
			case genPtzCommandType.ControlPtzCoordinates:
			case genPtzCommandType.SetPtzCoordinates:
				lock (m_ptzManagerLock)
				{
					if (!m_closed && m_ptzCoordinateManager != null)
					{
						// Only SetPositionPtzCommand is applied; other commands of these two types
						// complete without any call to the manager.
						if (message.PtzCommand is SetPositionPtzCommand)
						{
							try
							{
								SetPositionPtzCommand setPositionPtzCommand = message.PtzCommand as SetPositionPtzCommand;
								m_ptzCoordinateManager.SetCoordinates(ConvertToInternal(setPositionPtzCommand.PositionType), setPositionPtzCommand.Pan, setPositionPtzCommand.Tilt, setPositionPtzCommand.Zoom);
							}
							catch (ArgumentOutOfRangeException ex)
							{
								m_logger.TraceError(ex);
							}
						}
					}
				}
				message.PostResult(ActionDone.Instance);
				MessageDispatcher.ClearCausality();
				m_runDoPtzPort.Post(EmptyValue.SharedInstance);
				break;
			default:
				lock (m_ptzManagerLock)
				{
					if (!m_closed && m_ptzCoordinateManager != null)
					{
						m_ptzCoordinateManager.ControlPtz(genPtzCommandType, message.PtzCommand.Parameter1, message.PtzCommand.Parameter2);
						// Only the commands in this branch produce a PtzUsed activity trail.
						SendActivityTrailIfNecessary(message);
					}
				}
				message.PostResult(ActionDone.Instance);
				MessageDispatcher.ClearCausality();
				m_runDoPtzPort.Post(EmptyValue.SharedInstance);
				break;
			}
		}

		private void OnTimer(DateTime dateTime)
		{
			try
			{
				// Elapsed time is the tick difference compared with the delay in milliseconds. For
				// example, with a delay of 3, idle ticks 10000 and a current count of 13500,
				// elapsed is 3500 > 3000, so the event fires.
				if (m_idleTicks.HasValue && Environment.TickCount - m_idleTicks > m_cameraEntity.PtzIdleDelay * 1000)
				{
					RaisePtzStopped();
					m_idleTicks = null;
				}
				if (m_zoomTicks.HasValue && Environment.TickCount - m_zoomTicks > m_cameraEntity.PtzIdleDelay * 1000)
				{
					RaisePtzZoomStopped();
					m_zoomTicks = null;
				}
			}
			finally
			{
				// The timer is re-armed in finally, so an exception while raising an event does
				// not stop later checks.
				MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromSeconds(1.0), m_timerPort);
			}
		}

		/// <summary>
		/// Returns false when the camera is not PTZ or has no capabilities, and otherwise asks the
		/// capabilities.
		/// </summary>
		public static bool IsPtzSupported(Camera camera, genPtzCommandType ptzCommandType)
		{
			if (!camera.IsPtz)
			{
				return false;
			}
			if (camera.PtzCapabilities == null)
			{
				return false;
			}
			return camera.PtzCapabilities.IsSupportedCommand(ptzCommandType);
		}

		/// <summary>
		/// Stops any timed move still in progress. A timer that fires later finds m_closed set and
		/// only completes its message. Clearing m_engine makes later RaiseEvent calls skip the
		/// engine but still send the trail.
		/// </summary>
		public void Close()
		{
			lock (m_ptzManagerLock)
			{
				if (m_ptzCoordinateManager != null)
				{
					if (m_isZooming)
					{
						m_ptzCoordinateManager.ControlPtz(genPtzCommandType.StopZoom, 0, 0);
						m_isZooming = false;
					}
					if (m_isPanTilting)
					{
						m_ptzCoordinateManager.ControlPtz(genPtzCommandType.StopPanTilt, 0, 0);
						m_isPanTilting = false;
					}
					m_ptzCoordinateManager.Dispose();
					m_ptzCoordinateManager = null;
				}
				m_engine = null;
				m_closed = true;
			}
		}

		/// <summary>
		/// After Close, new requests complete at once and are never queued.
		/// </summary>
		public void EnqueueDoPtz(DoConverterPtzAction message)
		{
			if (m_closed)
			{
				message.PostResult(ActionDone.Instance);
				return;
			}
			lock (m_ptzCommandQueue)
			{
				// These three command types replace everything pending; each dropped command
				// completes with ActionDone.
				if (message.PtzCommand.PtzCommandType == PtzCommandType.AutoZoom || message.PtzCommand.PtzCommandType == PtzCommandType.SelectPreset || message.PtzCommand.PtzCommandType == PtzCommandType.PtzActivateTourByIndex)
				{
					ClearQueue();
					m_ptzCommandQueue.Enqueue(message);
					if (!IsPanTiltZooming)
					{
						m_runDoPtzPort.Post(EmptyValue.SharedInstance);
					}
				}
				else
				{
					m_ptzCommandQueue.Enqueue(message);
					// The run port is posted only when the queue was empty. A busy queue is
					// already being drained by OnDoPtz's re-posts or by the timer callback. For
					// example, three quick pan commands cause one post, and the chain handles the
					// other two.
					if (m_ptzCommandQueue.Count == 1 && !IsPanTiltZooming)
					{
						m_runDoPtzPort.Post(EmptyValue.SharedInstance);
					}
				}
			}
		}

		private static Lantedor.Sdk.Media.Ptz.PtzCoordinatesType ConvertToInternal(PtzCoordinatesType ptzCoordinatesType)
		{
			switch (ptzCoordinatesType)
			{
				case PtzCoordinatesType.Absolute:
					return Lantedor.Sdk.Media.Ptz.PtzCoordinatesType.Absolute;
				case PtzCoordinatesType.Relative:
					return Lantedor.Sdk.Media.Ptz.PtzCoordinatesType.Relative;
				default:
					// Any other value throws; OnDoPtz catches only ArgumentOutOfRangeException
					// around this call.
					throw new InvalidOperationException("No conversion value found for Lantedor.Mobile.Common.Messages.PtzCoordinatesType." + Enum<PtzCoordinatesType>.GetName(ptzCoordinatesType));
			}
		}

		/// <summary>
		/// Only presets, tours, auto-zoom and center get text; presets and tours include
		/// Parameter1. Any other type yields an empty description.
		/// </summary>
		private static string GetActivityTrailDescription(CultureInfo culture, PtzCommand ptzCommand)
		{
			switch (ptzCommand.PtzCommandType)
			{
			case PtzCommandType.SelectPreset:
				return StringManager.GetString(culture, 1251, ptzCommand.Parameter1);
			case PtzCommandType.PtzActivateTourByIndex:
				return StringManager.GetString(culture, 1252, ptzCommand.Parameter1);
			case PtzCommandType.AutoZoom:
				return StringManager.GetString(culture, 1253);
			case PtzCommandType.Center:
				return StringManager.GetString(culture, 1254);
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Callers must hold the lock on m_ptzCommandQueue. Each dropped command completes as done
		/// rather than failed.
		/// </summary>
		private void ClearQueue()
		{
			while (m_ptzCommandQueue.Count > 0)
			{
				DoConverterPtzAction doConverterPtzAction = m_ptzCommandQueue.Dequeue();
				doConverterPtzAction.PostResult(ActionDone.Instance);
			}
		}

		/// <summary>
		/// The engine is null after Close, so the event is not raised, but the activity trail is
		/// still attempted.
		/// </summary>
		private void RaiseEvent(Event ev, DoConverterPtzAction action = null)
		{
			if (m_engine != null)
			{
				m_engine.ActionManager.RaiseEvent(ev);
			}
			SendActivityTrailForEventIfNecessary(ev, action);
		}

		private void RaisePtzActivated(DoConverterPtzAction action)
		{
			PtzActivatedEvent ptzActivatedEvent = PtzActivatedEvent.CreateInstance();
			ptzActivatedEvent.SourceEntity = m_cameraEntity.Guid;
			ptzActivatedEvent.Timestamp = DateTime.UtcNow;
			ptzActivatedEvent.UserGuid = action.UserId;
			RaiseEvent(ptzActivatedEvent, action);
		}

		private void RaisePtzStopped()
		{
			PtzStoppedEvent ptzStoppedEvent = PtzStoppedEvent.CreateInstance();
			ptzStoppedEvent.SourceEntity = m_cameraEntity.Guid;
			ptzStoppedEvent.Timestamp = DateTime.UtcNow;
			// The event is attributed to the last command processed before the idle timeout.
			RaiseEvent(ptzStoppedEvent, m_lastActivatedPtzAction);
		}

		private void RaisePtzZoomEvent(DoConverterPtzAction action)
		{
			PtzZoomByUserStartedEvent ptzZoomByUserStartedEvent = PtzZoomByUserStartedEvent.CreateInstance();
			ptzZoomByUserStartedEvent.SourceEntity = m_cameraEntity.Guid;
			ptzZoomByUserStartedEvent.UserGuid = action.UserId;
			ptzZoomByUserStartedEvent.Timestamp = DateTime.UtcNow;
			RaiseEvent(ptzZoomByUserStartedEvent, action);
		}

		private void RaisePtzZoomStopped()
		{
			PtzZoomByUserStoppedEvent ptzZoomByUserStoppedEvent = PtzZoomByUserStoppedEvent.CreateInstance();
			ptzZoomByUserStoppedEvent.SourceEntity = m_cameraEntity.Guid;
			ptzZoomByUserStoppedEvent.Timestamp = DateTime.UtcNow;
			ptzZoomByUserStoppedEvent.UserGuid = m_lastZoomAction.UserId;
			RaiseEvent(ptzZoomByUserStoppedEvent, m_lastZoomAction);
		}

		/// <summary>
		/// Only PtzActivated, PtzZoomStarted and PtzZoomStopped produce a trail, so PtzStopped
		/// never does. The validation reply arrives on m_queue, and a null Result means no trail is
		/// posted.
		/// </summary>
		private void SendActivityTrailForEventIfNecessary(Event eventToSend, DoConverterPtzAction action)
		{
			if (m_validateEventAndGetCultureCommandPort == null)
			{
				return;
			}
			SecurityCenterEventType securityCenterEventType = Conversions.ConvertToExternal(eventToSend.Type);
			switch (securityCenterEventType)
			{
			case SecurityCenterEventType.PtzActivated:
			case SecurityCenterEventType.PtzZoomStarted:
			case SecurityCenterEventType.PtzZoomStopped:
			{
				ValidateEventAndGetCultureCommand validateEventAndGetCultureCommand = new ValidateEventAndGetCultureCommand(securityCenterEventType);
				validateEventAndGetCultureCommand.ActivateChoiceIgnoreTimeout(m_queue, delegate(CultureInfo success)
				{
					if (validateEventAndGetCultureCommand.Result != null)
					{
						EnumerationAttribute enumerationAttribute = securityCenterEventType.GetEnumerationAttribute();
						// Uses the event type's enumeration resource when it has one, and
						// otherwise the enum name.
						string activityTrailDescription = (enumerationAttribute != null) ? StringManager.GetString(validateEventAndGetCultureCommand.Result, enumerationAttribute.ResourceId) : Enum<SecurityCenterEventType>.GetName(securityCenterEventType);
						ActivityTrailNotification activityTrailNotification;
						if (action != null)
						{
							ActivityTrailInfo info = (action.WebClientSession ? (ActivityTrailInfo)new WebClientActivityTrailInfo(securityCenterEventType, activityTrailDescription, m_cameraEntity.Guid) : new MobileDeviceActivityTrailInfo(securityCenterEventType, activityTrailDescription, m_cameraEntity.Guid));
							activityTrailNotification = new ActivityTrailNotification(action.SessionId, info);
						}
						else
						{
							// With no action there is no session, so the notification is ownerless
							// with an empty session id.
							OwnerlessActivityTrailInfo ownerlessInfo = new OwnerlessActivityTrailInfo(securityCenterEventType, activityTrailDescription, m_cameraEntity.Guid);
							activityTrailNotification = new ActivityTrailNotification(string.Empty, ownerlessInfo);
						}
						m_activityTrailNotificationPort.Post(activityTrailNotification);
					}
				});
				m_validateEventAndGetCultureCommandPort.Post(validateEventAndGetCultureCommand);
				break;
			}
			}
		}

		/// <summary>
		/// Posts a PtzUsed trail described by GetActivityTrailDescription, but only once validation
		/// returns a culture. It is built as a web or mobile trail according to the action's
		/// session kind.
		/// </summary>
		private void SendActivityTrailIfNecessary(DoConverterPtzAction action)
		{
			if (m_validateActivityAndGetCultureCommandPort == null)
			{
				return;
			}
			ValidateActivityAndGetCultureCommand validateActivityAndGetCultureCommand = new ValidateActivityAndGetCultureCommand(ActivityType.PtzUsed);
			validateActivityAndGetCultureCommand.ActivateChoiceIgnoreTimeout(m_queue, delegate(CultureInfo success)
			{
				if (validateActivityAndGetCultureCommand.Result != null)
				{
					string activityTrailDescription = GetActivityTrailDescription(validateActivityAndGetCultureCommand.Result, action.PtzCommand);
					ActivityTrailInfo info = (action.WebClientSession ? (ActivityTrailInfo)new WebClientActivityTrailInfo(ActivityType.PtzUsed, activityTrailDescription, m_cameraEntity.Guid) : new MobileDeviceActivityTrailInfo(ActivityType.PtzUsed, activityTrailDescription, m_cameraEntity.Guid));
					ActivityTrailNotification message = new ActivityTrailNotification(action.SessionId, info);
					m_activityTrailNotificationPort.Post(message);
				}
			});
			m_validateActivityAndGetCultureCommandPort.Post(validateActivityAndGetCultureCommand);
		}
	}
}
