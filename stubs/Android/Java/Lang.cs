// Stand-in for java.lang (Java.Lang in Mono.Android): the base object, throwables. No JVM: plain .NET objects.
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
	/// <summary>Base of every bound Java object. Handle stands for the Java peer: non-zero until Dispose releases it.</summary>
	public class Object : IJavaObject
	{
		static long s_lastHandle;
		IntPtr m_handle = new IntPtr(Interlocked.Increment(ref s_lastHandle));

		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { }

		public IntPtr Handle => m_handle;

		public void Dispose()
		{
			Dispose(true);
			m_handle = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }

		public override string ToString() => GetType().FullName + "@" + GetHashCode().ToString("x");

		/// <summary>Java strings arrive as Java.Lang.String; the conversion gives their text (toString() of others).</summary>
		public static explicit operator string(Object value) => value?.ToString();

		public static implicit operator Object(string value) => value == null ? null : new String(value);
	}

	public interface ICharSequence : IJavaObject
	{
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string m_value;
		public String(string value) { m_value = value; }
		public override string ToString() => m_value;
	}

	/// <summary>A boxed Java primitive (java.lang.Integer, Boolean, ...).</summary>
	internal sealed class Boxed : Object
	{
		public Boxed(object value) { Value = value; }
		public object Value { get; }
		public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>A Java class: here the .NET type of the bound class.</summary>
	public sealed class Class : Object
	{
		Class(Type type) { Type = type; }

		internal Type Type { get; }

		public static Class FromType(Type type) => new Class(type);

		/// <summary>The class's name as the manifest lists it.</summary>
		public string Name => Type.FullName;
	}

	public sealed class Integer : Object
	{
		readonly int m_value;

		Integer(int value) { m_value = value; }

		public static Integer ValueOf(int value) => new Integer(value);

		public static explicit operator int(Integer value) => value.m_value;

		public override string ToString() => m_value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public sealed class Thread : Object
	{
		static readonly ThreadLocal<Thread> s_current = new ThreadLocal<Thread>(() => new Thread(System.Threading.Thread.CurrentThread));
		readonly System.Threading.Thread m_thread;

		Thread(System.Threading.Thread thread) { m_thread = thread; }

		public static Thread CurrentThread() => s_current.Value;

		internal static Thread Of(System.Threading.Thread thread) => thread == System.Threading.Thread.CurrentThread ? s_current.Value : new Thread(thread);

		public override bool Equals(object obj) => obj is Thread other && other.m_thread == m_thread;
		public override int GetHashCode() => m_thread.GetHashCode();
		public static bool operator ==(Thread a, Thread b) => ReferenceEquals(a, b) || (a is object && a.Equals(b));
		public static bool operator !=(Thread a, Thread b) => !(a == b);

		public string Name => m_thread.Name ?? "Thread-" + m_thread.ManagedThreadId;
	}

	public static class JavaSystem
	{
		/// <summary>Ends the process with the status given.</summary>
		public static void Exit(int status) => Environment.Exit(status);
	}

	public class Throwable : System.Exception, IJavaObject
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception cause) : base(message, cause) { }
		public Throwable(IntPtr handle, JniHandleOwnership transfer) { }

		public IntPtr Handle { get; private set; } = new IntPtr(1);
		public void Dispose() { Handle = IntPtr.Zero; }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
		public Exception(string message, System.Exception cause) : base(message, cause) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
		public RuntimeException(string message, System.Exception cause) : base(message, cause) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException() { }
		public IllegalArgumentException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }
		public IllegalStateException(string message) : base(message) { }
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
		public IOException(string message, System.Exception cause) : base(message, cause) { }
	}
}
