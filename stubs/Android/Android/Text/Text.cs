// Stand-in for android.text (Mono.Android binding): input filters and the text-changed event arguments.
using System;
using System.Collections.Generic;

namespace Android.Text
{
	public interface IInputFilter : Android.Runtime.IJavaObject
	{
		/// <summary>Stand-in shape of filter(): the text a view accepts from the text given.</summary>
		internal string Apply(string text);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		readonly int m_max;

		public InputFilterLengthFilter(int max) { m_max = max; }

		string IInputFilter.Apply(string text) => text.Length > m_max ? text.Substring(0, m_max) : text;
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}
}

namespace Android.Text.Method
{
	public partial class PasswordTransformationMethod : Java.Lang.Object
	{
	}
}
