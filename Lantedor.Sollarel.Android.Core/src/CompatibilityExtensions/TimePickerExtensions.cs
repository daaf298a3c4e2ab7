using Android.Widget;
using Java.Lang;
using Build = Android.OS.Build;

namespace Lantedor.Sollarel.Android.Core.CompatibilityExtensions
{
    /// <summary>
    /// Hour and Minute on TimePicker exist only from API M; older versions use CurrentHour and
    /// CurrentMinute, which are Java Integer objects.
    /// </summary>
    public static class TimePickerExtensions
    {
        #region Public methods

        /// <summary>
        /// The get compat hour.
        /// </summary>
        /// <param name="timePickerControl">
        /// The time picker control.
        /// </param>
        /// <returns>
        /// Hour of control. 
        /// </returns>
        public static int GetCompatHour(this TimePicker timePickerControl)
        {
            return Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M ? timePickerControl.Hour : (int)timePickerControl.CurrentHour;
        }

        /// <summary>
        /// The get compat minute.
        /// </summary>
        /// <param name="timePickerControl">
        /// The time picker control.
        /// </param>
        /// <returns>
        /// Minutes of control.
        /// </returns>
        public static int GetCompatMinute(this TimePicker timePickerControl)
        {
            return Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M ? timePickerControl.Minute : (int)timePickerControl.CurrentMinute;
        }

        /// <summary>
        /// The set compat hour.
        /// </summary>
        /// <param name="timePickerControl">
        /// The time picker control.
        /// </param>
        /// <param name="hour">
        /// The hour.
        /// </param>
        public static void SetCompatHour(this TimePicker timePickerControl, int hour)
        {
            if (Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
            {
                timePickerControl.Hour = hour;
                return;
            }

            // Older versions need a boxed Java Integer, so the int is wrapped first.
            timePickerControl.CurrentHour = Integer.ValueOf(hour);
        }

        /// <summary>
        /// The set compat minute.
        /// </summary>
        /// <param name="timePickerControl">
        /// The time picker control.
        /// </param>
        /// <param name="minute">
        /// The minutes to be set.
        /// </param>
        public static void SetCompatMinute(this TimePicker timePickerControl, int minute)
        {
            if (Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
            {
                timePickerControl.Minute = minute;
                return;
            }

            timePickerControl.CurrentMinute = Integer.ValueOf(minute);
        }

        #endregion
    }
}
