using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.TilePatterns;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    ///     Android widget based on a GridLayout and responsible for building TileViews/TileLayout
    /// </summary>
	public class LiveMonitoringLayout : GridLayout, IMonitoringLayout
    {
        #region Fields

        private static readonly Dictionary<int, int> TileIdMappings = new Dictionary<int, int>();

        private bool m_disposed;

        private GridLayout m_rootView;

        private IEnumerable<Cell> m_tileCells;

        private ILiveMonitoringViewModel m_viewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Built once per process from the generated resource ids. Every tile number a pattern uses
        /// needs a matching "tileN" id, or the lookup in BuildTileViews throws
        /// KeyNotFoundException.
        /// </summary>
        static LiveMonitoringLayout()
        {
            // Map each tile number to the resource id named "tileN"
            typeof(Resource.Id).GetFields()
                .Select(f => new { f, match = Regex.Match(f.Name, "^tile(\\d+)$") })
                .Where(b => b.match.Success)
                .Select(b => Tuple.Create(int.Parse(b.match.Groups[1].Value), (int)b.f.GetValue(null)))
                .ForEach(x => TileIdMappings.Add(x.Item1, x.Item2));
        }

        public LiveMonitoringLayout(Context ctx)
            : base(ctx)
        {
            Create(ctx);
        }

        public LiveMonitoringLayout(Context ctx, IAttributeSet attrs)
            : base(ctx, attrs)
        {
            Create(ctx);
        }

        public LiveMonitoringLayout(Context ctx, IAttributeSet attrs, int defStyle)
            : base(ctx, attrs, defStyle)
        {
            Create(ctx);
        }

        protected LiveMonitoringLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion

        #region Properties

        #endregion

        #region Overrides

        /// <summary>
        /// Clears managed resources.
        /// </summary>
        /// <param name="disposing"> True to clear managed resources.</param>
        /// <remarks> called implicitly by Dispose from XamarinObject<see cref="XamarinObject.Dispose()" /> or by finalizer.</remarks>
        protected override void Dispose(bool disposing)
        {
            // Disposing is idempotent. A second call returns before touching the cells or the
            // event again.
            if (m_disposed)
            {
                return;
            }

            // Cells are disposed only on an explicit Dispose, not from the finalizer path.
            if (disposing)
            {
                // free other managed objects -consume etc.
                // managed code client needs to explicitly clear it..not by Finalizer.
                m_tileCells?.ForEach(cell => cell.Dispose());
            }

            // always clear event to avoid memory leaks
            if (m_viewModel != null)
            {
                // This runs in both paths so the view model holds no reference back to this
                // layout.
                m_viewModel.TileModelsCollectionChanged -= OnTileModelsCollectionChanged;
            }

            // Note: disposing has been done'ish, but let anything else try to use this object.
            // So nullify any EXTERNAL (not in this class/in Mono) references. 
            m_rootView = null;

            // call Dispose on your base class.
            base.Dispose(disposing);

            m_disposed = true;

            // any "Java-side" clean up will be initiated by JNI
        }

        #endregion

        #region Private Methods

        private void OnTileModelsCollectionChanged(object sender, EventArgs e)
        {
            Logger.TraceDebug("Live Monitoring Layout OnTileModelsCollectionChanged.");
            UpdateTileContents();
        }

        private void OnTilePatternChanged(TilePattern newTilePattern)
        {
            Logger.TraceDebug("Live Monitoring Layout OnTilePatternChanged. Pattern Rows= {0}, Columns= {1}", newTilePattern.RowCount, newTilePattern.ColumnCount);

            var oldLayout = m_tileCells;
            // The new cells are built first, and BuildTileViews empties the grid. Content is then
            // carried over only for tile ids present in both the old and the new pattern. A tile
            // that exists only in the old pattern gets no new cell here.
            m_tileCells = BuildTileViews(m_rootView, m_rootView.Width, m_rootView.Height, newTilePattern);

            oldLayout.Join(
                m_tileCells,
                oldCell => oldCell.TileId,
                newCell => newCell.TileId,
                (oldCell, newCell) => Tuple.Create(oldCell.TileId, oldCell, newCell))
                     .ForEach(
                         t =>
                         {
                             // Move content from legacy cell to new cell.
                             t.Item3.CellContent = t.Item2.CellContent;
                             // After the move the old cell no longer references the content, so
                             // only the new cell owns it.
                             t.Item2.CellContent = null;

                             // Remove Legacy View.
                             t.Item2.CellView.RemoveAllViews();

                             // Cells that were empty in the old pattern stay empty, and nothing is
                             // added.
                             if (t.Item3.CellContent != null)
                             {
                                 // Add content to new View.
                                 var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                                 t.Item3.CellView.AddView(t.Item3.CellContent as View, layoutParams);
                             }
                         });

            // A tile left out of the new pattern may still have its view model in use (tiles are
            // renumbered), so the content lets go of it before the old cells are disposed.
            oldLayout.ForEach(cell =>
            {
                if (cell.CellContent?.ViewModel != null)
                {
                    cell.CellContent.ClearViewModel();
                }

                cell.Dispose();
            });
        }

        #endregion

        #region Public Methods

        #region IMonitoringLayout Members

        public void Initialize(ILiveMonitoringViewModel viewModel)
        {
            // Calling this again with the same view model does nothing. This prevents a second
            // event subscription and a rebuild of the grid.
            if (m_viewModel != null && m_viewModel == viewModel)
            {
                return;
            }

            m_viewModel = viewModel;
            // The root size is read as it is now. Before the first layout pass it can be 0, which
            // gives 0-sized cells until Resize sets real sizes.
            m_tileCells = BuildTileViews(m_rootView, m_rootView.Width, m_rootView.Height, m_viewModel.Pattern);

            // Hook up collection change events
            m_viewModel.TileModelsCollectionChanged += OnTileModelsCollectionChanged;

            Logger.TraceDebug("Initialize Live Monitoring Layout. Pattern Rows= {0}, Columns= {1}", m_viewModel.Pattern.RowCount, m_viewModel.Pattern.ColumnCount);

            // The initial fill is needed because the collection event only covers later changes.
            if (m_viewModel.TileModels.Any())
            {
                UpdateTileContents();
            }

            // Hook up Pattern change events     
            var wrapperViewModel = viewModel as ViewModelWrapperBase<ILiveMonitoringViewModel>;
            
            if (wrapperViewModel != null)
            {
                // The pattern binding stays in effect only while this layout is not disposed. A
                // plain view model that is not a wrapper never gets pattern updates.
                wrapperViewModel.CreateDefaultBindingSet().BindAction(OnTilePatternChanged, vm => vm.Pattern, () => !m_disposed);
            }
        }

        public void Resize(int availableSpaceWidthPixels)
        {
            // This assumes the root sits in a LinearLayout. Any other parameters type makes the
            // cast throw.
            var initialLayout = (LinearLayout.LayoutParams)m_rootView.LayoutParameters;
            
            // Only the width changes. The height and margins are copied from the current
            // parameters.
            m_rootView.LayoutParameters = new LinearLayout.LayoutParams(
                availableSpaceWidthPixels,
                initialLayout.Height)
                {
                    LeftMargin = initialLayout.LeftMargin,
                    TopMargin = initialLayout.TopMargin,
                    RightMargin = initialLayout.RightMargin,
                    BottomMargin = initialLayout.BottomMargin
                };

            m_tileCells.ForEach(cell =>
            {
                // The cell width is the new width divided by the column count. The height still
                // comes from the root's current height.
                cell.CellView.LayoutParameters = BuildCellLayoutParams(cell.CellView.LayoutParameters, availableSpaceWidthPixels, m_rootView.Height, m_viewModel.Pattern);
            });
        }

        #endregion

        #endregion

        #region Nested Classes

        /// <summary>
        /// Android Drag/Drop needs a View Cell to server as the drag zone. 
        /// The application expects a hierarchy of tile layout and in it a tile present. This class bridges the gap
        /// </summary>
        private class Cell : Java.Lang.Object, View.IOnDragListener
        {
            private static readonly IEnumerable<string> DropMimeTypes;
            private readonly Drawable m_tileDragTargetBackGround;
            private readonly Drawable m_tileNormalBackGround;
            private readonly Lantedor.Mobile.Core.Messaging.IMessageBus m_requestBus;
            private bool m_disposed;

            /// <summary>
            /// This is a tile layout including Tile View, no native platform object dependencies, so we can test drag / drop
            /// </summary>
            public ILiveTileLayout CellContent { get; set; }

            /// <summary>
            /// This is a dummy cell, its only role to stitch the drag to the cell content, 
            /// No UT worthwhile
            /// </summary>
            public LinearLayout CellView { get; private set; }

            public int TileId { get; private set; }

            static Cell()
            {
                DropMimeTypes = new List<string>
                {
                    LogicalViewDragSource.BuildMimeType(EntityType.LogicalView)
                };
            }

            public Cell(Lantedor.Mobile.Core.Messaging.IMessageBus requestBus, int tileId, LinearLayout cellView)
            {
                m_requestBus = requestBus;
                TileId = tileId;
                // The cell view is also the drag target. The cell listens to it for drag events.
                CellView = cellView;

                m_tileNormalBackGround = ContextCompat.GetDrawable(cellView.Context, Resource.Drawable.tilebackground);
                m_tileDragTargetBackGround = ContextCompat.GetDrawable(cellView.Context, Resource.Drawable.tilebackground_droptarget);

                CellView.Background = m_tileNormalBackGround;
                cellView.SetOnDragListener(this);
            }

            protected override void Dispose(bool disposing)
            {
                // Guards against disposing the views and drawables twice.
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        CellView?.Dispose();
                        CellContent?.Dispose();

                        m_tileDragTargetBackGround.Dispose();
                        m_tileNormalBackGround.Dispose();
                    }

                    CellView = null;
                    CellContent = null;

                    m_disposed = true;
                }

                base.Dispose(disposing);
            }

            ~Cell()
            {
                Dispose(false);

                GC.SuppressFinalize(this);
            }

            #region IOnDragListener Members

            public bool OnDrag(View v, DragEvent e)
            {
                var action = e.Action;

                switch (action)
                {
                    // Returning true on Started registers this cell for the rest of the drag
                    // events. Drags whose clip description lacks the logical view MIME type are
                    // declined.
                    case DragAction.Started:
                        var descDrag = e.ClipDescription;
                        var validTypes = DropMimeTypes.Where(mimeType => descDrag?.HasMimeType(mimeType) ?? false);

                        return validTypes != null && validTypes.Any();

                    case DragAction.Entered:
                        // Raise an event 
                        m_requestBus.Publish(new EntityDragEnteredEvent(this, TileId));

                        // Change the Zone background
                        this.CellView.Background = m_tileDragTargetBackGround;
                        // The background stays in the drop-target state until the drag exits, ends
                        // or drops.
                        break;

                    case DragAction.Exited:
                        m_requestBus.Publish(new EntityDragExitedEvent(this, TileId));
                        this.CellView.Background = m_tileNormalBackGround;
                        break;

                    case DragAction.Ended:
                        this.CellView.Background = m_tileNormalBackGround;
                        break;

                    case DragAction.Drop:
                        var clipData = e.ClipData;

                        // A drop needs at least one clip item. Its first item's text carries the
                        // serialized metadata.
                        if (clipData.ItemCount == 0)
                        {
                            throw new InvalidOperationException("Incomplete drag data, zero clip data item");
                        }

                        var metadata = LogicalViewDragSource.DeserializeDragMetadata(clipData.GetItemAt(0).Text);

                        if (metadata == null)
                        {
                            throw new InvalidOperationException("Unable to deserialize drag metadata");
                        }

                        // Only the tile id and the entity are published. What happens next is left
                        // to the bus subscribers.
                        m_requestBus.Publish(new EntityDroppedEvent(this, TileId, metadata.Entity));
                        this.CellView.Background = m_tileNormalBackGround;

                        return true;
                }

                // Events not handled above report false.
                return false;
            }

            #endregion
        }

        #endregion
        #region Static Methods

        /// <summary>
        /// Build the tile view based on the supplied pattern
        /// </summary>
        /// <param name="monitoringLayout"></param>
        /// <param name="totalAvailableWidth"></param>
        /// <param name="totalAvailableHeight"></param>
        /// <param name="tilePattern"></param>
        /// <returns></returns>
        /// <remarks>Tile View is not the "tile" but rather a cell holding a tile. The tile itself is build ad-hoc when assigned an entity.</remarks>
        private IEnumerable<Cell> BuildTileViews(
            GridLayout monitoringLayout,
            int totalAvailableWidth,
            int totalAvailableHeight,
            TilePattern tilePattern)
        {
            monitoringLayout.RemoveAllViews();

            monitoringLayout.ColumnCount = tilePattern.ColumnCount;
            monitoringLayout.RowCount = tilePattern.RowCount;
            var tileViews = new List<Cell>();

            // Build the matrix of tile representation based on the pattern
            tilePattern.Rows.ForEach(r => r.Tiles.ForEach(t =>
            {
                // The cell view takes the resource id mapped to its tile number, so a given tile
                // number always maps to the same view id, whatever the pattern.
                var cellView = new LinearLayout(m_rootView.Context) { Id = TileIdMappings[t.Id] };
                var layoutParams = BuildCellLayoutParams(cellView.LayoutParameters, totalAvailableWidth, totalAvailableHeight, tilePattern);

                cellView.LayoutParameters = layoutParams;

                var cell = new Cell(m_viewModel.RequestsBus, t.Id, cellView);

                tileViews.Add(cell);
                monitoringLayout.AddView(cellView);
            }));

            return tileViews;
        }

        private static LayoutParams BuildCellLayoutParams(ViewGroup.LayoutParams currentLayoutParams, int availableWidthPixels, int availableHeightPixels, TilePattern tilePattern)
        {
            // A freshly built LinearLayout has no parameters yet, so new grid parameters are
            // created.
            currentLayoutParams = currentLayoutParams ?? new GridLayout.LayoutParams();

            var cellParams = currentLayoutParams as GridLayout.LayoutParams;

            // Parameters of another type cannot carry a grid position, so they are rejected rather
            // than replaced.
            if (!(currentLayoutParams is GridLayout.LayoutParams))
            {
                throw new ArgumentException("currentLayoutParams is not of type GridLayout.LayoutParams");
            }

            // Integer division drops the remainder. For example, a width of 1000 px over 3 columns
            // gives 333 px cells and leaves 1 px unused. A row or column count of zero would throw
            // DivideByZeroException.
            cellParams.Height = availableHeightPixels / tilePattern.RowCount;
            cellParams.Width = availableWidthPixels / tilePattern.ColumnCount;
            cellParams.SetMargins(
                0,
                0,
                0,
                0);

            // With margins at zero, the cells fill the grid with no gaps.
            cellParams.SetGravity(GravityFlags.Center);

            return cellParams;
        }

        private void Create(Context ctx)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            // Inflating with attachToRoot set to true adds the layout's views to this widget and
            // returns this widget, so m_rootView refers to this grid.
            m_rootView = inflater.Inflate(Resource.Layout.live_monitoring_layout, this, true) as GridLayout;
        }

        /// <summary>
        /// Simple reconciliative algorithm responsible for maintaining the live cell hierarchy
        /// with the relevant tile as defined by the view model
        /// </summary>
        private void UpdateTileContents()
        {
            // A snapshot, so the joins below work on a stable list.
            var tileModels = m_viewModel.TileModels.ToList();

            // A left outer join on the tile id. Every cell appears, paired with each model whose
            // Item1 matches its id, or with null when none matches.
            var updatedTiles = m_tileCells.GroupJoin(
                tileModels,
                oldCell => oldCell.TileId,
                tempTile => tempTile.Item1,
                (oldCell, newTiles) => new { oldCell, newTiles })
                .SelectMany(
                    b => b.newTiles.DefaultIfEmpty(),
                    (b, newTile) => new
                    {
                        TileId = b.oldCell.TileId,
                        Cell = b.oldCell,
                        NewViewModel = newTile?.Item2
                    }).ToList();

            // 1- Clean up any existing cell that would have to its layout model
            updatedTiles.ForEach(tile =>
            {
                if (tile.Cell.CellContent != null)
                {
                    // Content is rebuilt when the tile is cleared, when it shows a different
                    // entity, or when it switches between live and non-live. Otherwise the
                    // existing view is kept.
                    if (tile.NewViewModel == null || tile.Cell.CellContent.ViewModel.Entity.Guid != tile.NewViewModel.Entity.Guid
                        || tile.Cell.CellContent.ViewModel.IsLive != tile.NewViewModel.IsLive)
                    {
                        // Detach the previous content
                        tile.Cell.CellContent.ClearViewModel();
                        tile.Cell.CellContent.Dispose();

                        tile.Cell.CellContent = null;
                        // Emptying the cell view here lets step 2 attach new content without a
                        // parent conflict.
                        tile.Cell.CellView.RemoveAllViews();
                    }
                }
            });

            // 2- Build any missing cell container
            updatedTiles.ForEach(tile =>
            {
                // if the cell has no tile and we have a new model coming in
                if (tile.Cell.CellContent == null && tile.NewViewModel != null)
                {
                    // Cell sizes are recomputed from the current root size and pattern before the
                    // new tile is attached.
                    var layoutParams = BuildCellLayoutParams(tile.Cell.CellView.LayoutParameters, m_rootView.Width, m_rootView.Height, m_viewModel.Pattern);
                    tile.Cell.CellView.LayoutParameters = layoutParams;
                    tile.Cell.CellContent = DependencyResolver.Container.Resolve<ITileViewFactory>().BuildView(m_rootView.Context, tile.NewViewModel) as ILiveTileLayout;
                    // The view model is set before the view is added to the cell.
                    tile.Cell.CellContent.SetViewModel(tile.NewViewModel);

                    var tileLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    tile.Cell.CellView.AddView(tile.Cell.CellContent as View, tileLayoutParams);
                }
            });
        }
        #endregion
    }
}
