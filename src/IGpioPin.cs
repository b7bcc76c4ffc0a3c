using Intel.GALDETRO.Data.PlatformObject;
using Intel.GALDETRO.Hardware.HardwareDeviceManager;

namespace Intel.GALDETRO.Services.Gpio
{
    /// <summary>
    /// Drives single pins of the board; Lock and Unlock bracket each action.
    /// </summary>
    public interface IGpioPin : IServerStatusUpdate
    {
        void Lock();
        void Unlock();

        /// <summary>
        /// True pulls the pin low as an output, false lets it go as an input that the platform pulls high.
        /// </summary>
        void setPinDirection(GpioPin pin, bool output);

        /// <summary>
        /// Reads the pin's line and returns the pin with GpioCurrentState set.
        /// </summary>
        GpioPin ReadPin(GpioPin pin);
    }

    /// <summary>
    /// Drives the masked bits of one port; Lock and Unlock bracket each action.
    /// </summary>
    public interface IGpioPort
    {
        void Lock();
        void Unlock();

        /// <summary>
        /// Sets the direction of the masked bits to those of direction (1 = output).
        /// </summary>
        void GPIOSetMode(uint mask, uint direction);
        void GPIOSetPins(uint mask);
        void GPIOClearPins(uint mask);
    }
}
