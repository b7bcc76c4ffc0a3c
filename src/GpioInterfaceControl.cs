using Ftdi;
using Intel.GALDETRO.Data.PlatformObject;

namespace Intel.GALDETRO.Services.Gpio
{
    /// <summary>
    /// Creates and closes the pin interfaces of ThumbKing boards.
    /// </summary>
    public static class GpioPinInterfaceConrol
    {
        public static IGpioPin GetThumbKingFtdiDeviceInterface(string serialNumber)
        {
            return new ThumbKingFtdiDevice(serialNumber);
        }

        public static void CloseInterface(IGpioPin gpioPin)
        {
            ((ThumbKingFtdiDevice)gpioPin).Close();
        }
    }

    /// <summary>
    /// Creates and closes the port interfaces of ThumbKing boards.
    /// </summary>
    public static class GpioPortInterfaceControl
    {
        public static IGpioPort GetThumbKingFtdiDeviceInterface(GpioPort port, string serialNumber)
        {
            return new ThumbKingFtdiPort(FtdiDevice.Open(serialNumber), port.PortName);
        }

        public static void CloseCloseInterface(IGpioPort gpioPort)
        {
            ((ThumbKingFtdiPort)gpioPort).Device.Close();
        }
    }
}
