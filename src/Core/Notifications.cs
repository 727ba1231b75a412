using System;

namespace KhmerAdventure.Core
{
    /// <summary>
    /// A channel for short messages a screen should show. Independent of the HUD on purpose:
    /// posting a message doesn't depend on the HUD existing yet.
    /// </summary>
    public static class Notifications
    {
        public static event Action<string> Posted;

        /// <summary>
        /// With no subscriber the message is dropped, not queued.
        /// </summary>
        public static void Post(string message) => Posted?.Invoke(message);
    }
}
