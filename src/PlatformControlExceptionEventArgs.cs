using System;

namespace Intel.GALDETRO.Services.PlatformControl
{
    /// <summary>
    /// Carries the exception caught while reading the LED.
    /// </summary>
    public class PlatformControlExceptionEventArgs : EventArgs
    {
        //Property for Exception 
        public Exception Ex { get; private set; }

        /// <summary>
        /// Create Exception Event
        /// </summary>
        /// <param name="ex"></param>
        public PlatformControlExceptionEventArgs(Exception ex)
        {
            Ex = ex;
        }
    }
}
