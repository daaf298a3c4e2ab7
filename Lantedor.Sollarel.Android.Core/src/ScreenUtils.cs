using System;
using Android.Content.Res;
using Android.Util;

namespace Lantedor.Sollarel.Android.Core
{
	public class ScreenUtils
	{
		private static DisplayMetrics s_displayMetrics;

		/// <summary>
		/// This method converts a pixel value into a logical size. Use that method whenever you define a size in 
		/// pixels so that it will be adjusted to the logical screen size.
		/// </summary>
		public static int ConvertToDensityPixels(int pixels)
		{
			// The density defaults to 1, so before Initialize conversions act as density 1. This
			// check only trips if Initialize stored zero or a negative value.
			if (s_logicalScreenDensity <= 0f)
				throw new InvalidOperationException("Uninitialized");

			// The result is rounded up. With density 2.0, 15 px gives 7.5, which becomes 8.
			return Convert.ToInt32(Math.Ceiling(pixels / s_logicalScreenDensity));
		}

		/// <summary>
		/// This method converts a density-pixel value to hardware pixels.
		/// </summary>
		public static int ConvertToPixels(int densityPixels)
		{
			if (s_logicalScreenDensity <= 0f)
				throw new InvalidOperationException("Uninitialized");

			// With density 1.5, 7 density pixels give 10.5, which becomes 11 px.
			return Convert.ToInt32(Math.Ceiling(densityPixels * s_logicalScreenDensity));
		}

		/// <summary>
		/// Call this method once to obtain the logical screen size from the platform resources.
		/// </summary>
		/// <param name="res">Object containing the device resources.</param>
		public static void Initialize(global::Android.Content.Res.Resources res)
		{
			s_logicalScreenDensity = res.DisplayMetrics.Density;
			s_displayMetrics = res.DisplayMetrics;
		}

		/// <summary>
		/// This method converts a millimeters value to physical pixels.
		/// </summary>
		/// <param name="millimeters">Physical distance in millimeters.</param>
		public static float ConvertMillimetersToPixels(float millimeters)
		{
			// Unlike the density, the metrics have no default, so this throws until Initialize has
			// run.
			if (s_displayMetrics == null)
				throw new InvalidOperationException("Display Metrics Uninitialized");

			return TypedValue.ApplyDimension(ComplexUnitType.Mm,
				millimeters,
				s_displayMetrics);
		}

		private static float s_logicalScreenDensity = 1f;
	}
}
