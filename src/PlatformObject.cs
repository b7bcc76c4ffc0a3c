using System.Collections.Generic;
using System.Xml.Serialization;

namespace Intel.GALDETRO.Data.PlatformObject
{
    /// <summary>
    /// A platform and the GPIO ports that wire its front panel, as read from Platforms.xml.
    /// </summary>
    public class PlatformObject
    {
        [XmlAttribute]
        public string PlatformName { get; set; }
        public List<GpioPort> GpioPorts { get; set; }
    }

    /// <summary>
    /// One port of the ThumbKing, "A" to "D", and the pins of it that the platform uses.
    /// </summary>
    public class GpioPort
    {
        [XmlAttribute]
        public string PortName { get; set; }
        public List<GpioPin> Gpios { get; set; }
    }

    /// <summary>
    /// One line of a port, 0 to 7, and the state it was last read in.
    /// </summary>
    public class GpioPin
    {
        [XmlAttribute]
        public string PortName { get; set; }
        [XmlAttribute]
        public int GpioNumber { get; set; }
        [XmlAttribute]
        public GpioPinStates GpioCurrentState { get; set; }
    }

    public enum GpioPinStates { Low, High }
}
