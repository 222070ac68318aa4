/*
 * Holds one firmware table: its type, formatted length, handle, raw sections and strings; the
 * constructor starts every array empty so a table that was never filled is still safe to read.
 */
using System.Management;
using IXVEVO.Vision.Utils.MgrFile;

namespace IXVEVO.Vision.HW.Cntrl
{
    //SMBIOS Table
    public class SMBIOStable
    {
        public byte m_bTableType;
        public byte m_bFormattedSectionLength;
        public short m_wHandle;
        public byte[] p_bFormattedSection;
        public byte[] p_bUnformattedSection;
        public string[] p_sStrings;

        public SMBIOStable()
        {
            this.p_bFormattedSection = new byte[0];
            this.p_bUnformattedSection = new byte[0];
            this.p_sStrings = new string[0];
        }
    }
}
