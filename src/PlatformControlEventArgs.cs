using System;

namespace Intel.GALDETRO.Services.PlatformControl
{
    /// <summary>
    /// Carries the LED reading, true for on, to the status events.
    /// </summary>
    public class PlatformControlEventArgs : EventArgs
    {
        //Property for Status 
        public bool Status { get; private set; }

        /// <summary>
        /// Create Status Event
        /// </summary>
        /// <param name="status"></param>
        public PlatformControlEventArgs(bool status)
        {
            Status = status;
        }
    }
}
