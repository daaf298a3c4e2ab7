/*
 * Wraps one item view of an entity grid. It holds the item's child views and forwards taps on the
 * item layout to the actions manager as a selection. It also turns a drag gesture on the item into
 * a platform drag-and-drop that carries serialized drag metadata. The constructor hooks the click
 * and touch handlers, and Dispose unhooks them, releases every held view and recycles the
 * thumbnail bitmap.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
	public class EntityViewHolder : IDisposable
	{
		public IEntityActionsManager ActionsManager { get; private set; }
		public Bitmap ThumbnailBitmap { get; set; }
		public string DragDescription { get; set; }
		public bool Draggable { get; set; }
		public LogicalViewDragMetadata DragMetadata { get; set; }
		public string DragMimeType { get; set; }
		public View DragView { get; private set; }
		public ISollarelEntity Entity { get; set; }
		public ImageView EntityImageView { get; private set; }
		public TextView EntityTextView { get; private set; }
		public RelativeLayout ItemLayout { get; private set; }
		public RelativeLayout SelectorView { get; private set; }
		public TextView PlayerModeTextView { get; private set; }
		public TextView BottomMessageTextView { get; private set; }
		/// <summary>
		/// Minimum travel from the recorded start point before a drag begins; a result of exactly
		/// 10 already qualifies because the comparison is &gt;=.
		/// </summary>
		private const int STARTDRAG_THRESHOLD_DP = 10;

		private bool m_disposed;
		/// <summary>
		/// Gesture state kept between touch events: m_dragStarted limits each gesture to one drag,
		/// and the two start coordinates are set together; any non-move event resets all three.
		/// </summary>
		private bool m_dragStarted;
		private float? m_moveStartX;
		private float? m_moveStartY;

		public EntityViewHolder(ISollarelEntity entity, RelativeLayout itemLayout, ImageView entityImage, RelativeLayout selectorView, TextView itemText, View dragView, TextView playerMode, TextView bottomMessageTextView, IEntityActionsManager actionsManager)
		{
			if (itemLayout == null)
			{
				throw new ArgumentNullException("itemLayout");
			}
			if (entityImage == null)
			{
				throw new ArgumentNullException("entityImage");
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

			if (bottomMessageTextView == null)
			{
				throw new ArgumentNullException("bottomMessageTextView");
			}

			if (actionsManager == null)
			{
				throw new ArgumentNullException("actionsManager");
			}

			//Grid View Fields
			Entity = entity;
			ItemLayout = itemLayout;
			EntityImageView = entityImage;
			SelectorView = selectorView;
			EntityTextView = itemText;

			DragView = dragView;
			PlayerModeTextView = playerMode;
			BottomMessageTextView = bottomMessageTextView;

			ActionsManager = actionsManager;

			// Unsubscribed again in Dispose(true).
			ItemLayout.Click += OnItemLayoutClick;
			ItemLayout.Touch += OnItemLayoutTouch;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Each view is read into a local and its property is nulled before disposal,
					// so handlers that run later see null; the Handle check skips Java peers whose
					// handle is already released.
					RelativeLayout entityLayout = ItemLayout;
					ItemLayout = null;
					if (entityLayout != null && entityLayout.Handle != IntPtr.Zero)
					{
						entityLayout.Click -= OnItemLayoutClick;
						entityLayout.Touch -= OnItemLayoutTouch;
						entityLayout.Dispose();
					}

					ImageView entityImage = EntityImageView;
					EntityImageView = null;
					if (entityImage != null && entityImage.Handle != IntPtr.Zero)
					{
						entityImage.Dispose();
					}

					RelativeLayout selector = SelectorView;
					SelectorView = null;
					if (selector != null && selector.Handle != IntPtr.Zero)
					{
						selector.Dispose();
					}

					TextView text = EntityTextView;
					EntityTextView = null;
					if (text != null && text.Handle != IntPtr.Zero)
					{
						text.Dispose();
					}

					View drag = DragView;
					DragView = null;
					if (drag != null && drag.Handle != IntPtr.Zero)
					{
						drag.Dispose();
					}

					TextView mode = PlayerModeTextView;
					PlayerModeTextView = null;
					if (mode != null && mode.Handle != IntPtr.Zero)
					{
						mode.Dispose();
					}

					TextView bottomMessageTextView = BottomMessageTextView;
					BottomMessageTextView = null;
					if (bottomMessageTextView != null && bottomMessageTextView.Handle != IntPtr.Zero)
					{
						bottomMessageTextView.Dispose();
					}

					// Recycle frees the bitmap's pixel memory on the Java side before the managed
					// wrapper is disposed.
					Bitmap thumbnail = ThumbnailBitmap;
					ThumbnailBitmap = null;
					if (thumbnail != null && thumbnail.Handle != IntPtr.Zero)
					{
						thumbnail.Recycle();
						thumbnail.Dispose();
					}
				}

				// The finalizer also reaches this line, but it only drops the manager reference
				// and leaves the views alone.
				ActionsManager = null;
				m_disposed = true;
			}
		}

		~EntityViewHolder()
		{
			Dispose(false);
		}

		public void OnItemLayoutClick(object sender, EventArgs args)
		{
			IEntityActionsManager actionsManager = ActionsManager;
			RelativeLayout itemLayout = ItemLayout;
			// After Dispose, ItemLayout is null, so a late click selects nothing.
			if (actionsManager != null && itemLayout != null && itemLayout.Handle != IntPtr.Zero)
			{
				ActionsManager.Select(Entity);
			}
		}
		private void OnItemLayoutTouch(object sender, View.TouchEventArgs e)
		{
			// While the selector view is visible, every event takes the reset branch, so no drag
			// can start.
			bool isSelectArea = SelectorView.Visibility == ViewStates.Visible;
			if (Draggable && !isSelectArea && e.Event.Action == MotionEventActions.Move)
			{
				if (m_moveStartX.HasValue)
				{
					if (!m_moveStartY.HasValue)
					{
						throw new InvalidOperationException("If moveStartX has a value, moveStartY must also have a value");
					}
					// Example: start (100,100) and current (106,108) give deltas 6 and 8, a pixel
					// distance of 10, which is converted and compared with the threshold.
					if (CalculatedMovementDpUnits(m_moveStartX.Value, m_moveStartY.Value, e.Event.GetX(), e.Event.GetY()) >= STARTDRAG_THRESHOLD_DP)
					{
						if (!m_dragStarted)
						{
							m_dragStarted = true;
							var dragShadowBuilder = new View.DragShadowBuilder(DragView);
							var clipDataItem = new ClipData.Item(LogicalViewDragSource.SerializeDragMetadata(DragMetadata));
							var clipData = new ClipData(DragDescription, new[] { DragMimeType }, clipDataItem);
							
							DragView.StartDragAndDrop(clipData, dragShadowBuilder, null, 0);
						}
					}
				}
				else
				{
					// The first move event only records a start point; the oldest historical
					// sample of a batched event is used when present.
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

			// Leaving the event unhandled lets the layout continue its own touch processing, so
			// taps still raise Click.
			e.Handled = false;
		}

		private int CalculatedMovementDpUnits(float startXpx, float startYpx, float endXpx, float endYpx)
		{
			float deltaX = Math.Abs(endXpx - startXpx);
			float deltaY = Math.Abs(endYpx - startYpx);

			// The Euclidean distance is rounded up to whole pixels, e.g. deltas 1 and 1 give 1.41,
			// rounded to 2, before it goes through ScreenUtils.ConvertToDensityPixels.
			var unitsPx = Convert.ToInt32(Math.Ceiling(Math.Sqrt(Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2))));

			return ScreenUtils.ConvertToDensityPixels(unitsPx);
		}
	}

}
