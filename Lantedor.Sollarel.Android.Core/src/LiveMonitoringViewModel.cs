/*
 * Keeps a grid of live camera tiles in step with entity selection events on the selector's message
 * bus. The layout pattern is chosen from the available patterns to suit the screen orientation and
 * the number of tiles. Tile assignments (tile id, selection properties, timestamp) are kept in a
 * dictionary that survives OnStop. Tile view models exist only between OnStart and OnStop and are
 * rebuilt from that dictionary on each start. Initialize must run before OnStart, because OnStart
 * reads Pattern. The assignments can be saved to and restored from XML, and a timer refreshes each
 * tile's resolution while the view runs.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Android.Content.Res;
using Android.Util;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.Tracking;
using Lantedor.ScMobile.Core.TilePatterns;
using Debug = System.Diagnostics.Debug;
using Orientation = Android.Content.Res.Orientation;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Provides a class to handle the monitoring of tiles.
    /// </summary>
    public class LiveMonitoringViewModel : ViewModelWrapperBase<ILiveMonitoringViewModel>, ILiveMonitoringViewModel, IMonitoringFragmentViewModel
    {
        #region Fields

        /// <summary>
        /// Filled once from TilePatternsProvider; every pattern choice in this class filters it by
        /// orientation and tile count.
        /// </summary>
        private readonly IEnumerable<TilePattern> m_availableTilePatterns;

        private readonly MessageBusHandler<EntityDroppedEvent> m_handlerEntityDropped;

        private readonly MessageBusHandler<EntitySelectedEvent> m_handlerEntitySelected;

        private readonly MessageBusHandler<EntityUnselectedEvent> m_handlerEntityUnselected;

        private readonly MessageBusHandler<OrientationChangedEvent> m_handlerOrientationChanged;

        /// <summary>
        /// Pairs of tile id and tile view model. The list is filled only by OnStart and by
        /// selections made while started, and it is emptied by OnStop, Dispose and Initialize.
        /// </summary>
        private readonly List<Tuple<int, ITileViewModelWrapper>> m_currentTileViewModels =
            new List<Tuple<int, ITileViewModelWrapper>>();

        /// <summary>
        /// Measures how long the current tile count has been held; CurrentTileCount reports the
        /// elapsed time whenever the count changes.
        /// </summary>
        private readonly Stopwatch m_stopwatch = new Stopwatch();

        /// <summary>
        /// Maps a 1-based tile id to its selection properties and the UTC time the tile was filled.
        /// It outlives OnStop, so it is the source for rebuilding view models and for the saved
        /// state. The oldest timestamp marks the tile to evict when the grid is full.
        /// </summary>
        private readonly Dictionary<int, Tuple<IEntitySelectionProperties, DateTime>> m_tileEntities = new Dictionary<int, Tuple<IEntitySelectionProperties, DateTime>>();
        /// <summary>
        /// Used as both the first delay and the repeat period of the resolution timer, so the first
        /// refresh comes 10 seconds after OnStart.
        /// </summary>
        private readonly TimeSpan              m_updateResolutionInterval = TimeSpan.FromSeconds(10);
      
        private readonly SubscriptionToken m_tokenEntityDropped;

        private readonly SubscriptionToken m_tokenEntitySelected;

        private readonly SubscriptionToken m_tokenEntityUnselected;

        private readonly SubscriptionToken m_tokenOrientationChanged;

        private const string TAG = nameof(LiveMonitoringViewModel);

        private TilePattern m_currentPattern;

        private int m_currentTileCount;

        /// <summary>
        /// Decides whether selection and unselection events build and dispose view models, or only
        /// edit the tile dictionary.
        /// </summary>
        private bool m_isStarted;

        /// <summary>
        /// Created lazily in OnStart and set back to null by StopResolutionTimer, so each start
        /// after a stop gets a new timer.
        /// </summary>
        private Timer m_resolutionTimer;

        #endregion

        #region Properties

        /// <inheritdoc />
        public int ActiveTilesCount => m_currentTileViewModels.Count;

        /// <inheritdoc />
        public int MaxSelectionAllowed { get; private set; }

        /// <summary>
        /// Gets the current pattern.
        /// </summary>
        public TilePattern Pattern
        {
            get
            {
                return m_currentPattern;
            }
            private set
            {
                // Initialize assigns the result of a pattern search here, so a search that finds
                // nothing ends in this exception rather than a null Pattern.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                // Compared by reference, so PropertyChanged is raised only when a different
                // pattern object is assigned.
                if (m_currentPattern != value)
                {
                    Log.Debug(TAG, $"New pattern {value.Id}");
                    m_currentPattern = value;
                    RaisePropertyChanged(nameof(Pattern));
                }
            }
        }

        /// <inheritdoc />
        public IMessageBus RequestsBus { get; private set; }

        /// <inheritdoc />
        public IMonitoringState State
        {
            get
            {
                // Builds a fresh snapshot from the tile dictionary on every read. The tile order
                // follows the dictionary's enumeration, not the tile ids.
                var state = new LiveMonitoringState();
                state.TileStates = new SerializableTileState[m_tileEntities.Count()];
                Enumerable.Range(0, state.TileStates.Length).ForEach(i =>
                {
                    // ElementAt walks the dictionary from the start for each index, which keeps
                    // the array in the same enumeration order as the count above.
                    var kv = m_tileEntities.ElementAt(i);
                    state.TileStates[i] = new SerializableTileState
                    {
                        TileId = kv.Key,
                        EntitySelectionProperties = kv.Value.Item1,
                        Timestamp = kv.Value.Item2
                    };
                });
                return state;
            }
        }

        /// <inheritdoc />
        public IList<Tuple<int, ITileViewModelWrapper>> TileModels => m_currentTileViewModels;

        /// <summary>
        /// Setting a different value reports how long the previous count was held, tagged with the
        /// previous count, then restarts timing for the new one. Setting the same value does
        /// nothing.
        /// </summary>
        private int CurrentTileCount 
        {
            get => m_currentTileCount; 
            set
            {
                if (m_currentTileCount != value)
                {
                    // The stopwatch must be stopped before Elapsed is read and restarted after the
                    // field changes, so each duration covers exactly one count.
                    m_stopwatch.Stop();
                    ScMobileTracker.SendTileCountDuration(m_stopwatch.Elapsed, m_currentTileCount);
                    m_currentTileCount = value;
                    m_stopwatch.Restart();
                }
            }
        }

        /// <summary>
        /// Filled by ResolveAllDependencies in the constructor, not by a constructor argument.
        /// </summary>
        [Dependency]
        private IScMobileTracker ScMobileTracker { get; set; }

        private IEntitySelector Selector { get; set; }

        #endregion

        #region Events

        /// <inheritdoc />
        public event EventHandler TileModelsCollectionChanged;

        #endregion

        #region  Constructors

        /// <inheritdoc />
        public LiveMonitoringViewModel(INavigationProvider navigationProvider, IEntitySelector selector) :base(navigationProvider)
        {
            if (navigationProvider == null)
            {
                throw new ArgumentNullException(nameof(navigationProvider));
            }

            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            // Must run before anything that uses ScMobileTracker, which includes any change to
            // CurrentTileCount.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
            m_availableTilePatterns = TilePatternsProvider.GetPatterns();

            // The largest tile count of any pattern caps how many entities can be shown at once.
            // Max throws if the provider returns no patterns.
            MaxSelectionAllowed = m_availableTilePatterns.Select(p => p.TileCount).Max();
            Selector = selector;
            // Selections, unselections, orientation changes and drops all arrive on the selector's
            // own bus. The tokens kept below are what Dispose needs to unsubscribe.
            RequestsBus = Selector.EventsBus;
            m_handlerEntitySelected = new MessageBusHandler<EntitySelectedEvent>(OnEntitySelected);
            m_tokenEntitySelected = RequestsBus.Subscribe(m_handlerEntitySelected);
            m_handlerEntityUnselected = new MessageBusHandler<EntityUnselectedEvent>(OnEntityUnselected);
            m_tokenEntityUnselected = RequestsBus.Subscribe(m_handlerEntityUnselected);
            m_handlerOrientationChanged = new MessageBusHandler<OrientationChangedEvent>(OnOrientationChanged);
            m_tokenOrientationChanged = RequestsBus.Subscribe(m_handlerOrientationChanged);
            m_handlerEntityDropped = new MessageBusHandler<EntityDroppedEvent>(OnEntityDropped);
            m_tokenEntityDropped = RequestsBus.Subscribe(m_handlerEntityDropped);
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Guards against a second Dispose unsubscribing tokens that were already disposed.
            if (!m_disposed)
            {
                if (disposing)
                {
                    RequestsBus.Unsubscribe<EntitySelectedEvent>(m_tokenEntitySelected);
                    m_tokenEntitySelected.Dispose();

                    RequestsBus.Unsubscribe<EntityUnselectedEvent>(m_tokenEntityUnselected);
                    m_tokenEntityUnselected.Dispose();

                    RequestsBus.Unsubscribe<OrientationChangedEvent>(m_tokenOrientationChanged);
                    m_tokenOrientationChanged.Dispose();

                    RequestsBus.Unsubscribe<EntityDroppedEvent>(m_tokenEntityDropped);
                    m_tokenEntityDropped.Dispose();

                    // Each tile view model is stopped before it is disposed, the same order OnStop
                    // uses.
                    m_currentTileViewModels.ForEach(t =>
                    {
                        t.Item2.Stop();
                        t.Item2.Dispose();
                    });

                    m_currentTileViewModels.Clear();
                    // The list is now empty, so this sets the count to 0 and reports the final
                    // duration of the last count.
                    CurrentTileCount = ActiveTilesCount;
                }
            }

            base.Dispose(disposing);
            m_disposed = true;
        }

        /// <inheritdoc />
        public void OnReturnFromDigitalZoom(DigitalZoomState digitalZoomResult)
        {
            // The result is turned into a bus event rather than changing tiles directly. An
            // EntityUnselectedEvent goes onto the bus this class subscribed to in its constructor.
            // Any tile state other than Empty or Playback publishes nothing.
            if (digitalZoomResult.StreamType == DigitalZoomState.TileState.Empty)
            {
                RequestsBus.Publish(new EntityUnselectedEvent(this, digitalZoomResult.CameraSelectionProperties.Entity));
            }
            else if (digitalZoomResult.StreamType == DigitalZoomState.TileState.Playback)
            {
                // Carries the zoom's connection id, last timestamp and live overview flag, so the
                // playback view can continue from where the zoomed tile was.
                RequestsBus.Publish(new SwitchToPlaybackEvent(this,digitalZoomResult.CameraSelectionProperties.Entity as Camera, digitalZoomResult.CameraSelectionProperties.ConnectionId, digitalZoomResult.CameraSelectionProperties.LastTimestamp, digitalZoomResult.LiveOverviewEnabled));
            }
        }

        /// <inheritdoc />
        public void OnReturnFromFullScreen(FullScreenState fullScreenResult)
        {
            // Same mapping as the digital zoom return, except that the playback event carries the
            // full screen result's UTC timestamp and no live overview flag.
            if (fullScreenResult.TileState == FullScreenState.State.Empty)
            {
                RequestsBus.Publish(new EntityUnselectedEvent(this, fullScreenResult.Entity));
            }
            else if (fullScreenResult.TileState == FullScreenState.State.Playback)
            {
                RequestsBus.Publish(new SwitchToPlaybackEvent(this,fullScreenResult.Entity as Camera, fullScreenResult.ConnectionId, fullScreenResult.UtcTimestamp));
            }
        }

        /// <inheritdoc />
        public void OnStart()
        {
            // Makes a repeated OnStart without an OnStop a no-op, so view models are not built
            // twice.
            if (m_isStarted)
            {
               return;
            }

            m_isStarted = true;

            // View models are built below from the dictionary alone, so any left over from an
            // earlier run means OnStop was skipped.
            if (m_currentTileViewModels.Count > 0)
            {
                throw new Exception("Failed assertion on initial live monitoring model state");
            }

            Logger.TraceDebug("LiveMonitoringViewModel OnStart");

            // Square screens are mapped to the portrait patterns by ConvertOrientation.
            var currentOrientation = ConvertOrientation(NavigationProvider.CurrentContext.Resources.Configuration.Orientation);

            if(m_resolutionTimer == null)
            {
                // Runs OnUpdateResolution on a thread pool thread every 10 seconds until
                // StopResolutionTimer is called.
                m_resolutionTimer = new Timer(OnUpdateResolution, null, m_updateResolutionInterval, m_updateResolutionInterval);
            }

            var currentCount = m_tileEntities.Count();

            // An exact fit is preferred. For example, with 3 saved tiles in landscape, a 3-tile
            // landscape pattern wins over a 4-tile one.
            var newPattern = m_availableTilePatterns.Where(pattern =>
                    pattern.SupportedOrientations.Contains(currentOrientation) && pattern.TileCount == currentCount)
                .FirstOrDefault();

            if (newPattern == null)
            {
                // If no exact fit exists, the smallest pattern with room to spare is used, so 3
                // tiles with landscape patterns of 2, 4 and 9 tiles pick 4.
                newPattern = m_availableTilePatterns.Where(pattern =>
                        pattern.SupportedOrientations.Contains(currentOrientation) && pattern.TileCount > currentCount)
                    .OrderBy(pattern => pattern.TileCount)
                    .FirstOrDefault();
            }

            // No pattern for this orientation holds all saved tiles, so the grid cannot be laid
            // out.
            if (newPattern == null)
            {
                throw new Exception("Cannot find a suitable tile pattern");
            }

            // Reads Pattern.Id, so Initialize must already have set Pattern. A pattern change
            // packs the tile ids to 1..n in id order, for example ids {2, 5} become {1, 2}.
            if (Pattern.Id != newPattern.Id)
            {
                // The values are copied to an array before the dictionary is cleared, so the
                // rebuild below does not read a cleared source.
                var sortedTileModels = m_tileEntities.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToArray();

                var tileModels = Enumerable.Range(1, sortedTileModels.Count())
                    .Zip(sortedTileModels, Tuple.Create).ToList();

                m_tileEntities.Clear();
                tileModels.ForEach(t =>
                {
                    m_tileEntities.Add(t.Item1, t.Item2);
                });


                Pattern = newPattern;
            }

            // Even without a pattern change, an id beyond the pattern's tile count would have no
            // cell. For example, ids {1, 6} in a 4-tile pattern are packed to {1, 2}.
            if (m_tileEntities.Any() && m_tileEntities.Max(t => t.Key) > Pattern.TileCount)
            {
                var sortedTileModels = m_tileEntities.OrderBy(t => t.Key).Select(t => t.Value).ToArray();
                m_tileEntities.Clear();
                Enumerable.Range(1, sortedTileModels.Length).ForEach(i =>
                {
                    m_tileEntities.Add(i, sortedTileModels[i - 1]);
                });
            }

            // Keyed by entity Guid; Dictionary.Add throws if two tiles hold the same entity.
            var selectedEntities = new Dictionary<Guid, IEntitySelectionProperties>();

            foreach (var kv in m_tileEntities)
            {
                var vm = TileViewModelFactory.Build(NavigationProvider, kv.Value.Item1, RequestsBus);
                var tm = Tuple.Create(kv.Key, vm);
                m_currentTileViewModels.Add(tm);
                // Each saved tile gets a new view model, because OnStop disposed the earlier ones.
                selectedEntities.Add(kv.Value.Item1.Entity.Guid, kv.Value.Item1);
            }

            RaiseTileModelsCollectionChangedEvent();
            // Tells the selector which entities are on screen, after the UI has been told the tile
            // list changed.
            Selector.UpdateSelectedItems(selectedEntities);

            if (m_tileEntities.Count != m_currentTileViewModels.Count)
            {
                throw new Exception("Failed assertion on live monitoring model state after resume");
            }
            // The count field is set directly, skipping the setter, so no duration is reported for
            // the time the view was stopped.
            m_stopwatch.Restart();
            m_currentTileCount = ActiveTilesCount;

        }

        /// <inheritdoc />
        public void OnStop()
        {
            // Cleared first, so selections that arrive from here on only edit the dictionary. The
            // dictionary itself is kept for the next OnStart.
            m_isStarted = false;
            m_currentTileViewModels.ForEach(t =>
            {
                t.Item2.Stop();
                t.Item2.Dispose();
            });

            m_currentTileViewModels.Clear();
            RaiseTileModelsCollectionChangedEvent();
            // Reports the duration of the running count and sets it to 0.
            CurrentTileCount = ActiveTilesCount;
            // The timer is not needed while no view models exist; OnStart creates a new one.
            StopResolutionTimer();
        }

        private void OnEntityDropped(EntityDroppedEvent droppedEvent)
        {
        }

        /// <summary>
        /// The duplicate check runs in both modes, so selecting an entity that already has a tile
        /// changes nothing. The finally block still updates the tracked count.
        /// </summary>
        private void OnEntitySelected(EntitySelectedEvent selectedEvent)
        {
            try
            {
                if (m_tileEntities.Any(tm => tm.Value.Item1.Entity.Guid.Equals(selectedEvent.EntitySelectionProperty.Entity.Guid)))
                {
                    return;
                }

                int tileIndex;
                if (m_isStarted)
                {
                    try
                    {
                        Log.Debug(TAG, $"Adding {selectedEvent.EntitySelectionProperty.Entity.Guid}");

                        // Note: this is an hardcoded workaround to prevent undesired pixelation...
                        if (m_tileEntities.Count() >= Pattern.TileCount)
                        {
                            // Grows the layout to the smallest pattern with more cells than tiles
                            // in use, for example from a 4-tile to a 6-tile pattern when a fifth
                            // entity arrives. If no larger pattern exists, the pattern stays as it
                            // is.
                            var currentOrientation =
                                ConvertOrientation(NavigationProvider.CurrentContext.Resources.Configuration.Orientation);

                            var newPattern = m_availableTilePatterns
                                .Where(p => p.SupportedOrientations.Contains(currentOrientation) &&
                                            p.TileCount > m_tileEntities.Count()).OrderBy(p => p.TileCount)
                                .FirstOrDefault();

                            if (newPattern != null && Pattern.Id != newPattern.Id)
                            {
                                Log.Debug(TAG, $"New pattern {newPattern.Id}");
                                Pattern = newPattern;
                            }
                        }

                        // When the cap is reached, the tile with the oldest timestamp is evicted
                        // and its id reused. Tiles restored with DateTime.MinValue are therefore
                        // evicted before any tile added later.
                        if (m_tileEntities.Count > 0 && m_tileEntities.Count == MaxSelectionAllowed)
                        {
                            // For example, with tiles 1–4 filled at 10:00, 09:00, 10:05 and 10:10,
                            // tile 2 is cleared and the new entity takes id 2.
                            var removeId = m_tileEntities.OrderBy(t => t.Value.Item2).Select(t => t.Key).First();
                            ClearTile(removeId, true);

                            tileIndex = removeId;
                        }
                        else
                        {
                            // Takes the lowest free id up to the cap, for example id 2 when ids
                            // {1, 3} are taken.
                            tileIndex = Enumerable.Range(1, MaxSelectionAllowed).Where(i => !m_tileEntities.ContainsKey(i)).OrderBy(i => i).First();
                        }

                        // The event's properties are cast to CameraSelectionProperties to read the
                        // connection id. A new properties object is created with DateTime.MinValue
                        // for the new tile.
                        var selectionProperty = new CameraSelectionProperties(selectedEvent.EntitySelectionProperty.Entity, true, DateTime.MinValue, ((CameraSelectionProperties)selectedEvent.EntitySelectionProperty).ConnectionId);
                        var tvm = TileViewModelFactory.Build(NavigationProvider, selectionProperty, RequestsBus);
                        // Adds the tile to both the view model list and the dictionary, stamped
                        // with the current UTC time, and raises the collection event.
                        AddTileModel(tileIndex, tvm);
    

                    }
                    catch (Exception ex)
                    {
                        Logger.TraceError("MonitoringViewModel: error occured durent entity selection {0}", ex);

                    }
                }
                else
                {
                    // The same eviction rule as the started branch applies. Here ClearTile finds
                    // no view model, so only the dictionary entry goes and the selector is not
                    // told to unselect.
                    if (m_tileEntities.Count > 0 && m_tileEntities.Count == MaxSelectionAllowed)
                    {
                        var removeId = m_tileEntities.OrderBy(t => t.Value.Item2).Select(t => t.Key).First();
                        ClearTile(removeId, true);

                        tileIndex = removeId;
                    }
                    else
                    {
                        tileIndex = Enumerable.Range(1, MaxSelectionAllowed).Where(i => !m_tileEntities.ContainsKey(i)).OrderBy(i => i).First();
                    }

                    // While stopped, only the dictionary records the selection; OnStart builds its
                    // view model later. The pattern is not changed here.
                    m_tileEntities.Add(tileIndex, Tuple.Create(selectedEvent.EntitySelectionProperty, DateTime.UtcNow));
                }
            }
            finally
            {
                // While stopped, ActiveTilesCount is 0, so the tracked count does not move.
                CurrentTileCount = ActiveTilesCount;
            }
        }

        private void OnEntityUnselected(EntityUnselectedEvent unselectedEvent)
        {
            try
            {
                // While stopped, there are no view models to dispose, so only the dictionary entry
                // for the entity is removed. Tile ids keep their gap until OnStart packs them.
                if (!m_isStarted)
                {
                    // The event's Entity is compared with each tile's entity Guid.
                    if (m_tileEntities.Values.Any(v => v.Item1.Entity.Guid.Equals(unselectedEvent.Entity)))
                    {
                        var tileIndex = m_tileEntities.Where(kv => kv.Value.Item1.Entity.Guid.Equals(unselectedEvent.Entity))
                            .Select(kv => kv.Key).First();
                        m_tileEntities.Remove(tileIndex);
                    }
                    return;
                }

                // If the entity has no tile, the method returns early, but the finally block still
                // raises the collection event.
                if (!m_currentTileViewModels.Any(tm => tm.Item2.Entity.Guid.Equals(unselectedEvent.Entity)))
                {
                    return;
                }

                try
                {
                    Log.Debug(TAG, $"Removing {unselectedEvent.Entity}");
                    // The list is copied first because ClearTile removes entries from it during
                    // the loop. One collection event is raised in the finally block instead of one
                    // per tile.
                    m_currentTileViewModels.ToArray().Where(tm => tm.Item2.Entity.Guid.Equals(unselectedEvent.Entity)).ForEach(t =>
                    {

                        ClearTile(t.Item1, raiseCollectionChanged: false);                        
                    });

                    var currentOrientation = ConvertOrientation(NavigationProvider.CurrentContext.Resources.Configuration.Orientation);

                    // Picks the largest pattern that is smaller than the current one yet holds the
                    // remaining tiles. For example, with patterns of 1, 2, 4, 6 and 9 tiles, going
                    // from 9 tiles down to 3 remaining picks 6, so each unselection shrinks the
                    // layout by at most one such step.
                    var newPattern = m_availableTilePatterns
                        .Where(pattern => pattern.TileCount < Pattern.TileCount &&
                                          pattern.SupportedOrientations.Contains(currentOrientation) &&
                                          pattern.TileCount >= m_currentTileViewModels.Count())
                        .OrderByDescending(pattern => pattern.TileCount).FirstOrDefault();

                    if (newPattern != null)
                    {
                        // Timestamps are kept by entity Guid because the dictionary is rebuilt
                        // with new tile ids below, and eviction order must survive the
                        // renumbering.
                        var savedTimestamps = m_tileEntities.Select(t => t.Value)
                            .ToDictionary(t => t.Item1.Entity.Guid, t => t.Item2);
                        m_tileEntities.Clear();

                        // Remaining tiles are packed into ids 1..n in their old id order, for
                        // example ids {1, 3, 4} become {1, 2, 3}.
                        var source = m_currentTileViewModels.OrderBy(tm => tm.Item1).Select(tm => tm.Item2);
                        var target = Enumerable.Range(1, source.Count()).Zip(source, Tuple.Create).ToList();
                        var copy = target.ToArray();

                        // The list entries are overwritten by index; copy has exactly as many
                        // items as the list, so every entry is replaced.
                        Enumerable.Range(0, copy.Count()).ForEach(i =>
                        {
                            m_currentTileViewModels[i] = copy[i];
                            m_tileEntities.Add(m_currentTileViewModels[i].Item1,
                                Tuple.Create(
                                    m_currentTileViewModels[i].Item2.CameraSelectionProperty as
                                        IEntitySelectionProperties, savedTimestamps[m_currentTileViewModels[i].Item2.Entity.Guid]));
                        });

                        // If no smaller pattern fits, the ids keep their gaps and the pattern
                        // stays unchanged.
                        if (Pattern.Id != newPattern.Id)
                        {
                            Log.Debug(TAG, $"New pattern {newPattern.Id}");
                            Pattern = newPattern;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.TraceError("MonitoringViewModel: error occured durent entity unselection {0}", ex.ToString());
                }
            }
            finally
            {
                // Runs on every path, including early returns and caught errors.
                CurrentTileCount = ActiveTilesCount;
                RaiseTileModelsCollectionChangedEvent();
            }
        }

        private void OnOrientationChanged(OrientationChangedEvent orientationEvent)
        {
            // Picks the smallest pattern for the new orientation that holds the current view
            // models. While stopped, that count is 0. The tile dictionary is not renumbered here.
            var newPattern = m_availableTilePatterns
                    .Where(pattern => pattern.SupportedOrientations.Contains(orientationEvent.NewOrientation) &&
                                      pattern.TileCount >= m_currentTileViewModels.Count())
                    .OrderBy(pattern => pattern.TileCount).FirstOrDefault();

            // Thrown rather than logged, so the exception goes back to the bus's publish call.
            if (newPattern == null)
            {
                throw new InvalidOperationException(
                    $"A tile pattern is missing for {orientationEvent.NewOrientation} orientation with {m_currentTileViewModels.Count()} active tiles");
            }

            if (newPattern.Id != Pattern.Id)
            {
                Log.Debug(TAG, $"New pattern {newPattern.Id}");
                Pattern = newPattern;
            }
        }

        /// <summary>
        /// Timer callback on a thread pool thread. Tile updates are marshalled to the UI thread,
        /// and failures at every level are logged instead of escaping the timer.
        /// </summary>
        private void OnUpdateResolution(object state)
        {
            try
            {
                NavigationProvider?.ExecuteOnUIThread(() =>
                {
                    try
                    {
                        foreach (var tileModel in m_currentTileViewModels)
                        {
                            // UpdateResolution returns a task that is not awaited; the
                            // continuation only runs on failure and logs the task's exception.
                            tileModel?.Item2.UpdateResolution().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceError(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
        }

        #endregion

        #region ILiveMonitoringViewModel Implements

        /// <inheritdoc />
        public static bool CanInitialize(string serializedStateData)
        {
            // StringReader throws on a null string, so callers must pass text.
            using (var sreader = new StringReader(serializedStateData))
            using (var reader = XmlReader.Create(sreader))
            {
                var serializer = new XmlSerializer(typeof(LiveMonitoringState));
                // Checks only whether the reader's first element is the root that
                // LiveMonitoringState maps to, not whether the whole document is valid.
                return serializer.CanDeserialize(reader);
            }
        }

        /// <inheritdoc />
        public static LiveMonitoringState DeserializeState(string serializedStateData)
        {
            using (var sreader = new StringReader(serializedStateData))
            using (var reader = XmlReader.Create(sreader))
            {
                var serializer = new XmlSerializer(typeof(LiveMonitoringState));
                // The 'as' cast gives null for an unexpected result type; the private Initialize
                // treats null as an empty state.
                return serializer.Deserialize(reader) as LiveMonitoringState;
            }
        }

        /// <inheritdoc />
        public override string GetStateData()
        {
            var sBuilder = new StringBuilder();
            using (var swriter = new StringWriter(sBuilder))
            {
                var serializer = new XmlSerializer(typeof(LiveMonitoringState));
                // Serializes the snapshot built by the State getter, so the XML lists the tiles in
                // dictionary order.
                serializer.Serialize(swriter, State);
                return sBuilder.ToString();
            }
        }
        public void Initialize(LiveMonitoringState state, IPlayerModeSwitchEvent e)
        {
            // For any event other than SwitchToLiveEvent, the state passes through unchanged.
            if (e is SwitchToLiveEvent switchToLive)
            {
                if (state != null)
                {
                    // The latest camera takes the original camera's tiles only when it differs and
                    // has no tile yet. For example, with original A, latest B, tiles [A, C] and
                    // KeepLatestCamera true, the result is [B, C].
                    if (switchToLive.OriginalCamera != null)
                    {
                        // if the latest camera is different and a tile with latest camera does not currently exist, replace original camera with latest camera.
                        if (!switchToLive.OriginalCamera.Guid.Equals(switchToLive.LatestCamera.Guid) &&
                            state.TileStates.FirstOrDefault(x => x.EntitySelectionProperties.Entity.Guid.Equals(switchToLive.LatestCamera.Guid)) == null)
                        {
                            state.TileStates.ForEach(t =>
                            {
                                if (t.EntitySelectionProperties.Entity.Guid.Equals(switchToLive.OriginalCamera.Guid))
                                {
                                    t.EntitySelectionProperties = new CameraSelectionProperties(switchToLive.LatestCamera, true,
                                        DateTime.MinValue, switchToLive.LatestCameraConnectionId);
                                }
                            });
                        }
                    }

                    // Unless told to keep it, every tile showing the latest camera is dropped from
                    // the restored state.
                    if (!switchToLive.KeepLatestCamera && switchToLive.LatestCamera != null)
                    {
                        state.TileStates = state.TileStates.Where(t => !t.EntitySelectionProperties.Entity.Guid.Equals(switchToLive.LatestCamera.Guid)).ToArray();
                    }
                }
                else
                {
                    state = new LiveMonitoringState();
                    // With no saved state, a single tile for the original camera is created. If
                    // there is no original camera, there is no tile.
                    if (switchToLive.OriginalCamera != null)
                    {
                        // The single tile gets id 1 and a DateTime.MinValue timestamp, so it
                        // counts as the oldest tile when the grid is full.
                        state.TileStates = new SerializableTileState[1];
                        Enumerable.Range(0, state.TileStates.Length)
                            .ForEach(i =>
                            {
                                var cameraSelectionProperties = new CameraSelectionProperties(
                                    switchToLive.OriginalCamera, true, DateTime.MinValue,
                                    switchToLive.LatestCameraConnectionId);
                                state.TileStates[i] = new SerializableTileState
                                {
                                    TileId = i + 1,
                                    EntitySelectionProperties = cameraSelectionProperties,
                                    Timestamp = DateTime.MinValue
                                };
                            });
                    }

                    if (!switchToLive.KeepLatestCamera && switchToLive.LatestCamera != null)
                    {
                        // The null check covers the case where no original camera was given.
                        state.TileStates = state.TileStates.Where(t => t != null && !t.EntitySelectionProperties.Entity.Guid.Equals(switchToLive.LatestCamera.Guid)).ToArray();
                    }
                }
            }

            // Loads the adjusted state into the tile dictionary; view models follow on OnStart.
            Initialize(state);
        }

        /// <inheritdoc />
        public void Initialize(string serializedStateData)
        {
            // A null or empty string gives an empty state, so the grid starts with no tiles.
            var state = new LiveMonitoringState();
            if (!string.IsNullOrEmpty(serializedStateData))
            {
                state = DeserializeState(serializedStateData);
            }

            Initialize(state);
        }

        /// <inheritdoc />
        public bool OnBack()
        {
            // Always return false, LiveMonitoring view is back button ready since it does not have its own "back" UI navigation.
            return false;
        }

        /// <inheritdoc />
        public void StopResolutionTimer()
        {
            // Change with -1 (Timeout.Infinite) stops further callbacks before the timer is
            // disposed.
            m_resolutionTimer?.Change(-1, -1);
            m_resolutionTimer?.Dispose();
            // Lets OnStart tell that a new timer is needed.
            m_resolutionTimer = null;
        }
        #endregion

        #region Private methods

        private static TilePattern.Orientation ConvertOrientation(Orientation orientation)
        {
            // Only Landscape, Portrait and Square are mapped; any other value, such as an
            // undefined orientation, throws.
            switch (orientation)
            {
                case Orientation.Landscape:
                    return TilePattern.Orientation.Landscape;
                case Orientation.Portrait:
                // Square screens share the portrait patterns.
                case Orientation.Square:
                    return TilePattern.Orientation.Portrait;
                default:
                    throw new ArgumentOutOfRangeException(nameof(orientation));
            }
        }

        /// <summary>
        /// The view model list and the dictionary both get the same id, and the current UTC time
        /// becomes the eviction timestamp.
        /// </summary>
        private void AddTileModel(int tileId, ITileViewModelWrapper tileViewModel)
        {
            m_currentTileViewModels.Add(Tuple.Create(tileId, tileViewModel));
            m_tileEntities.Add(tileId, Tuple.Create(tileViewModel.CameraSelectionProperty as IEntitySelectionProperties, DateTime.UtcNow));
            RaiseTileModelsCollectionChangedEvent();
        }

        /// <summary>
        /// Removes the dictionary entry whether or not a view model exists. The view model is taken
        /// out of the list before the collection event, then stopped and disposed, and finally the
        /// selector is told to unselect the entity.
        /// </summary>
        private void ClearTile(int tileIndex, bool raiseCollectionChanged = true)
        {
            m_tileEntities.Remove(tileIndex);

            var tvm = m_currentTileViewModels.Where(t => t.Item1 == tileIndex).FirstOrDefault();
            if (tvm != null)
            {
                var entity = tvm.Item2.Entity;
                m_currentTileViewModels.Remove(tvm);
                // Callers that clear several tiles pass false and raise one event themselves.
                if (raiseCollectionChanged)
                {
                    RaiseTileModelsCollectionChangedEvent();
                }

                tvm.Item2.Stop();
                tvm.Item2.Dispose();

                // The entity was read before disposal, so the selector receives it after the view
                // model is gone.
                Selector.UnselectItem(entity);
            }
        }

        /// <summary>
        /// Replaces all tile assignments from the given state and chooses a pattern for it. It
        /// builds no view models and raises no collection event; OnStart does both.
        /// </summary>
        private void Initialize(LiveMonitoringState state)
        {
            if (state == null)
            {
                state = new LiveMonitoringState();
            }

            m_tileEntities.Clear();
            // Existing view models are disposed here without Stop being called first.
            m_currentTileViewModels.ForEach(kv => kv.Item2.Dispose());
            m_currentTileViewModels.Clear();

            var currentOrientation = ConvertOrientation(NavigationProvider.CurrentContext.Resources.Configuration.Orientation);

            // Chooses the smallest pattern for the current orientation that holds all saved tiles.
            // If none fits, the Pattern setter throws ArgumentNullException.
            var pattern = m_availableTilePatterns
                .Where(p => p.SupportedOrientations.Contains(currentOrientation) &&
                            p.TileCount >= state.TileStates.Count())
                .OrderBy(p => p.TileCount)
                .FirstOrDefault();

            Pattern = pattern;
            
            // Saved tile ids are kept as they are, gaps included; Dictionary.Add throws on a
            // repeated id. OnStart packs the ids when needed.
            state.TileStates.ForEach(t =>
                {
                    m_tileEntities.Add(t.TileId, Tuple.Create(t.EntitySelectionProperties, t.Timestamp));
                }
            );
        }

        private void RaiseTileModelsCollectionChangedEvent()
        {
            // Listeners receive null event arguments.
            if (TileModelsCollectionChanged != null)
            {
                TileModelsCollectionChanged(this, null);
            }
        }
        #endregion

        #region nested type: LiveMonitoringState

        /// <summary>
        /// Provides a serializable version of <see cref="LiveMonitoringViewModel"/> to allow XML serialization.
        /// </summary>
        [XmlRoot("livemonitoring")]
        public class LiveMonitoringState : IMonitoringState
        {
            #region properties

            /// <summary>
            /// Gets or sets the states of the different live monitoring tiles.
            /// </summary>
            [XmlArray("tilestates")]
            [XmlArrayItem(typeof(SerializableTileState), ElementName = "tilestate")]
            public SerializableTileState[] TileStates { get; set; }

            #endregion

            #region constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="LiveMonitoringState"/> class.
            /// </summary>
            public LiveMonitoringState()
            {
                // An empty array, so a state created without data, or read from XML without tile
                // states, has zero tiles instead of a null array.
                this.TileStates = new SerializableTileState[0];
            }

            #endregion
        }
        #endregion

        #region nested type: SerializableTileState

        /// <summary>
        /// Provides a representation of a tile state that supports XML serialization.
        /// </summary>
        [XmlRoot("tile", IsNullable = false)]
        public class SerializableTileState
        {
            #region  properties

            /// <summary>
            /// Represents the serializable <see cref="CameraSelectionProperties"/>.
            /// </summary>
            [XmlElement("content")]
            public string Content { get; set; }

            /// <summary>
            /// Gets or sets the <see cref="CameraSelectionProperties"/> of the tile state.
            /// </summary>
            [XmlIgnore]
            public IEntitySelectionProperties EntitySelectionProperties
            {
                get
                {
                    // An absent or empty Content gives null properties.
                    if (string.IsNullOrEmpty(Content))
                    {
                        return null;
                    }

                    // Each read parses Content again, so to change a tile the whole property must
                    // be assigned, which re-serializes it.
                    return CameraSelectionPropertiesHelper.XmlDeserialize(Content);
                }
                set
                {
                    // The value is cast with 'as' to CameraSelectionProperties before it is
                    // serialized into Content.
                    Content = value != null ? CameraSelectionPropertiesHelper.XmlSerialize(value as CameraSelectionProperties) : null;
                }
            }

            /// <summary>
            /// Gets or sets the id of the tile.
            /// </summary>
            [XmlAttribute("id")]
            public int TileId { get; set; }

            /// <summary>
            /// Gets or sets the time when the selection took place.
            /// </summary>
            [XmlAttribute("timestamp")]
            public DateTime Timestamp { get; set; }

            #endregion
        }
        #endregion
    }
}
