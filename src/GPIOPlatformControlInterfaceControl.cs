/*
 * Builds and opens a platform-control object. Every GetThumbKingDeviceInterface overload funnels
 * into the four-argument one, which detects the platform if none was passed, picks the
 * implementation from the device id or platform name, and opens it with one retry. CloseInterface
 * is the matching release.
 */
using Intel.GALDETRO.Data.PlatformObject;
using Intel.GALDETRO.Services.PlatformDetection;

namespace Intel.GALDETRO.Services.PlatformControl
{
    /// <summary>
    /// Creates and closes PlatformControl Interfaces. 
    /// </summary>
    public class GPIOPlatformControlInterfaceControl
    {

        /// <summary>
        /// Platform Control Interface
        /// </summary>
        /// <param name="platformObject"></param>
        /// <returns></returns>
        public static IPlatformControl GetThumbKingDeviceInterface(PlatformObject platformObject, bool forceDetection = false)
        {
            return GetThumbKingDeviceInterface(platformObject, forceDetection, null);
        }

        /// <summary>
        /// Platform Control Interface
        /// </summary>
        /// <param name="platformObject"></param>
        /// <returns></returns>
        public static IPlatformControl GetThumbKingDeviceInterface(PlatformObject platformObject, string deviceId)
        {
            return GetThumbKingDeviceInterface(platformObject, false, deviceId);
        }

        public static IPlatformControl GetThumbKingDeviceInterface(string deviceId = null)
        {
            return GetThumbKingDeviceInterface(null, false, deviceId);
        }

        /// <summary>
        /// Platform Control Interface used
        /// </summary>
        /// <param name="forceDetection"></param>
        /// <returns></returns>
        public static IPlatformControl GetThumbKingDeviceInterface(PlatformObject platformObject, bool forceDetection, string deviceId)
        {
            IPlatformControl newInterface = null;

            // Detection runs only when no platform was passed; forceDetection is used only for
            // this detection.
            if (platformObject == null)
                platformObject = PlatformDetectionManager.DetectPlatform(forceDetection);

            // Because && binds tighter than ||, either test alone is enough. The id match ignores
            // case, so "MDVP-01" lowers to "mdvp-01" and selects CnlMiniDvp even on another
            // platform.
            if (!string.IsNullOrEmpty(deviceId) && deviceId.ToLower().Contains("mdvp") 
                || platformObject != null && platformObject.PlatformName != null && platformObject.PlatformName == "CNL_MiniDVP")
            {
                newInterface = new CnlMiniDvp(deviceId, platformObject);
            }
            else
            {
                // Here deviceId becomes the serial number that Open uses to find the GPIO
                // interface.
                newInterface = new GPIOPlatformControl(deviceId, platformObject);
            }
            
            // Open is tried twice, two seconds apart. An exception from the second try reaches the
            // caller, and no object is returned.
            try
            {
                // Could raise an exception.
                newInterface.Open();
            }
            catch
            {
                // try again
                System.Threading.Thread.Sleep(2000);

                newInterface.Open();
            }

            return newInterface;
        }

        /// <summary>
        /// Closes the interface. 
        /// </summary>
        /// <param name="platformControl"></param>
        public static void CloseInterface(IPlatformControl platformControl)
        {
            // A null argument is ignored, so callers may pass an interface that was never created.
            if (platformControl != null)
            {
                platformControl.Close();
            }
        }
    }
}
