/*
 * Contract for driving a platform's reset, power and clear-CMOS lines and for reading its
 * front-panel status, either once or by background polling that raises the status events.
 */
using Intel.GALDETRO.Hardware.HardwareDeviceManager;
using System;

namespace Intel.GALDETRO.Services.PlatformControl
{
    public interface IPlatformControl : IServerStatusUpdate
    {
        event EventHandler OnFrontPanelStatusChanged;
        event EventHandler OnFrontPanelStatusCompleted;

        event EventHandler OnFrontPanelException;

        void Open();
        void PushReset();
        void ReleaseReset();
        void PushPower();
        void ReleasePower();
        void PulsePower(int msDuration);
        bool GetFrontPanelStatus();
        void ClearCMOS();
        void ClearCMOS(int msDuration);
        void Close();

        /// <summary>
        /// In GPIOPlatformControl, each call starts its own polling thread, and RequestStop ends
        /// it.
        /// </summary>
        void GetFrontPanelStatusAsync(int freqInMs);
        
        void RequestStop();
    }
}
