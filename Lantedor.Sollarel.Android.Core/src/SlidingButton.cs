/*
 * Turns an image button into the handle for a paired slider, located by a resource id from its XML
 * attributes. Holding a touch for a second calls the slider's Show, and drags from the gesture
 * detector pass raw screen Y to TouchSlide. On lift, TouchRelease runs after a drag and Hide
 * otherwise. The slider is resolved on first use; its four events are posted to the UI queue and
 * re-raised with this button as sender.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Resource = Lantedor.Sollarel.Android.Core.Resource;

namespace Lantedor.Sollarel.Android.Core
{
	public class SlidingButton : ImageButton, GestureDetector.IOnGestureListener
	{
		private const long LongPressDelayMSecs = 1000;

		protected bool m_disposed = false;
		/// <summary>
		/// Token of the last Down; a delayed Show runs only while this still holds that token, and
		/// Up or Cancel reset it to 0.
		/// </summary>
		private long m_lastMotionDownTimestamp;
		private int m_sliderId = -1;
		private GestureDetector m_myGestureDetector;
		/// <summary>
		/// Set by the first scroll of a gesture; on Up it decides between TouchRelease and Hide.
		/// </summary>
		private bool m_scrolling = false;
		private Lazy<IAttachedSlider> m_slider;

		// Events
		public event EventHandler<int> SlidingLevelSelected;
		public event EventHandler<int> SlidingLevelChanged;
		public event EventHandler SliderHidden;
		public event EventHandler SliderStarted;

		#region Constructors

		public SlidingButton(Context context)
			: base(context)
		{
			Build();
		}

		public SlidingButton(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			Build(attrs);
		}

		public SlidingButton(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			Build(attrs);
		}

		protected SlidingButton(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		#endregion


		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Handlers are detached from the slider before it is disposed.
					if (m_slider.IsValueCreated && m_slider.Value != null)
					{
						m_slider.Value.LevelSelected -= OnAttachedSliderLevelSelection;
						m_slider.Value.LevelChanged -= OnAttachedSliderLevelChanged;
						m_slider.Value.ControlsHidden -= OnAttachedSliderHidden;
						m_slider.Value.SliderStarted -= OnAttachedSliderStarted;
						(m_slider.Value as IDisposable)?.Dispose();
						m_slider = null;
					}

					m_myGestureDetector.Dispose();
					m_myGestureDetector = null;
				}
			}
			m_disposed = true;

			base.Dispose(disposing);
		}

		public void OnLongPress(MotionEvent e)
		{
		}

		public void OnShowPress(MotionEvent e)
		{
		}

		private void OnAttachedSliderLevelSelection(object sender, int level)
		{
			// Post defers the re-raise to this view's message queue; the int from the slider is
			// passed through unchanged.
			Post(() =>
			{
				var handler = SlidingLevelSelected;
				handler?.Invoke(this, level);
			});
		}

		private void OnAttachedSliderLevelChanged(object sender, int level)
		{
			Post(() =>
			{
				var handler = SlidingLevelChanged;
				handler?.Invoke(this, level);
			});
		}

		private void OnAttachedSliderHidden(object sender, EventArgs eventArgs)
		{
			Post(() =>
			{
				var handler = SliderHidden;
				handler?.Invoke(this, eventArgs);
			});
		}

		private void OnAttachedSliderStarted(object sender, EventArgs eventArgs)
		{
			Post(() =>
			{
				var handler = SliderStarted;
				handler?.Invoke(this, eventArgs);
			});
		}

		public bool OnDown(MotionEvent e)
		{
			return false;
		}

		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			return false;
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			// Set even when disabled, so the following Up still goes through TouchRelease.
			m_scrolling = true;

			if (Enabled)
			{
				var slider = m_slider.Value;
				slider?.TouchSlide(e2.RawY);
			}

			return false;
		}

		public bool OnSingleTapUp(MotionEvent e)
		{
			return false;
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Up:
					m_lastMotionDownTimestamp = 0; // Cancel
					var slider = m_slider?.Value;
					if (slider != null)
					{
						// A drag ends with a selection attempt; a touch without movement just
						// hides the slider.
						if (m_scrolling)
						{
							slider.TouchRelease(e.RawY);
						}
						else
						{
							slider.Hide();
						}
					}
					m_scrolling = false;
					break;
				case MotionEventActions.Down:
					// Show is scheduled here rather than through the gesture detector's long
					// press, which Build disables; Enabled is checked when the delay expires.
					long localTimeStamp = DateTime.Now.Ticks;
					m_lastMotionDownTimestamp = localTimeStamp;
					PostDelayed(() =>
					{
						// A later Down replaces the token and Up or Cancel clear it, so only an
						// uninterrupted press shows the slider.
						if (m_lastMotionDownTimestamp == localTimeStamp)
						{
							var sliderControl = m_slider?.Value;
							if ((sliderControl != null) && Enabled)
							{
								sliderControl.Show();
							}
						}
					}, LongPressDelayMSecs);
					break;
				case MotionEventActions.Cancel:
					m_lastMotionDownTimestamp = 0; // Cancel
					var slider2 = m_slider?.Value;
					slider2?.Hide();
					m_scrolling = false;
					break;
			}

			// Every event, including Up and Cancel, still reaches the gesture detector so it can
			// report scrolls.
			return (m_myGestureDetector?.OnTouchEvent(e) ?? false) || base.OnTouchEvent(e);
		}

		public void SetDefaultValueOnShow(int defaultValue)
		{
			m_slider.Value.SetDefaultValueOnShow(defaultValue);
		}

		#region Private

		private void Build(IAttributeSet attrs = null)
		{
			// Resolution waits for first use because ExtendedFindView walks Parent, which is not
			// yet assigned while the constructor runs; Lazy caches the result, including null when
			// no IAttachedSlider is found.
			m_slider = new Lazy<IAttachedSlider>(() =>
			{
				View v = null;
				if (m_sliderId != -1)
				{
					v = ExtendedFindView(m_sliderId);
					m_sliderId = -1;
				}

				var slider = v as IAttachedSlider;
				if (slider != null)
				{
					slider.LevelSelected += OnAttachedSliderLevelSelection;
					slider.LevelChanged += OnAttachedSliderLevelChanged;
					slider.ControlsHidden += OnAttachedSliderHidden;
					slider.SliderStarted += OnAttachedSliderStarted;
				}

				return slider;
			});

			if (attrs != null)
			{
				TypedArray styledAttrs = Context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.SlidingButton, 0, 0);
				try
				{
					m_sliderId = styledAttrs.GetResourceId(Resource.Styleable.SlidingButton_attachedslider, -1);
				}
				finally
				{
					styledAttrs.Recycle();
				}
			}
			m_myGestureDetector = new GestureDetector(this) { IsLongpressEnabled = false };
		}

		/// <summary>
		/// Searches the parent's subtree, then each further ancestor's, so the nearest match wins;
		/// returns null at the root or without a ViewGroup parent.
		/// </summary>
		private View ExtendedFindView(int id, ViewGroup parentGroup = null)
		{
			// Initialization
			if (parentGroup == null)
			{
				parentGroup = Parent as ViewGroup;
				if (parentGroup == null)
				{
					return null;
				}
			}

			View v = parentGroup.FindViewById(id);
			if (v != null)
			{
				return v;
			}
			var nextGroup = parentGroup.Parent as ViewGroup;
			return nextGroup == null ? null : ExtendedFindView(id, nextGroup);
		}

		#endregion
	}
}
