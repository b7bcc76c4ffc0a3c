namespace Intel.GALDETRO.Hardware.HardwareDeviceManager
{
    public delegate void ServerUpDown();

    /// <summary>
    /// Tells when the device goes away (down) and when it comes back (up).
    /// </summary>
    public interface IServerStatusUpdate
    {
        event ServerUpDown ServerDownEvent;
        event ServerUpDown ServerUpEvent;
    }
}
