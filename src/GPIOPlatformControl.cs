using Intel.GALDETRO.Services.PlatformDetection;
using System;
using Intel.GALDETRO.Hardware.HardwareDeviceManager;
using Intel.GALDETRO.Services.Gpio;
using Intel.GALDETRO.Data.PlatformObject;

namespace Intel.GALDETRO.Services.PlatformControl
{
    /// <summary>
    /// Each action takes the GPIO interface lock around its pin change, so calls from different
    /// threads do not interleave on the device. Open must run before any action, since the pins and
    /// interface are null until then.
    /// </summary>
    public class GPIOPlatformControl : IPlatformControl, IDisposable
    {
        #region Private Member Helpers
        protected IGpioPin gpioPinInterface;
        protected GpioPin pin6PortA;
        protected GpioPin pin7PortA;
        protected GpioPin pin5PortB;
        protected GpioPin pin3PortB;
        protected string serialNumber;
        protected PlatformObject platformObject;
        #endregion

        #region Event Handler Definition
        public event EventHandler OnFrontPanelStatusChanged;
        public event EventHandler OnFrontPanelStatusCompleted;

        public event EventHandler OnFrontPanelException;
        #endregion Event Handler Definition

        #region Thread Definition storage
        /// <summary>
        /// Volatile so the polling threads see RequestStop's write without caching the count. Each
        /// thread runs while the count is still the one it started under.
        /// </summary>
        volatile int _stopRequests = 0;
        int freqInMsAsync = 0;
        /// <summary>
        /// Starts false, so a first poll that reads the LED on raises OnFrontPanelStatusChanged,
        /// while a first read of off does not.
        /// </summary>
        bool lastStatus = false;
        #endregion

        #region Public Device Methods
        /// <summary>
        /// Instantiate the GPIO Platform Control
        /// </summary>
        public GPIOPlatformControl()
        { }

        public GPIOPlatformControl(string serialNumber, PlatformObject platformObject)
        {
            this.serialNumber = serialNumber;
            this.platformObject = platformObject;
        }

        /// <summary>
        /// Gets Front Panel LED Status
        /// </summary>
        /// <param name="freqInMs">Thread Delay in milliseconds</param>
        public void GetFrontPanelStatusAsync(int freqInMs)
        {
            int stopRequestsAtStart = _stopRequests;
            freqInMsAsync = freqInMs;
            // A new thread is started on every call, and RequestStop ends all that started before it,
            // while a thread started after it runs on.
            new System.Threading.Thread(() => GetFrontPanelStatusAsyncThread(stopRequestsAtStart)).Start();
        }

        private void GetFrontPanelStatusAsyncThread(int stopRequestsAtStart)
       {
            // The stop count is checked only between polls, so stopping can take up to one full
            // sleep period.
            while (_stopRequests == stopRequestsAtStart)
            {
                NotifyFrontPanelStatusChange(GetFrontPanelStatus());
                System.Threading.Thread.Sleep(freqInMsAsync);
            }
        }

        private void NotifyFrontPanelStatusChange(bool newStatus)
        {
            // Completed is raised on every poll, while Changed is raised only when the value
            // differs from the previous poll.
            if (OnFrontPanelStatusCompleted != null)
                OnFrontPanelStatusCompleted(this, new PlatformControlEventArgs(newStatus));

            if (OnFrontPanelStatusChanged != null && lastStatus != newStatus)
                OnFrontPanelStatusChanged(this, new PlatformControlEventArgs(newStatus));
            // Updated even when no Changed handler is attached, so a handler added later compares
            // against the latest reading.
            lastStatus = newStatus;
        }

        public void RequestStop()
        {
            _stopRequests++;
        }

        /// <summary>
        /// Open the Interface
        /// </summary>
        public virtual void Open()
        {
            // Must run before the pin lookups are used, because every action goes through this
            // interface.
            gpioPinInterface = GpioPinInterfaceConrol.GetThumbKingFtdiDeviceInterface(serialNumber);
            gpioPinInterface.ServerDownEvent += new ServerUpDown(gpioPinInterface_ServerDownEvent);
            gpioPinInterface.ServerUpEvent += new ServerUpDown(gpioPinInterface_ServerUpEvent);
            
            // Get the ports and pins from platform object
            // Push Reset
            pin6PortA = platformObject.GpioPorts[0].Gpios[0];

            //Clear CMOS
            pin7PortA = platformObject.GpioPorts[0].Gpios[1];

            // Get Front Panel Status Pin
            pin5PortB = platformObject.GpioPorts[1].Gpios[3];

            // Push Power
            pin3PortB = platformObject.GpioPorts[1].Gpios[0];
        }

        /// <summary>
        /// Relays the device's server up and down events through this object's own events.
        /// </summary>
        void gpioPinInterface_ServerUpEvent()
        {
            if (ServerUpEvent != null)
                ServerUpEvent();
        }

        void gpioPinInterface_ServerDownEvent()
        {
            if (ServerDownEvent != null)
                ServerDownEvent();
        }

        /// <summary>
        /// Close the Interface
        /// </summary>
        public virtual void Close()
        {
            // Polling stops with the interface that it reads.
            RequestStop();
            if (gpioPinInterface != null)
            {
                // A new delegate over the same method and target compares equal, so this removes
                // the handler added in Open.
                gpioPinInterface.ServerDownEvent -= new ServerUpDown(gpioPinInterface_ServerDownEvent);
                gpioPinInterface.ServerUpEvent -= new ServerUpDown(gpioPinInterface_ServerUpEvent);
                GpioPinInterfaceConrol.CloseInterface(gpioPinInterface);
            }
            Dispose();
        }

        /// <summary>
        /// Push Reset Button
        /// </summary>
        public virtual void PushReset()
        {            
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin6PortA, true);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// <summary>
        /// Release Reset Button
        /// </summary>
        public virtual void ReleaseReset()
        {            
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin6PortA, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// <summary>
        /// Push Power button
        /// </summary>
        public virtual void PushPower()
        {            
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin3PortB, true);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// <summary>
        /// Release Power Button
        /// </summary>
        public virtual void ReleasePower()
        {            
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin3PortB, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// <summary>
        /// Push power button for [msDuration] milliseconds
        /// </summary>
        public virtual void PulsePower(int msDuration)
        {
            PushPower();
            // Sleeps on the calling thread, and the lock is released between press and release, so
            // other callers can use the device during the pulse.
            System.Threading.Thread.Sleep(msDuration);
            ReleasePower();
        }

        /// <summary>
        /// Get Front Panel LED Status
        /// </summary>
        /// <returns></returns>
        public bool GetFrontPanelStatus()
        {
            try
            {
                gpioPinInterface.Lock();
                // The LED is read as on when the pin is low.
                return gpioPinInterface.ReadPin(pin5PortB).GpioCurrentState == GpioPinStates.Low;
            }
            catch (Exception ex)
            {
                // Errors are reported through the event rather than thrown, so a failed read looks
                // the same as an LED that is off.
                if (OnFrontPanelException != null)
                    OnFrontPanelException(this, new PlatformControlExceptionEventArgs(ex));
                return false;
            }
            finally
            {
                // The unlock runs even on the early return and on the exception path. If the lock
                // call itself threw, this still unlocks.
                gpioPinInterface.Unlock();
            }
        }

        /// <summary>
        /// Pushes Clear CMOS button.
        /// </summary>
        public virtual void ClearCMOS ()
        {
            // Keep the pin in high state
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin7PortA,true);
                // The lock is held for the whole 3 second press, so every other pin action waits until
                // it ends.
                System.Threading.Thread.Sleep(3000);
                gpioPinInterface.setPinDirection(pin7PortA, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
                        
        }
         /// <summary>
        /// Pushes Clear CMOS button.
        /// </summary>
        public virtual void ClearCMOS(int msDuration)
        {
            // Keep the pin in high state
            gpioPinInterface.Lock();
            try
            {
                // The lock is held for the whole press, so other actions block for msDuration
                // milliseconds.
                gpioPinInterface.setPinDirection(pin7PortA, true);
                System.Threading.Thread.Sleep(msDuration);
                gpioPinInterface.setPinDirection(pin7PortA, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
                        
        }
        #endregion

        #region Dispose Method Helpers
        public void Dispose()
        {        
           
        }
        #endregion

        #region Interface Implementations
        public event ServerUpDown ServerDownEvent;

        public event ServerUpDown ServerUpEvent;
        #endregion
    } 
    
}
