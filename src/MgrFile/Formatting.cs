using System;
using System.Text.RegularExpressions;

namespace IXVEVO.Vision.Utils.MgrFile
{
    public static class Formatting
    {
        /// <summary>
        /// Reads the vendor and product IDs, as hex, from the VID_xxxx and PID_xxxx parts of a
        /// device ID such as HID\VID_046D&amp;PID_C52B\...; a part that is missing reads as 0.
        /// </summary>
        public static short[] GetVidAndPidValuesAsUintArray(string deviceID)
        {
            return new short[] { ReadHexPart(deviceID, "VID"), ReadHexPart(deviceID, "PID") };
        }

        private static short ReadHexPart(string deviceID, string part)
        {
            Match match = Regex.Match(deviceID, part + "_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            return match.Success ? unchecked((short)Convert.ToUInt16(match.Groups[1].Value, 16)) : (short)0;
        }
    }
}
