/*
 * Immutable event payload: a setting Guid and an integer Data value, both set only by the
 * constructor.
 */
using System;
namespace IXVEVO.Vision.HW.Cntrl
{
    public class PowerSettingChangedEventArgs : EventArgs
    {
        public Guid Guid { get; }
        public int Data { get; }

        public PowerSettingChangedEventArgs(Guid guid, int data)
        {
            Guid = guid;
            Data = data;
        }
    }
}
