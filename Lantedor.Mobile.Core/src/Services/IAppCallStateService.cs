/*
 * Disposable receiver of call state updates, each carrying whether video is in use.
 */
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface IAppCallStateService : IDisposable
    {
        void UpdateCallState(AppCallState state, bool isUsingVideo);
    }
}
