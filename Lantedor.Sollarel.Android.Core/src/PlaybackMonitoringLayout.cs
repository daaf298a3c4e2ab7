/*
 * A LinearLayout that shows one playback tile for an IPlaybackMonitoringViewModel and accepts
 * camera entities dropped onto it. Initialize binds the view model's TileViewModel, and each
 * change replaces the single child with a tile built by ITileViewFactory. Each change also moves
 * the request bus over to that tile's bus. Drag events on the inner container swap the background
 * and publish entered, exited and dropped events on whichever bus is current. Dispose releases the
 * tiles, the container and both backgrounds.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Android.Support.V4.Content;

using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;

using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Sollarel.Android.Core
{
    // Define a layout for playback that supports drag and drop
    public class PlaybackMonitoringLayout : LinearLayout, IMonitoringLayout, View.IOnDragListener
    {
        private ILogger Logger => DependencyResolver.Container.Resolve<ILogger>();

        /// <summary>
        /// Filled by ResolveAllDependencies in Initialize.
        /// </summary>
        [Dependency]
        private IPersistentStore PersistentStore { get; set; }

        // Drop mime types supported by this layout
        private static readonly IEnumerable<string> DropMimeTypes =
            new[] {
                LogicalViewDragSource.BuildMimeType(EntityType.Camera)
            };

        // Mapping between UI and TilePattern layout ids
        private static readonly Dictionary<int, int> TileIdMappings = new Dictionary<int, int>();

        // State
        private bool m_disposed;

        // Events
        private IMessageBus m_requestBus;

        // Resources
        private LinearLayout m_rootView;
        /// <summary>
        /// Shown while a drag hovers; m_tileNormalBackGround replaces it on exit, end or drop.
        /// </summary>
        private global::Android.Graphics.Drawables.Drawable m_tileDragTargetBackGround;
        private global::Android.Graphics.Drawables.Drawable m_tileNormalBackGround;

        // View Model for our control
        private IPlaybackMonitoringViewModel m_viewModel;

        // Use the resource designer information about tiles to setup our tile mappings
        static PlaybackMonitoringLayout()
        {
            // Scans the generated Resource.Id fields for names made of tile followed by digits; a
            // field named tile3 maps 3 to that field's id. Two names whose numbers parse equal,
            // such as tile3 and tile03, would make Add throw and fail the type initializer.
            var fields =
                from field in typeof(Resource.Id).GetFields()
                let match = Regex.Match(field.Name, @"^tile(\d+)$")
                where match.Success
                select Tuple.Create(int.Parse(match.Groups[1].Value), (int)field.GetValue(null));

            fields.ForEach(x => TileIdMappings.Add(x.Item1, x.Item2));
        }

        /// <summary>
        /// The three context constructors all inflate the same content through Create.
        /// </summary>
        public PlaybackMonitoringLayout(Context ctx) : base(ctx)
        {
            Create(ctx);
        }

        public PlaybackMonitoringLayout(Context ctx, IAttributeSet attrs) : base(ctx, attrs)
        {
            Create(ctx);
        }

        public PlaybackMonitoringLayout(Context ctx, IAttributeSet attrs, int defStyle) : base(ctx, attrs, defStyle)
        {
            Create(ctx);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object. Create is not called here, so this
        /// path loads neither the container nor the backgrounds.
        /// </summary>
        protected PlaybackMonitoringLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }

        /// <summary>
        /// Disposes each child that is an ITileLayout before removing it, then the container and
        /// both drawables. m_disposed is set before base disposal, so the binding's condition stops
        /// further rebuilds.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    var count = m_rootView.ChildCount;
                    for (int i = 0; i < count; i++)
                    {
                        (m_rootView.GetChildAt(i) as ITileLayout)?.Dispose();
                    }
                    m_rootView.RemoveAllViews();

                    m_rootView.Dispose();
                    m_rootView = null;

                    m_tileDragTargetBackGround.Dispose();
                    m_tileDragTargetBackGround = null;

                    m_tileNormalBackGround.Dispose();
                    m_tileNormalBackGround = null;
                }
            }

            m_disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the first child is disposed, since this method never adds more than one. With a
        /// null tile view model the container is left empty and the request bus keeps its last
        /// value.
        /// </summary>
        private void OnTileViewModelChanged(IPlaybackCameraTileViewModelWrapper newTileViewModel)
        {
            if (m_rootView.ChildCount > 0)
            {
                var playbackLayout = m_rootView.GetChildAt(0) as IPlaybackTileLayout;
                playbackLayout?.Dispose();
            }
            m_rootView.RemoveAllViews();

            if (newTileViewModel != null)
            {
                // Drag events after this point are published on the tile's bus instead of the
                // monitoring bus.
                m_requestBus = newTileViewModel.RequestBus;

                var fullTileLayout = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(
                        m_rootView.Context,
                        newTileViewModel) as IPlaybackTileLayout;

                m_rootView.AddView(fullTileLayout as View,
                    new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

                // The tile is added to the container before it receives its view model and the
                // StartStreamWithScreenStart value.
                fullTileLayout.SetViewModel(newTileViewModel, m_viewModel.StartStreamWithScreenStart);
            }
        }

        /// <summary>
        /// Dependencies are resolved on every call, but rebinding happens only for a different view
        /// model. The binding runs OnTileViewModelChanged while the layout is not disposed.
        /// </summary>
        public void Initialize(IPlaybackMonitoringViewModel viewModel)
        {
            this.ResolveAllDependencies();

            if (m_viewModel == null || m_viewModel != viewModel)
            {
                m_viewModel = viewModel;

                var vmWrapper = viewModel as ViewModelWrapperBase<IPlaybackMonitoringViewModel>;
                vmWrapper?.CreateDefaultBindingSet()
                    .BindAction(
                        OnTileViewModelChanged,
                        vm => vm.TileViewModel,
                        () => !m_disposed);

                // The monitoring bus is used until a tile view model supplies its own.
                m_requestBus = viewModel.RequestsBus;
            }
        }

        /// <summary>
        /// Returning true from Started accepts the drag only when the clip description offers the
        /// camera mime type; if it returns false, the view gets no further events for that drag.
        /// </summary>
        public bool OnDrag(View v, DragEvent e)
        {
            var action = e.Action;

            switch (action)
            {
                case DragAction.Started:
                    {
                        var descDrag = e.ClipDescription;
                        return DropMimeTypes.Where(mimeType => descDrag.HasMimeType(mimeType)).Any();
                    }
                case DragAction.Entered:
                    {
                        Background = m_tileDragTargetBackGround;
                        // Entered and exited events carry the value 1 and then fall through to
                        // return false.
                        m_requestBus.Publish(new EntityDragEnteredEvent(this, 1));
                    }
                    break;
                case DragAction.Exited:
                    {
                        Background = m_tileNormalBackGround;
                        m_requestBus.Publish(new EntityDragExitedEvent(this, 1));
                    }
                    break;
                case DragAction.Ended:
                    {
                        Background = m_tileNormalBackGround;
                    }
                    break;
                case DragAction.Drop:
                    {
                        Background = m_tileNormalBackGround;

                        // Get Drag Data
                        var clipData = e.ClipData;
                        // A drop with no items, or whose first item's text does not deserialize,
                        // throws InvalidOperationException instead of returning false.
                        if (clipData.ItemCount == 0)
                        {
                            throw new InvalidOperationException("Incomplete drag data, zero clip data item");
                        }

                        var entityData = LogicalViewDragSource.DeserializeDragMetadata(clipData.GetItemAt(0).Text);
                        if (entityData == null)
                        {
                            throw new InvalidOperationException("Unable to deserialize drag metadata");
                        }

                        // Only the first clip item is read. Its entity is published with the
                        // dropped event, and returning true reports the drop as handled.
                        m_requestBus.Publish(new EntityDroppedEvent(this, 1, entityData.Entity));

                        return true;
                    }
                default:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Leaves the layout unchanged; the fragment's ResizeView calls this after resizing the
        /// parent container.
        /// </summary>
        public void Resize(int availableSpaceWidthPixels)
        {
        }

        /// <summary>
        /// Inflates playback_monitoring_layout straight into this layout, then attaches the drag
        /// listener to the inner PlaybackLayout container. Drops are therefore detected on that
        /// container, while background changes apply to this outer layout.
        /// </summary>
        private void Create(Context ctx)
        {
            // Load the children widget of a playback monitoring layout
            var baseInflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            baseInflater.Inflate(Resource.Layout.playback_monitoring_layout, this, true);

            // Bind UI resources
            m_rootView = FindViewById<LinearLayout>(Resource.Id.PlaybackLayout);

            // Setup drag and drop
            m_rootView.SetOnDragListener(this);

            // Load backgrounds
            m_tileNormalBackGround = ContextCompat.GetDrawable(ctx, Resource.Drawable.tilebackground);
            m_tileDragTargetBackGround = ContextCompat.GetDrawable(ctx, Resource.Drawable.tilebackground_droptarget);
        }
    }
}
