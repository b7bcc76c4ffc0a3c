// Stand-in for a ThumbKing board (an FTDI USB device with ports "A" to "D", eight GPIO lines each,
// in bit-bang mode) and its driver, since no board is attached here. Boards are plugged in by Attach.
using System;
using System.Collections.Generic;
using System.IO;

namespace Ftdi
{
    public class FtdiDevice
    {
        private static readonly object sync = new object();
        private static readonly List<FtdiDevice> attached = new List<FtdiDevice>();

        private readonly byte[] directions = new byte[4];
        private readonly byte[] latches = new byte[4];
        private readonly byte[] drivenLow = new byte[4];
        private int openHandles;

        public string SerialNumber { get; private set; }
        public string Description { get; private set; }
        public bool IsOpen { get { lock (sync) return openHandles > 0; } }

        public event Action Removed;
        public event Action Arrived;

        public static FtdiDevice Attach(string serialNumber, string description)
        {
            FtdiDevice device = new FtdiDevice { SerialNumber = serialNumber, Description = description };
            lock (sync) attached.Add(device);
            return device;
        }

        public static FtdiDevice[] GetDevices()
        {
            lock (sync) return attached.ToArray();
        }

        public static FtdiDevice Open(string serialNumber)
        {
            lock (sync)
            {
                FtdiDevice device = attached.Find(d => string.IsNullOrEmpty(serialNumber) || d.SerialNumber == serialNumber);
                if (device == null)
                    throw new IOException("No FTDI device " + serialNumber + " is attached.");
                device.openHandles++;
                return device;
            }
        }

        public void Close()
        {
            lock (sync) openHandles--;
        }

        public void Remove()
        {
            lock (sync) attached.Remove(this);
            if (Removed != null)
                Removed();
        }

        public void Reattach()
        {
            lock (sync) attached.Add(this);
            if (Arrived != null)
                Arrived();
        }

        public void SetBitMode(string port, byte directionMask)
        {
            lock (sync) directions[Index(port)] = directionMask;
        }

        public void Write(string port, byte value)
        {
            lock (sync) latches[Index(port)] = value;
        }

        /// An output line reads its latch, an input line what the platform drives, high where it drives nothing.
        public byte Read(string port)
        {
            lock (sync)
            {
                int i = Index(port);
                return (byte)((latches[i] & directions[i]) | (~directions[i] & ~drivenLow[i]));
            }
        }

        /// The platform's side: drives one line high or low.
        public void Drive(string port, int gpio, bool high)
        {
            lock (sync)
            {
                int i = port[0] - 'A';
                if (high)
                    drivenLow[i] &= (byte)~(1 << gpio);
                else
                    drivenLow[i] |= (byte)(1 << gpio);
            }
        }

        private int Index(string port)
        {
            if (!attached.Contains(this))
                throw new IOException("FTDI device " + SerialNumber + " was removed.");
            return port[0] - 'A';
        }
    }
}
