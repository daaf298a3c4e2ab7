/*
 * A SlidingPaneLayout that can decline to intercept certain touch events over one chosen child, so
 * that child receives them instead. SetTouchInterceptionExemption stores the child, and
 * OnInterceptTouchEvent checks it on each event. Any event that fails the check falls through to
 * the base behavior.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
    public class SlidingPaneLayoutEx : SlidingPaneLayout
    {
        private View m_exemptedChild;

        public SlidingPaneLayoutEx(Context context) : base(context)
        {
        }

        public SlidingPaneLayoutEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SlidingPaneLayoutEx(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected SlidingPaneLayoutEx(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // A zero Handle means the Java peer is gone, so the stored view is skipped instead of
            // being queried.
            if (m_exemptedChild != null && m_exemptedChild.Handle != IntPtr.Zero)
            {
                var rcExemptedChildGlobalVisibleRect = new Rect();
                m_exemptedChild.GetGlobalVisibleRect(rcExemptedChildGlobalVisibleRect);

                // RawX and RawY are screen coordinates, which match the global visible rect. The
                // non-short-circuit & evaluates all three conditions.
                if (m_exemptedChild.Visibility == ViewStates.Visible &
                    rcExemptedChildGlobalVisibleRect.Contains(Convert.ToInt32(ev.RawX), Convert.ToInt32(ev.RawY)) &
                    ev.ActionMasked.HasFlag(MotionEventActions.Move))
                {
                    // Returning false keeps the pane from taking over the gesture, so the exempted
                    // child gets it.
                    return false;
                }
            }
            return base.OnInterceptTouchEvent(ev);
        }

        public void SetTouchInterceptionExemption(View exemptedChild)
        {
            m_exemptedChild = exemptedChild;
        }
    }
}
