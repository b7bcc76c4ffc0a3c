using System.Collections.Generic;
using System.Threading;
using Ftdi;
using Intel.GALDETRO.Data.PlatformObject;
using Intel.GALDETRO.Hardware.HardwareDeviceManager;

namespace Intel.GALDETRO.Services.Gpio
{
    /// <summary>
    /// Drives the front-panel pins of a ThumbKing, and relays its removal and arrival as the server
    /// going down and coming up.
    /// </summary>
    public class ThumbKingFtdiDevice : IGpioPin
    {
        private readonly FtdiDevice device;
        private readonly Dictionary<string, ThumbKingFtdiPort> ports = new Dictionary<string, ThumbKingFtdiPort>();

        public event ServerUpDown ServerDownEvent;
        public event ServerUpDown ServerUpEvent;

        /// <summary>
        /// Opens the board with this serial number, or the first board when it is null or empty.
        /// </summary>
        public ThumbKingFtdiDevice(string serialNumber)
        {
            device = FtdiDevice.Open(serialNumber);
            device.Removed += Device_Removed;
            device.Arrived += Device_Arrived;
        }

        public void Lock()
        {
            Monitor.Enter(this);
        }

        public void Unlock()
        {
            Monitor.Exit(this);
        }

        /// <summary>
        /// A pressed pin has its latch bit written low before it becomes an output, so it never
        /// drives high; a released pin becomes an input that the platform pulls high.
        /// </summary>
        public void setPinDirection(GpioPin pin, bool output)
        {
            ThumbKingFtdiPort port = Port(pin.PortName);
            uint mask = (uint)(1 << pin.GpioNumber);
            if (output)
            {
                port.GPIOClearPins(mask);
                port.GPIOSetMode(mask, mask);
            }
            else
            {
                port.GPIOSetMode(mask, 0);
            }
        }

        public GpioPin ReadPin(GpioPin pin)
        {
            bool high = (device.Read(pin.PortName) >> pin.GpioNumber & 1) == 1;
            pin.GpioCurrentState = high ? GpioPinStates.High : GpioPinStates.Low;
            return pin;
        }

        /// <summary>
        /// Stops the relay and closes the board handle.
        /// </summary>
        public void Close()
        {
            device.Removed -= Device_Removed;
            device.Arrived -= Device_Arrived;
            device.Close();
        }

        private ThumbKingFtdiPort Port(string portName)
        {
            ThumbKingFtdiPort port;
            if (!ports.TryGetValue(portName, out port))
            {
                port = new ThumbKingFtdiPort(device, portName);
                ports.Add(portName, port);
            }
            return port;
        }

        private void Device_Removed()
        {
            if (ServerDownEvent != null)
                ServerDownEvent();
        }

        private void Device_Arrived()
        {
            if (ServerUpEvent != null)
                ServerUpEvent();
        }
    }
}
