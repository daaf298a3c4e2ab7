using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lantedor.Mobile.Core.Android.Mvvm
{
	/// <summary>
	/// Database that keeps track of all the MvvmBindings..
	/// </summary>
	public abstract class BindingContext<T> : IDisposable where T : class
	{
		/// <summary>
		/// Message bus used to publish property changed messages..
		/// </summary>
		internal IMessageBus PropertiesEventMessageBus
		{
			get;
			private set;
		}

		// Instances of all the MvvmBindings..
		// We need to keep these alive as long as the binding set is alive..
		// This allows us to delete all of them when the binding set is deleted..
		private IList<IDisposable> m_bindings = new List<IDisposable>();

		protected bool m_disposed = false;

		public BindingContext()
		{
			PropertiesEventMessageBus = DependencyResolver.Container.Resolve<IMessageBus>();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					// Free  managed objects.
					ClearBindingSet();
				}

				// This also runs from the finalizer, where the bindings are not disposed and only
				// their references are dropped.
				m_bindings.Clear();

				m_disposed = true;
			}
		}

		~BindingContext()
		{
			Dispose(false);
		}

		/// <summary>
		/// Clear binding set.
		/// </summary>
		public void ClearBindingSet()
		{
			// First delete the binding objects..
			foreach (var item in m_bindings)
			{
				// Every binding is disposed before the list is cleared. A binding's Dispose must
				// not add to or remove from m_bindings, or the foreach throws.
				item.Dispose();
			}

			// Then delete their references..
			m_bindings.Clear();
		}

		/// <summary>
		/// Create a new binding set and keep track of it..
		/// </summary>
		public IBindingSet<TD> CreateBindingSet<TD>() where TD : class, T
		{
			// Create a new binding set..
			var newBindingSet = new BindingSet<TD>(PropertiesEventMessageBus, this as TD, RunOnUiThread);
			// Only tracked sets are disposed by ClearBindingSet and Dispose.
			m_bindings.Add(newBindingSet);
			return newBindingSet;
		}

		/// <summary>
		/// Create a new default binding set and keep track of it..
		/// </summary>
		public IBindingSet<T> CreateDefaultBindingSet()
		{
			// "this as T" passes null as the target when the concrete context is not a T.
			var newBindingSet = new BindingSet<T>(PropertiesEventMessageBus, this as T, RunOnUiThread);
			m_bindings.Add(newBindingSet);
			return newBindingSet;
		}

		protected abstract void RunOnUiThread(Action action);

		/// <summary>
		/// Raise a specific property changed message when this is a Subscriber to a view model..
		/// </summary>
		protected void RaiseExplicitPropertyChanged(string propertyName)
		{
			PropertiesEventMessageBus.Publish(new PropertyChangedMessage(this, propertyName));
		}

		/// <summary>
		/// Raise current property changed when this is a Subscriber to a view model..
		/// </summary>
		protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
		{
			// CallerMemberName supplies the caller's name, so a call from the setter of Title
			// publishes "Title".
			PropertiesEventMessageBus.Publish(new PropertyChangedMessage(this, propertyName));
		}
	}
}
