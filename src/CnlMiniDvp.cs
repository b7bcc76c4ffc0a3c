/*
 * Drives a board's power, reset and clear-CMOS lines by switching GPIO pin directions that the
 * base GPIO controller provides. Power and reset are held or released, while clear-CMOS and power
 * pulses press, sleep and then release. Every pin change runs between Lock and Unlock on the
 * shared pin interface. Open also takes an extra port interface by serial number and clears one
 * pin on it, and Close sets that pin and closes the interface.
 */
namespace Intel.GALDETRO.Services.PlatformControl
{
    using System.Threading;
    using Intel.GALDETRO.Data.PlatformObject;
    using Intel.GALDETRO.Services.Gpio;
    using Intel.GALDETRO.Services.PlatformDetection;

    public class CnlMiniDvp : GPIOPlatformControl
    {
        /// <summary>
        /// Taken in Open from the third GPIO port (index 2) at pin index 0; its GpioNumber gives
        /// the bit mask used on gpioPortInterface.
        /// </summary>
        private GpioPin pin0PortC;
        /// <summary>
        /// Null until Open assigns it, and Close tests for that before touching the port.
        /// </summary>
        private IGpioPort gpioPortInterface;

        public CnlMiniDvp(string serialNumber, PlatformObject platformObject) : base(serialNumber, platformObject) { }
        public CnlMiniDvp() { }

        /// Releases the reset pin High.
        public override void ReleaseReset()
        {
            // Unlock sits in finally, so an exception from setPinDirection still releases the lock
            // for other callers.
            gpioPinInterface.Lock();
            try
            {
                // Passing false releases the pin and passing true pushes it; each push method here
                // pairs with a release that uses the same pin.
                gpioPinInterface.setPinDirection(pin6PortA, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// Releases the power pin High.
        public override void ReleasePower()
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

        /// Pushes the power pin Low.
        public override void PushPower()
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

        /// Pushes the reset pin Low.
        public override void PushReset()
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

        /// Clears the CMOS by pushing the CMOS pin low for 3 seconds.
        public override void ClearCMOS()
        {
            gpioPinInterface.Lock();
            try
            {
                // The lock stays held through the 3000 ms sleep, so other pin calls on this
                // interface wait until the CMOS pin is released.
                gpioPinInterface.setPinDirection(pin7PortA, true);
                Thread.Sleep(3000);
                gpioPinInterface.setPinDirection(pin7PortA, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// Clears the CMOS by pushing the CMOS pin low for msDuration.
        /// <param name="msDuration">Time to hold the CMOS pin down for.</param>
        public override void ClearCMOS(int msDuration)
        {
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin7PortA, true);
                // A msDuration of 0 releases the pin almost at once after pressing it.
                Thread.Sleep(msDuration);
                gpioPinInterface.setPinDirection(pin7PortA, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// Pushes the power pin Low for time specified.
        /// <param name="msDuration">Time to hold the power button down for.</param>
        public override void PulsePower(int msDuration)
        {
            gpioPinInterface.Lock();
            try
            {
                gpioPinInterface.setPinDirection(pin3PortB, true);
                // The power pin stays pushed for the whole sleep, and the lock blocks other pin
                // changes during that time.
                Thread.Sleep(msDuration);
                gpioPinInterface.setPinDirection(pin3PortB, false);
            }
            finally
            {
                gpioPinInterface.Unlock();
            }
        }

        /// <summary>
        /// Opens thumbking USB interface.
        /// </summary>
        public override void Open()
        {
            // Base setup runs before the port-C work below.
            base.Open();

            pin0PortC = platformObject.GpioPorts[2].Gpios[0];
            gpioPortInterface = GpioPortInterfaceControl.GetThumbKingFtdiDeviceInterface(platformObject.GpioPorts[2], serialNumber);
            gpioPortInterface.Lock();
            try
            {
                // The same mask goes in both arguments; for GpioNumber 3 it is 1 << 3 = 8, so only
                // bit 3 is affected.
                gpioPortInterface.GPIOSetMode((uint)(1 << pin0PortC.GpioNumber), (uint)(1 << pin0PortC.GpioNumber));
                // Leaves the pin cleared after Open; Close later sets it again.
                gpioPortInterface.GPIOClearPins((uint)(1 << pin0PortC.GpioNumber));
            }
            finally
            {
                gpioPortInterface.Unlock();
            }
        }

        /// <summary>
        /// Closes thumbking USB interface.
        /// </summary>
        public override void Close()
        {
            // If Open never reached the assignment, the port steps are skipped and only base.Close
            // runs.
            if (gpioPortInterface != null)
            {
                // The mode is applied again, then the pin is set, which undoes the clear done in
                // Open, and the interface is closed after that.
                gpioPortInterface.GPIOSetMode((uint)(1 << pin0PortC.GpioNumber), (uint)(1 << pin0PortC.GpioNumber));
                gpioPortInterface.GPIOSetPins((uint)(1 << pin0PortC.GpioNumber));
                GpioPortInterfaceControl.CloseCloseInterface(gpioPortInterface);
            }
            // The base controller closes last, after the port-C interface has been handled.
            base.Close();
        }
    }
}
