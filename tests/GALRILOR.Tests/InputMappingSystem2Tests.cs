using System;
using System.Collections.Concurrent;
using DRADEREX;
using SharpDX.DirectInput;
using Xunit;

namespace GALRILOR.Tests
{
    [Collection("InputMappingSystem")]
    public class InputMappingSystem2Tests
    {
        [Fact]
        public void PollingReportsButtonPovAndAxisToTheirHandlers()
        {
            SimulatedController pad = SimulatedController.Attach("Flight Stick")
                .AddObject(ObjectGuid.Button, 0, "Trigger")
                .AddObject(ObjectGuid.PovController, 0, "Hat")
                .AddObject(ObjectGuid.XAxis, 0, "X Axis");
            BlockingCollection<string> events = new BlockingCollection<string>();
            InputMappingSystem2.InitializeInputMappingSystem(
                (js, button, value) => events.Add("button " + js + " " + button + " " + value),
                (js, pov, value) => events.Add("pov " + js + " " + pov + " " + value),
                (js, axis, value) => events.Add("axis " + js + " " + axis + " " + value), 10);
            try
            {
                pad.SetState(s => s.Buttons[0] = true);
                Assert.Equal("button 0 0 1", Next(events));
                pad.SetState(s => s.Buttons[0] = false);
                Assert.Equal("button 0 0 0", Next(events));
                pad.SetState(s => s.PointOfViewControllers[0] = 9000);
                Assert.Equal("pov 0 0 9000", Next(events));
                pad.SetState(s => s.X = 2000);
                Assert.Equal("axis 0 XAxis 2000", Next(events));
            }
            finally
            {
                InputMappingSystem2.CleanupInputMappingSystem();
                pad.Detach();
            }
        }

        static string Next(BlockingCollection<string> events)
        {
            string e;
            Assert.True(events.TryTake(out e, TimeSpan.FromSeconds(5)), "no event within 5 s");
            return e;
        }
    }
}
