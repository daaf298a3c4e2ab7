namespace Lantedor.Mobile.Core.Android.Mvvm
{
    /// <summary>
    /// Interface to bind a view event, to execute a state less action
    /// </summary>
    public interface IViewCommand
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        void Execute();
    }
}
