using System;

namespace Lantedor.Mobile.Core.Behaviors
{
    /// <summary>
    /// Base class for behaviors and services.
    /// </summary>
    /// <typeparam name="T">The type of View element.</typeparam>
    public abstract class BehaviorBase<T> : IBehavior, IDisposable
     where T : IBehaviorCollection
    {
        T _associatedObject;
        /// <summary>
        /// A new behavior starts as active, so the first IsActive = true does nothing. AttachTo and
        /// DetachFrom never read or change this flag.
        /// </summary>
        bool _isActive = true;
        /// <summary>
        /// Will be called upon attaching this behavior to the View.
        /// </summary>
        /// <param name="behaviorCollection"></param>
        /// <param name="fromActivation"></param>
        protected abstract void OnAttachTo(T behaviorCollection, bool fromActivation = false);

        /// <summary>
        /// Will be called upon detaching this behavior from the view.
        /// </summary>
        /// <param name="behaviorCollection"></param>
        /// <param name="fromDeactivation"></param>
        protected abstract void OnDetachFrom(T behaviorCollection, bool fromDeactivation = false);

        #region Properties

        /// <summary>
        /// A Reference to the Attached View element
        /// </summary>
        protected T AssociatedObject
        {
            get => _associatedObject;
            private set => _associatedObject = value;
        }
      
        /// <summary>
        /// Indicates whether or not this behavior is currently attached to an element.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (value == _isActive)
                    return;

                // Turning the behavior on calls OnAttachTo with the object it is still bound to.
                // If it was never attached or has been detached, that value is default.
                if (value)
                {
                    OnAttachTo(AssociatedObject, fromActivation: true);
                }
                else
                {
                    OnDetachFrom(AssociatedObject, fromDeactivation: true);
                }
                // The flag changes only after the hook returns. If the hook throws, IsActive keeps
                // its old value, and setting it again runs the hook again.
                _isActive = value;
            }
        }
        #endregion

        #region Implementation of IBehavior
        /// <summary>
        /// Attaches this behavior to the specified view element.
        /// </summary>
        /// <param name="behaviorCollection"></param>
        public void AttachTo(IBehaviorCollection behaviorCollection)
        {
            // This throws InvalidCastException if the collection is not a T. In that case
            // AssociatedObject is left unchanged and no hook runs.
            AssociatedObject = (T)behaviorCollection;
            OnAttachTo(AssociatedObject);
        }

        /// <summary>
        /// Detaches this behavior from the specified diew element.
        /// </summary>
        /// <param name="behaviorCollection"></param>
        public void DetachFrom(IBehaviorCollection behaviorCollection)
        {
            // The hook runs while AssociatedObject still holds the attached element. It is cleared
            // only afterwards.
            OnDetachFrom((T)behaviorCollection);
            AssociatedObject = default;
        }
        #endregion

        #region Implementation of IDisposable
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Dispose only drops the reference. OnDetachFrom is not called, so subclasses must
                // undo their own work in an override.
                AssociatedObject = default;
            }
        }
        #endregion
    }
}
