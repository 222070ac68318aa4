/*
 * Checks that ControllerEngine keeps its attached items in the same dictionary that a separately
 * created ControllerProvider exposes, and how Add, Get, ContainsKey and Remove handle duplicates,
 * null items and unknown keys.
 */
using System.Collections.Generic;
using System.IO;

using IXVEVO.Vision.HW.Cntrl;
using IXVEVO.Vision.HW.SetupDI;

using Xunit;

namespace HwCntlLib.Tests
{
    public class AttachedItemTests
    {
        [Fact]
        public void EngineKeepsAttachedItemsInTheProvidersDictionary()
        {
            ControllerProvider provider = new ControllerProvider();
            // A fresh dictionary keeps entries from other tests out of the counts asserted below.
            provider.ControllerDictionary = new Dictionary<string, IList<IControllerAttachedItem>>();
            ControllerEngine engine = new ControllerEngine("USB\\VID_046D&PID_C52B", "USB\\VID_046D&PID_C52B\\0001", logFileName: Path.GetTempFileName());
            ControllerAttachedItem mouse = new ControllerAttachedItem { Name = "Mouse", DeviceID = "HID\\VID_046D&PID_C52B&MI_01" };
            ControllerAttachedItem keyboard = new ControllerAttachedItem { Name = "Keyboard" };

            engine.Add("receiver", mouse);
            // Adding the same item twice, and then null, still leaves only mouse and keyboard, in
            // insertion order.
            engine.Add("receiver", mouse);
            engine.Add("receiver", keyboard);
            engine.Add("receiver", null);

            Assert.True(engine.ContainsKey("receiver"));
            Assert.Equal(new IControllerAttachedItem[] { mouse, keyboard }, engine.Get("receiver"));
            // Same instance: Get returns the stored list itself, not a copy.
            Assert.Same(provider.ControllerDictionary["receiver"], engine.Get("receiver"));
            // An unknown key gives an empty list and, as the next assert shows, adds no entry.
            Assert.Empty(engine.Get("unknown"));
            Assert.False(engine.ContainsKey("unknown"));

            engine.Remove("receiver");
            Assert.False(engine.ContainsKey("receiver"));
            Assert.Empty(provider.ControllerDictionary);
        }
    }
}
