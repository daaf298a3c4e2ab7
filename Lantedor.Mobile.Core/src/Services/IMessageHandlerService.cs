/*
 * Contract holding a username and a nullable password, with a UsernameChanged event for listeners.
 */
using System;

namespace Lantedor.Mobile.Core.Services
{
    public interface IMessageHandlerService
    {
        event EventHandler UsernameChanged;

        public string Username { get; set; }
        public string? Password { get; set; }
    }
}
