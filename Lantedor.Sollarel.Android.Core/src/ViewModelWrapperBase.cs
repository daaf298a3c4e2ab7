using System;
using Android.OS;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Sollarel.Android.Core
{
	using Mobile.Core.Common;
	using Lantedor.Mobile.Core.Android.Mvvm;
	using Java.Lang;

	/// <summary>
	/// This class is the base class for Android-specific wrappers for Mobile Core view models. You should write
	/// one wrapper class for each view model class (for example, write both a LoginViewModel class as well as a
	/// Login class which inherits from ViewModelWrapperBase to bind to the LoginViewModel properties).
	/// </summary>
	public class ViewModelWrapperBase<T> : BindingContext<T>
		where T : class
	{
		/// <summary>
		/// Kept in a field so the handler stays reachable for as long as this wrapper does.
		/// </summary>
		private PersistenceChangedSubscriptionHandler<SollarelSettings> m_persistenceChangedSubscriptionHandler;

		/// <summary>
		/// Property representing the navigation controller, supplied during construction of this object.
		/// </summary>
		public INavigationProvider NavigationProvider { get; private set; }

		public IPersistentStore PersistentStore { get; private set; }

		/// <summary>
		/// Persistence changed event subscription handler class.
		/// </summary>
		protected internal class PersistenceChangedSubscriptionHandler<T1> : IWeakReferenceSubscriptionHandler<PersistentDataChangedMessage<T1>>
		{
			public Action<PersistentDataChangedMessage<T1>> Action { get; private set; }

			public PersistenceChangedSubscriptionHandler(Action<PersistentDataChangedMessage<T1>> action)
			{
				Action = action;
			}
		}

		/// <summary>
		/// This method implements BindingContext.RunOnUiThread abstract method
		/// </summary>
		protected override void RunOnUiThread(Action action)
		{
			// On the main looper thread the action runs inline, and the caller sees it completed.
			// From any other thread it is handed to the navigation provider instead.
			if (Looper.MainLooper.Thread == Thread.CurrentThread())
			{
				action();
			}
			else
			{
				NavigationProvider.ExecuteOnUIThread(action);
			}
		}

		/// <summary>
		/// Initializes a new instance of the ViewModelWrapperBase class.
		/// </summary>
		/// <param name="navigationProvider">INavigationProvider object.</param>
		public ViewModelWrapperBase(INavigationProvider navigationProvider)
		{
			// RunOnUiThread dereferences NavigationProvider from background threads, so it must
			// never be null.
			if (navigationProvider == null)
				throw new ArgumentNullException(nameof(navigationProvider));

			NavigationProvider = navigationProvider;
			// The store comes from the global container rather than from a constructor argument.
			PersistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();

			m_persistenceChangedSubscriptionHandler =
				new PersistenceChangedSubscriptionHandler<SollarelSettings>(OnPersistenceChanged);

			var messageBus = PersistentStore.MessageBus;
			// When the store has no message bus, no subscription is made and OnPersistenceChanged
			// is never called.
			messageBus?.Subscribe(m_persistenceChangedSubscriptionHandler);
		}

		/// <summary>
		/// This method is called when any value is stored on the persistent store.
		/// </summary>
		/// <param name="message">persistence changed message.</param>
		/// <summary>
		/// The state to save with the screen (null: nothing to save); wrappers with state override it.
		/// </summary>
		public virtual string GetStateData()
		{
			return null;
		}

		protected virtual void OnPersistenceChanged(PersistentDataChangedMessage<SollarelSettings> message)
		{
		}
	}
}
