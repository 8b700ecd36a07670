/*
 * Checks the older InputMappingSystem end to end. A simulated pad's button and axis changes must
 * reach the two handlers, with button values given as True or False. KeyButtonMappingInstance must
 * carry keys and a button through its data string. It shares the serial collection and Next with
 * InputMappingSystem2Tests.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Input;
using DRADEREX;
using SharpDX.DirectInput;
using Xunit;

namespace GALRILOR.Tests
{
    [Collection("InputMappingSystem")]
    public class InputMappingSystemTests
    {
        [Fact]
        public void OlderSystemReportsButtonsAndAxesAndMapsKeysAndButtons()
        {
            SimulatedController pad = SimulatedController.Attach("Flight Stick")
                .AddObject(ObjectGuid.Button, 0, "Trigger")
                .AddObject(ObjectGuid.XAxis, 0, "X Axis");
            BlockingCollection<string> events = new BlockingCollection<string>();
            InputMappingSystem.InitializeInputMappingSystem(
                (js, button, value) => events.Add("button " + js + " " + button + " " + value),
                (js, axis, value) => events.Add("axis " + js + " " + axis + " " + value), 10);
            // The finally block stops the system and detaches the pad even when an assertion
            // fails. That way no running system or leftover controller passes to the next test in
            // the collection.
            try
            {
                pad.SetState(s => s.Buttons[0] = true);
                Assert.Equal("button 0 0 True", InputMappingSystem2Tests.Next(events));
                pad.SetState(s => s.Buttons[0] = false);
                Assert.Equal("button 0 0 False", InputMappingSystem2Tests.Next(events));
                pad.SetState(s => s.X = 5000);
                Assert.Equal("axis 0 XAxis 5000", InputMappingSystem2Tests.Next(events));

                KeyButtonMappingInstance keys = new KeyButtonMappingInstance();
                keys.AddKey(Key.LeftCtrl);
                keys.AddKey(Key.OemComma);
                KeyButtonMappingInstance loaded = new KeyButtonMappingInstance();
                // LeftCtrl is stored as Ctrl and the comma key as VK_COMMA. The readable form
                // shows them as "Ctrl+,".
                loaded.LoadFromDataString(keys.GenerateDataString());
                Assert.Equal("key:Ctrl+VK_COMMA", loaded.GenerateDataString());
                Assert.Equal("Ctrl+,", loaded.GenerateHumanReadableString());

                Guid guid = Guid.NewGuid();
                KeyButtonMappingInstance button = new KeyButtonMappingInstance();
                Assert.True(button.AddEvent(guid, 2, "Stick, Pro", "Trigger"));
                // The same loaded instance is reused, and the expected string holds only the
                // button, so loading replaces the earlier keys. Fields are separated by commas:
                // name, object, GUID in braces, button number. The comma inside "Stick, Pro" is
                // therefore stored as VK_COMMA, and the readable form restores it.
                loaded.LoadFromDataString(button.GenerateDataString());
                Assert.Equal("button:StickVK_COMMA Pro,Trigger," + guid.ToString("B") + ",2", loaded.GenerateDataString());
                Assert.Equal(2, loaded.GetButtonID());
                Assert.Equal("Stick, Pro, Trigger", loaded.GenerateHumanReadableString());
            }
            finally
            {
                InputMappingSystem.CleanupInputMappingSystem();
                pad.Detach();
            }
        }
    }
}
