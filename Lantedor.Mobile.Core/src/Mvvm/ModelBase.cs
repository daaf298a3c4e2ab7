using System;

namespace Lantedor.Mobile.Core.Mvvm
{
    /// <summary>
    /// This base class is used by Model or ViewModel classes that need to be paused and resumed when
    /// the application gets into the background or in the foreground.
    /// </summary>
    public abstract class ModelBase : Bindable, IModel
    {
        /// <summary>
        /// Starts paused, so disposing a model that was never resumed skips Pause and OnPause.
        /// </summary>
        bool _modelPaused = true;

        #region IDisposable implementation
        public void Dispose()
        {
            if (!_modelPaused)
            {
                // Pause runs before Dispose(true) so OnPause can still use resources that
                // subclasses release on disposal.
                Pause();
            }
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IModel implementation
        public void Pause()
        {
            _modelPaused = true;
            OnPause();
        }

        public virtual void RaiseAllProperties()
        {

        }

        public void Resume()
        {
            _modelPaused = false;
            OnResume();
            // Runs after OnResume so the raised properties reflect state restored there.
            RaiseAllProperties();
        }
        #endregion
        protected virtual void Dispose(bool disposing)
        {
        }

        protected virtual void OnPause()
        {

        }

        protected virtual void OnResume()
        {

        }

    }
}
