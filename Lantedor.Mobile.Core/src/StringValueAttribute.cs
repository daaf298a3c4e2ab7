using System;

namespace Lantedor.Mobile.Core
{
	/// <summary>
	/// Add a string value to the attribute. Can get the value via <see cref="EnumHelper.GetStringValue(object)"/>
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public sealed class StringValueAttribute : Attribute
	{
		/// <summary>
		/// The string value associated with the enum value.
		/// </summary>
		public string StringValue { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="StringValueAttribute"/> class.
		/// </summary>
		public StringValueAttribute()
		{
			// The value defaults to empty, never null, so readers need not check for null.
			StringValue = string.Empty;
		}
	}
}
