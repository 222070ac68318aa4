/*
 * Holds the property names that device data is keyed by, as string constants, and uses reflection
 * to check whether a given text equals one of their values.
 */
using System;
using System.Linq;
using System.Reflection;

namespace IXVEVO.Vision.Models.CDX
{
    /// <summary>
    /// Names of device properties; ConstantFound tells whether a text is one of them.
    /// </summary>
    public class PropertyKeys
    {
        public const String ADDRESS = "Address";
        public const String CHILD_ID_LIST = "ChildIDList";
        public const String CONNECTION_PORT = "ConnectionPort";
        public const String CONFIGURATION = "Configuration";
        public const String DEVICE_DESC = "DeviceDesc";
        public const String DEVICE_INSTANCE_ID = "DeviceInstanceID";
        public const String DEVICE_NAME = "DeviceName";
        public const String DEV_INST = "DevInst";
        public const String DEV_HANDLE = "DevHandle";
        public const String DRIVER_KEY = "Driver";
        public const String ENABLED = "Enabled";
        public const String FW_UPDATE_AVAILABLE = "FWUpdateAvailable";
        public const String FRIENDLY_NAME = "FriendlyName";
        public const String LOCATION_INFO = "LocationInfo";
        public const String MFG = "Mfg";
        public const String MODEL_NAME = "Model";
        public const String PARENT_HUB_INDEX = "ParentHubIndex";
        public const String PARENT_ID = "ParentID";
        public const String PARENT_ID_LIST = "ParentIDList";
        public const String PHYSICAL_DEVICE_OBJECT_NAME = "PhysicalDeviceObjectName";
        public const String PORT_ID = "PortID";
        public const String SOLUTIONS = "Solutions";
        public const String SUBITEM_OF = "Subitem_Of";
        public const String USB_PATH = "USB_Path";

        public const String AUDIO_IO_DIRECTION = "IODirection";

        /// <summary>
        /// Every public const string of the class is compared, so a constant added here is found
        /// with no other change.
        /// </summary>
        public static bool ConstantFound(string inComing)
        {
            // IsLiteral keeps only const fields, and == compares against the values, not the field
            // names, ordinally and case-sensitively. So "Model" is found while "MODEL_NAME" and
            // "model" are not, and null matches nothing.
            return typeof(PropertyKeys).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Any(field => field.IsLiteral && (string)field.GetRawConstantValue() == inComing);
        }
    }
}
