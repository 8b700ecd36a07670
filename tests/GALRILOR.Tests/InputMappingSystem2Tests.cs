/*
 * Runs InputMappingSystem2 against simulated controllers and checks what it reports. Each handler
 * turns an event into a text line such as "button 0 0 1": the kind, the joystick index, the
 * button, POV or axis, and the value. These lines go into a BlockingCollection. A test changes the
 * pad's state, then uses Next to wait for the polling thread's line. Only tests that attach a pad
 * start the system, and Dispose stops it again.
 */
using System;
using System.Collections.Concurrent;
using DRADEREX;
using SharpDX.DirectInput;
using Xunit;

namespace GALRILOR.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. That matters here because the
    /// mapping systems are reached through static calls, and the attached-controller list is static
    /// too.
    /// </summary>
    [Collection("InputMappingSystem")]
    public class InputMappingSystem2Tests : IDisposable
    {
        BlockingCollection<string> events = new BlockingCollection<string>();
        SimulatedController pad;

        /// <summary>
        /// The trailing 10 is the sleep time; MappingInstanceTests passes it by the name SleepTime.
        /// In this system a button value arrives as 1 or 0.
        /// </summary>
        void Initialize()
        {
            InputMappingSystem2.InitializeInputMappingSystem(
                (js, button, value) => events.Add("button " + js + " " + button + " " + value),
                (js, pov, value) => events.Add("pov " + js + " " + pov + " " + value),
                (js, axis, value) => events.Add("axis " + js + " " + axis + " " + value), 10);
        }

        /// <summary>
        /// Cleanup runs only when a test attached a pad, because only those tests call Initialize.
        /// The key-name test starts no system and so has nothing to stop.
        /// </summary>
        public void Dispose()
        {
            if (pad != null)
            {
                InputMappingSystem2.CleanupInputMappingSystem();
                pad.Detach();
            }
        }

        [Fact]
        public void PollingReportsButtonPovAndAxisToTheirHandlers()
        {
            // The pad is attached with all its objects before Initialize. The expected lines call
            // it joystick 0, and Buttons[0] is reported as button 0.
            pad = SimulatedController.Attach("Flight Stick")
                .AddObject(ObjectGuid.Button, 0, "Trigger")
                .AddObject(ObjectGuid.PovController, 0, "Hat")
                .AddObject(ObjectGuid.XAxis, 0, "X Axis");
            Initialize();
            pad.SetState(s => s.Buttons[0] = true);
            Assert.Equal("button 0 0 1", Next(events));
            pad.SetState(s => s.Buttons[0] = false);
            Assert.Equal("button 0 0 0", Next(events));
            // In DirectInput, a POV value is an angle in hundredths of a degree, so 9000 is 90
            // degrees. The JoystickState default of -1 means centred.
            pad.SetState(s => s.PointOfViewControllers[0] = 9000);
            Assert.Equal("pov 0 0 9000", Next(events));
            pad.SetState(s => s.X = 2000);
            Assert.Equal("axis 0 XAxis 2000", Next(events));
        }

        [Fact]
        public void AxisMovesBelowTheMinimumDeltaAreNotReportedUntilSetPollDeltaLowersIt()
        {
            pad = SimulatedController.Attach("Flight Stick")
                .AddObject(ObjectGuid.Button, 0, "Trigger")
                .AddObject(ObjectGuid.YAxis, 0, "Y Axis");
            // Y is set before Initialize, so the later change to 33267 is a move of only 500 from
            // the value the system starts with.
            pad.SetState(s => s.Y = 32767);
            Initialize();
            // The axis move and the button press are set in one change. Once the button line
            // arrives, the poller has seen the new Y. So the empty collection after the release
            // shows that the 500 move was held back, not merely missed by timing.
            pad.SetState(s => { s.Y = 33267; s.Buttons[0] = true; });
            Assert.Equal("button 0 0 1", Next(events));
            pad.SetState(s => s.Buttons[0] = false);
            Assert.Equal("button 0 0 0", Next(events));
            Assert.Empty(events);

            // Once SetPollDelta(10, 100) is called, the held-back 500 move is expected to be
            // reported with no further change to the pad.
            InputMappingSystem2.SetPollDelta(10, 100);
            Assert.Equal("axis 0 YAxis 33267", Next(events));
        }

        [Fact]
        public void OnlyTheFirst33ButtonsOfAnX56OrX55AreReported()
        {
            // The controller's name is the only thing that sets this pad apart. Indexes 32 and 33
            // are pressed together, but only index 32, the 33rd button, may be reported. Index 33
            // is still pressed when the collection is checked empty.
            pad = SimulatedController.Attach("Saitek Pro Flight X-56 Rhino Throttle")
                .AddObject(ObjectGuid.Button, 32, "Button 33")
                .AddObject(ObjectGuid.Button, 33, "Button 34");
            Initialize();
            pad.SetState(s => { s.Buttons[33] = true; s.Buttons[32] = true; });
            Assert.Equal("button 0 32 1", Next(events));
            pad.SetState(s => s.Buttons[32] = false);
            Assert.Equal("button 0 32 0", Next(events));
            Assert.Empty(events);
        }

        [Fact]
        public void KeyNamesConvertToHumanReadableAndBack()
        {
            // Each '+'-separated part converts on its own. Num_8 becomes uparrow, VK_NUMPAD8
            // becomes Num_8, and VK_LBRACKET becomes [. The reverse call must give back the exact
            // vkey string.
            string vkeys = "Ctrl+Num_8+VK_NUMPAD8+VK_LBRACKET+VK_ADD";
            Assert.Equal("Ctrl+uparrow+Num_8+[+add", InputMappingSystem2.ConvertVKeyToHumanReadableKey(vkeys));
            Assert.Equal(vkeys, InputMappingSystem2.ConvertHumanReadableKeyToVKey("Ctrl+uparrow+Num_8+[+add"));

            // The older InputMappingSystem's static converters are checked with Shift and a comma.
            // VK_COMMA is shown as ','.
            Assert.Equal("Shift+,+Num_8", InputMappingSystem.ConvertVKeyToHumanReadableKey("Shift+VK_COMMA+VK_NUMPAD8"));
            Assert.Equal("Shift+VK_COMMA+VK_NUMPAD8", InputMappingSystem.ConvertHumanReadableKeyToVKey("Shift+,+Num_8"));
        }

        /// <summary>
        /// Shared with InputMappingSystemTests. It waits up to 5 seconds for the polling thread, so
        /// a missing event fails with a message instead of hanging.
        /// </summary>
        internal static string Next(BlockingCollection<string> events)
        {
            string e;
            Assert.True(events.TryTake(out e, TimeSpan.FromSeconds(5)), "no event within 5 s");
            return e;
        }
    }
}
