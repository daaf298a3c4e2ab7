/*
 * A custom attribute whose only data is a settable Name string.
 */
using System;

namespace Lantedor.Sollarel.Android.Core
{
	public class NavigationHookAttribute : Attribute
	{
		public string Name { get; set; }
	}
}
