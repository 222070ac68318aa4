/*
 * Plain data record implementing IControllerAttachedItem: six settable auto-properties that
 * describe one device, with no validation, no defaults beyond the type defaults, and no behaviour
 * of its own.
 */
using IXVEVO.Vision.HW.SetupDI;

namespace IXVEVO.Vision.HW.Cntrl
{
    public class ControllerAttachedItem : IControllerAttachedItem
    {
        public string Name
        {
            get;
            set;
        }

        public string DeviceID
        {
            get;
            set;
        }

        public string ParentID
        {
            get;
            set;
        }

        public string HwPath
        {
            get;
            set;
        }

        public string DeviceDescription
        {
            get;
            set;
        }

        /// <summary>
        /// This is the only numeric member, and it stays 0 until assigned.
        /// </summary>
        public uint DevInst
        {
            get;
            set;
        }

    }
}
