using System.Threading;
using Ftdi;

namespace Intel.GALDETRO.Services.Gpio
{
    /// <summary>
    /// Drives one port of a ThumbKing. The board cannot report its directions or latch, so this
    /// keeps them and writes the whole port on every change.
    /// </summary>
    public class ThumbKingFtdiPort : IGpioPort
    {
        private readonly string portName;
        private byte direction;
        private byte latch;

        public ThumbKingFtdiPort(FtdiDevice device, string portName)
        {
            Device = device;
            this.portName = portName;
        }

        /// <summary>
        /// The open board handle that this port drives.
        /// </summary>
        public FtdiDevice Device { get; private set; }

        public void Lock()
        {
            Monitor.Enter(this);
        }

        public void Unlock()
        {
            Monitor.Exit(this);
        }

        public void GPIOSetMode(uint mask, uint direction)
        {
            this.direction = (byte)((this.direction & ~mask) | (direction & mask));
            Device.SetBitMode(portName, this.direction);
        }

        public void GPIOSetPins(uint mask)
        {
            latch = (byte)(latch | mask);
            Device.Write(portName, latch);
        }

        public void GPIOClearPins(uint mask)
        {
            latch = (byte)(latch & ~mask);
            Device.Write(portName, latch);
        }
    }
}
