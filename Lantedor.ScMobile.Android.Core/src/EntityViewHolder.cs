/*
 * Holds the Android views for one entity row and connects them to user input. A click asks the
 * actions manager to select the row's entity. Touch events drive a drag gesture: the first Move
 * records a start point, and once the finger has moved far enough a platform drag starts, carrying
 * the serialized drag metadata. Dispose unhooks both handlers and releases each native view and
 * the thumbnail bitmap, so the holder must be disposed once its row is no longer used.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Created by the list's adapter code with views it has already inflated. The entity, drag
    /// settings and thumbnail can be reassigned later because they have public setters.
    /// </summary>
    public class EntityViewHolder : IDisposable
    {
        #region Fields

        /// <summary>
        /// The minimum movement, in density-independent units, before a drag starts. It is compared
        /// with the result of CalculatedMovementDpUnits.
        /// </summary>
        private const int STARTDRAG_THRESHOLD_DP = 10;
        private bool m_disposed;
        /// <summary>
        /// True once a drag has started in the current gesture. It blocks a second StartDrag until
        /// the tracking is reset.
        /// </summary>
        private bool m_dragStarted = false;
        /// <summary>
        /// The start point of the current move gesture, in pixels. It is null between gestures, and
        /// X and Y are always set and cleared together.
        /// </summary>
        private float? m_moveStartX;
        private float? m_moveStartY;

        #endregion

        #region Properties

        public IEntityActionsManager ActionsManager { get; private set; }

        public string DragDescription { get; set; }

        public bool Draggable { get; set; }

        public LogicalViewDragMetadata DragMetadata { get; set; }

        public string DragMimeType { get; set; }

        public View DragView { get; private set; }

        public IEntity Entity { get; set; }

        public ImageView EntityImageView { get; private set; }

        public TextView EntityTextView { get; private set; }

        public RelativeLayout ItemLayout { get; private set; }

        public TextView PlayerModeTextView { get; private set; }

        public RelativeLayout SelectorView { get; private set; }

        public ImageView SyncImageView { get; private set; }

        public Bitmap ThumbnailBitmap { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The entity and dragView are not checked for null; every other view and the actions
        /// manager must be non-null or ArgumentNullException is thrown.
        /// </summary>
        public EntityViewHolder(IEntity entity, RelativeLayout itemLayout, ImageView entityImage, ImageView syncImage,
                                RelativeLayout selectorView, TextView itemText, View dragView, TextView playerMode, IEntityActionsManager actionsManager)
        {
            if (itemLayout == null)
            {
                throw new ArgumentNullException("itemLayout");
            }

            if (entityImage == null)
            {
                throw new ArgumentNullException("entityImage");
            }

            if (syncImage == null)
            {
                throw new ArgumentNullException("syncImage");
            }

            if (selectorView == null)
            {
                throw new ArgumentNullException("selectorView");
            }

            if (itemText == null)
            {
                throw new ArgumentNullException("itemText");
            }

            if (playerMode == null)
            {
                throw new ArgumentNullException("playerMode");
            }

            if (actionsManager == null)
            {
                throw new ArgumentNullException("actionsManager");
            }

            Entity = entity;
            ItemLayout = itemLayout;
            EntityImageView = entityImage;
            SyncImageView = syncImage;
            SelectorView = selectorView;
            EntityTextView = itemText;
            DragView = dragView;
            PlayerModeTextView = playerMode;
            ActionsManager = actionsManager;

            // These subscriptions stay active until Dispose removes them from the same layout
            // instance.
            ItemLayout.Click += OnItemLayoutClick;
            ItemLayout.Touch += OnItemLayoutTouch;
        }

        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The standard dispose pattern. With disposing true, each wrapped view is taken into a
        /// local and its property is set to null before the view is disposed, so handlers that run
        /// afterwards see null. The Handle check skips Java peers that have already been released.
        /// With disposing false (the finalizer path), only the actions manager is dropped and the
        /// holder is marked disposed. The m_disposed flag makes repeated calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    var itemLayout = ItemLayout;
                    ItemLayout = null;
                    if (itemLayout != null && itemLayout.Handle != IntPtr.Zero)
                    {
                        itemLayout.Click -= OnItemLayoutClick;
                        itemLayout.Touch -= OnItemLayoutTouch;
                        itemLayout.Dispose();
                    }

                    var entityImageView = EntityImageView;
                    EntityImageView = null;
                    if (entityImageView != null && entityImageView.Handle != IntPtr.Zero)
                    {
                        entityImageView.Dispose();
                    }

                    var syncImageView = SyncImageView;
                    SyncImageView = null;
                    if (syncImageView != null && syncImageView.Handle != IntPtr.Zero)
                    {
                        syncImageView.Dispose();
                    }

                    var selectorView = SelectorView;
                    SelectorView = null;
                    if (selectorView != null && selectorView.Handle != IntPtr.Zero)
                    {
                        selectorView.Dispose();
                    }

                    var entityTextView = EntityTextView;
                    EntityTextView = null;
                    if (entityTextView != null && entityTextView.Handle != IntPtr.Zero)
                    {
                        entityTextView.Dispose();
                    }

                    var dragView = DragView;
                    DragView = null;
                    if (dragView != null && dragView.Handle != IntPtr.Zero)
                    {
                        dragView.Dispose();
                    }

                    var playerModeTextView = PlayerModeTextView;
                    PlayerModeTextView = null;
                    if (playerModeTextView != null && playerModeTextView.Handle != IntPtr.Zero)
                    {
                        playerModeTextView.Dispose();
                    }

                    var thumbnailBitmap = ThumbnailBitmap;
                    ThumbnailBitmap = null;
                    if (thumbnailBitmap != null && thumbnailBitmap.Handle != IntPtr.Zero)
                    {
                        // Recycle frees the bitmap's native pixel memory; Dispose then releases
                        // the managed wrapper.
                        thumbnailBitmap.Recycle();
                        thumbnailBitmap.Dispose();
                    }
                }

                // Runs on both paths, so a finalized holder also releases its reference to the
                // actions manager.
                ActionsManager = null;
                m_disposed = true;
            }
        }

        /// <summary>
        /// Reached only when Dispose was never called; it does not touch the other managed views.
        /// </summary>
        ~EntityViewHolder()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The null and Handle checks make a click that arrives after disposal do nothing.
        /// </summary>
        public void OnItemLayoutClick(object sender, EventArgs args)
        {
            var actionsManager = ActionsManager;
            var itemLayout = ItemLayout;
            if (actionsManager != null && itemLayout != null && itemLayout.Handle != IntPtr.Zero)
            {
                ActionsManager.Select(Entity);
            }
        }

        private void OnItemLayoutTouch(object sender, View.TouchEventArgs e)
        {
            // A visible selector means the row is in selection mode. Dragging is then suppressed,
            // and the event resets the tracking as the else branch does.
            bool isEntityBeingSelected = SelectorView.Visibility == ViewStates.Visible;

            // Only Move events on a draggable row that is not being selected advance the drag
            // logic. Down, Up, Cancel and all other events fall to the else branch and clear the
            // state, so each gesture starts fresh.
            if (Draggable && !isEntityBeingSelected && e.Event.Action == MotionEventActions.Move)
            {
                if (m_moveStartX.HasValue)
                {
                    if (!m_moveStartY.HasValue)
                    {
                        // Should never happen (see else section below)
                        throw new InvalidOperationException(
                                        "If moveStartX has a value, moveStartY must also have a value");
                    }
                    // For example, a start point of (100,100) and a current point of (106,108) are
                    // 10 px apart (the square root of 36+64). That value is converted to dp and
                    // compared with the threshold; `!m_dragStarted` stops a repeat within the same
                    // gesture.
                    if (CalculatedMovementDpUnits(m_moveStartX.Value, m_moveStartY.Value, e.Event.GetX(),
                                                  e.Event.GetY())
                        >= STARTDRAG_THRESHOLD_DP && !m_dragStarted)
                    {
                        // The flag is set before StartDrag so that later Move events in this
                        // gesture cannot start another drag.
                        m_dragStarted = true;
                        var dragShadow = new View.DragShadowBuilder(DragView);

                        // The serialization method is static and does not depends on the instance
                        var item = new ClipData.Item(LogicalViewDragSource.SerializeDragMetadata(DragMetadata));

                        var dragData = new ClipData(DragDescription, new[] { DragMimeType }, item);

                        DragView.StartDrag(dragData, dragShadow, null, 0);
                    }
                }
                else
                {
                    // On the first Move, the oldest batched history point is used as the start, so
                    // movement already packed into this event counts toward the threshold. Without
                    // history, the current point is used.
                    if (e.Event.HistorySize > 0)
                    {
                        m_moveStartX = e.Event.GetHistoricalX(0);
                        m_moveStartY = e.Event.GetHistoricalY(0);
                    }
                    else
                    {
                        m_moveStartX = e.Event.GetX();
                        m_moveStartY = e.Event.GetY();
                    }
                }
            }
            else
            {
                m_dragStarted = false;
                m_moveStartX = null;
                m_moveStartY = null;
            }

            // Leaving the event unhandled lets the click handler and other listeners still receive
            // it, so a plain tap still selects the entity.
            e.Handled = false;
        }

        /// <summary>
        /// Computes the straight-line distance between the two points in pixels, rounds it up to a
        /// whole number, and converts it with ScreenUtils.ConvertToDensityPixels so the threshold
        /// does not depend on screen density.
        /// </summary>
        private int CalculatedMovementDpUnits(float startXpx, float startYpx, float endXpx, float endYpx)
        {
            float deltaX = Math.Abs(endXpx - startXpx);
            float deltaY = Math.Abs(endYpx - startYpx);
            return
                ScreenUtils.ConvertToDensityPixels(Convert.ToInt32(
                                                                   Math.Ceiling(
                                                                                Math.Sqrt(Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2)))));
        }

        #endregion
    }
}
