using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Ftdi;
using Intel.GALDETRO.Data.PlatformObject;

namespace Intel.GALDETRO.Services.PlatformDetection
{
    /// <summary>
    /// Finds the platform that the attached ThumbKing is wired to: a board's description names its
    /// platform in Platforms.xml, which lies beside this assembly.
    /// </summary>
    public static class PlatformDetectionManager
    {
        private static PlatformObject detectedPlatform;

        /// <summary>
        /// Gives the platform of the first attached board, or null when there is none or Platforms.xml
        /// does not name it. A platform found is kept until forceDetection asks to look again.
        /// </summary>
        public static PlatformObject DetectPlatform(bool forceDetection)
        {
            if (detectedPlatform != null && !forceDetection)
                return detectedPlatform;

            FtdiDevice[] devices = FtdiDevice.GetDevices();
            if (devices.Length == 0)
                return detectedPlatform = null;

            string path = Path.Combine(Path.GetDirectoryName(typeof(PlatformDetectionManager).Assembly.Location), "Platforms.xml");
            XmlSerializer serializer = new XmlSerializer(typeof(List<PlatformObject>), new XmlRootAttribute("Platforms"));
            using (FileStream stream = File.OpenRead(path))
            {
                List<PlatformObject> platforms = (List<PlatformObject>)serializer.Deserialize(stream);
                return detectedPlatform = platforms.Find(p => p.PlatformName == devices[0].Description);
            }
        }
    }
}
