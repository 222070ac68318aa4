/*
 * Extends the base property-key set with hardware key names and a lookup that reports whether a
 * string is a known key. ConstantFound first defers to the base class. Only on a miss does it run
 * its own check, which narrows candidates by string length and then by one character before a
 * single exact comparison against a StringTable entry. The literal constants and the StringTable
 * values are separate: the lookup reads only the table, never these constants.
 */
using IXVEVO.Vision.Models.CDX;

using System;

using Resources;

namespace IXVEVO.Vision.HW.Cntrl
{

    public class HWPropertyKeys : PropertyKeys
    {
        #region Public Members

        /// <summary>
        /// Each constant is redeclared with new, hiding any same-named base member. Code that names
        /// HWPropertyKeys gets these values, while code that names PropertyKeys still gets the base
        /// ones.
        /// </summary>
        public new const String ADDRESS = "Address";
        public new const String CHILD_ID_LIST = "ChildIDList";
        public new const String CONNECTION_PORT = "ConnectionPort";
        public new const String CONFIGURATION = "Configuration";
        public new const String DEVICE_DESC = "DeviceDesc";
        public new const String DEVICE_INSTANCE_ID = "DeviceInstanceID";
        public new const String DEVICE_NAME = "DeviceName";
        public new const String DEV_INST = "DevInst";
        public new const String DEV_HANDLE = "DevHandle";
        public new const String DRIVER_KEY = "Driver";
        public new const String ENABLED = "Enabled";
        public new const String FW_UPDATE_AVAILABLE = "FWUpdateAvailable";
        public new const String FRIENDLY_NAME = "FriendlyName";
        public new const String LOCATION_INFO = "LocationInfo";
        public new const String MFG = "Mfg";
        public new const String MODEL_NAME = "Model";
        public new const String PARENT_HUB_INDEX = "ParentHubIndex";
        public new const String PARENT_ID = "ParentID";
        public new const String PARENT_ID_LIST = "ParentIDList";
        public new const String PHYSICAL_DEVICE_OBJECT_NAME = "PhysicalDeviceObjectName";
        public new const String PORT_ID = "PortID";
        public new const String SOLUTIONS = "Solutions";
        public new const String SUBITEM_OF = "Subitem_Of";
        public new const String USB_PATH = "USB_Path";

        // Audio 
        public new const String AUDIO_IO_DIRECTION = "IODirection";
        #endregion Public Members

        /// <summary>
        /// Static methods bind at compile time, so this hides rather than overrides the base
        /// lookup. A call written as PropertyKeys.ConstantFound never sees the extra keys checked
        /// here.
        /// </summary>
        public static new bool ConstantFound(string inComing)
        {
            // The base result wins; the switch below runs only to turn a false into true.
            bool found = PropertyKeys.ConstantFound(inComing);

            // The null check guards the Length and indexer uses below; for null the base result is
            // returned as it is.
            if (!found && inComing != null)
            {
                int inlength = inComing.Length;

                // Length picks the bucket. Lengths with no case, such as 0, 4 or 15, skip the
                // switch with found unchanged, so only the base check can accept them. A new key
                // must be added under its own length and selector character, or it can never
                // match.
                switch (inlength)
                {
                    case 7:
                        {
                            // Within a bucket, one character picks the single candidate. For
                            // example, a 7-character input starting with 'X' matches no inner case
                            // and returns false without any string comparison.
                            switch (inComing[0])
                            {
                                case 'A':
                                    // String == is ordinal and case-sensitive, so only an exact
                                    // match with the table entry sets found.
                                    if (inComing == StringTable.GetText24())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'D':
                                    if (inComing == StringTable.GetText25())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'E':
                                    if (inComing == StringTable.GetText26())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        // Each outer case ends in break, since C# forbids falling through into the
                        // next length bucket.
                        break;

                    case 14:
                        {
                            switch (inComing[0])
                            {
                                case 'C':
                                    if (inComing == StringTable.GetText28())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'P':
                                    if (inComing == StringTable.GetText29())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        break;

                    case 10:
                        {
                            // This bucket branches on index 6, not 0. The case guarantees length
                            // 10, so index 6 always exists.
                            switch (inComing[6])
                            {
                                case 'D':
                                    if (inComing == StringTable.GetText31())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'N':
                                    if (inComing == StringTable.GetText32())
                                    {
                                        found = true;
                                    }
                                    break;

                                // Case labels compare chars exactly, so this lowercase 'm' and the
                                // uppercase letters elsewhere do not match their other-case forms.
                                case 'm':
                                    if (inComing == StringTable.GetText33())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        break;

                    case 9:
                        {
                            switch (inComing[0])
                            {
                                case 'D':
                                    if (inComing == StringTable.GetText35())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'S':
                                    if (inComing == StringTable.GetText36())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        break;

                    case 6:
                        {
                            switch (inComing[0])
                            {
                                case 'D':
                                    if (inComing == StringTable.GetText37())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'P':
                                    if (inComing == StringTable.GetText38())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        break;

                    // Three candidates share this length, told apart by a first character of 'F',
                    // 'L' or 'P'.
                    case 12:
                        {
                            switch (inComing[0])
                            {
                                case 'F':
                                    if (inComing == StringTable.GetText40())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'L':
                                    if (inComing == StringTable.GetText41())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'P':
                                    if (inComing == StringTable.GetText42())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        break;

                    // For example, an 8-character input starting with 'U' is compared only with
                    // StringTable.GetText46(), and one starting with 'P' only with GetText45().
                    case 8:
                        {
                            switch (inComing[0])
                            {
                                case 'P':
                                    if (inComing == StringTable.GetText45())
                                    {
                                        found = true;
                                    }
                                    break;

                                case 'U':
                                    if (inComing == StringTable.GetText46())
                                    {
                                        found = true;
                                    }
                                    break;
                            }
                        }
                        break;
                    // Lengths 11, 13, 16, 17, 3, 5 and 24 have one candidate each, so they compare
                    // directly without a character test.
                    case 11:
                        {
                            if (inComing == StringTable.GetText27())
                            {
                                found = true;
                            }
                        }
                        break;
                    case 13:
                        {
                            if (inComing == StringTable.GetText30())
                            {
                                found = true;
                            }
                        }
                        break;
                    case 16:
                        {
                            if (inComing == StringTable.GetText34())
                            {
                                found = true;
                            }
                        }
                        break;
                    case 17:
                        {
                            if (inComing == StringTable.GetText39())
                            {
                                found = true;
                            }
                        }
                        break;

                    // This is the shortest length checked; one- and two-character inputs are never
                    // matched here.
                    case 3:
                        {
                            if (inComing == StringTable.GetText43())
                            {
                                found = true;
                            }
                        }
                        break;

                    case 5:
                        {
                            if (inComing == StringTable.GetText44())
                            {
                                found = true;
                            }
                        }
                        break;
                    // This is the longest length checked; anything longer is never matched here.
                    case 24:
                        {
                            if (inComing == StringTable.GetText47())
                            {
                                found = true;
                            }
                        }
                        break;
                }
            }

            // Returns true when either the base lookup or one of the bucketed comparisons matched.
            // For null it returns false unless the base lookup says otherwise.
            return found;
        }

    }
}
