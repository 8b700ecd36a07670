/*
 * Unit tests for KeyButtonMappingInstance2 and AxisMappingInstance. xUnit builds a new instance
 * for each test, so InputMappingSystem2 is started with no handlers in the constructor and stopped
 * in Dispose around every test. The tests check several things: round trips through data strings
 * with the "key:", "button:", "pov:" and "axis:" prefixes, and through INI strings; which keys and
 * events a mapping accepts; that malformed strings are refused; and copying.
 */
using System;
using System.Windows.Input;
using DRADEREX;
using Xunit;

namespace GALRILOR.Tests
{
    /// <summary>
    /// The tests run one after another in this collection, since InputMappingSystem2 is started and
    /// stopped through static calls.
    /// </summary>
    [Collection("InputMappingSystem")]
    public class MappingInstanceTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance, used as the device GUID of every mapping.
        /// </summary>
        Guid guid = Guid.NewGuid();

        public MappingInstanceTests()
        {
            InputMappingSystem2.InitializeInputMappingSystem(SleepTime: 10);
        }

        public void Dispose()
        {
            InputMappingSystem2.CleanupInputMappingSystem();
        }

        [Fact]
        public void KeysButtonsAndPovsGoToAndFromTheirStrings()
        {
            KeyButtonMappingInstance2 keys = new KeyButtonMappingInstance2();
            keys.AddKey(Key.LeftCtrl);
            keys.AddKey(Key.OemComma);
            KeyButtonMappingInstance2 loaded = new KeyButtonMappingInstance2();
            loaded.LoadFromDataString(keys.GenerateDataString());
            Assert.Equal("key:Ctrl+VK_COMMA", loaded.GenerateDataString());
            // The INI form is the same key list without the "key:" prefix, and loading it gives
            // the keys back.
            loaded.LoadFromINIString(keys.GenerateINIString());
            Assert.Equal("Ctrl+VK_COMMA", loaded.GenerateINIString());
            Assert.Equal("Ctrl+,", loaded.GenerateHumanReadableString());

            // Two modifiers and a key come back as Ctrl+Shift+A. After Clear, the same instance
            // takes two plain keys and round-trips A+B through INI.
            KeyButtonMappingInstance2 two = new KeyButtonMappingInstance2();
            two.AddKey(Key.LeftCtrl);
            two.AddKey(Key.LeftShift);
            two.AddKey(Key.A);
            loaded.LoadFromDataString(two.GenerateDataString());
            Assert.Equal("key:Ctrl+Shift+A", loaded.GenerateDataString());
            two.Clear();
            two.AddKey(Key.A);
            two.AddKey(Key.B);
            loaded.LoadFromINIString(two.GenerateINIString());
            Assert.Equal("A+B", loaded.GenerateINIString());

            KeyButtonMappingInstance2 button = new KeyButtonMappingInstance2();
            // The arguments are the GUID, button number, POV number, device name, object name and
            // POV value. Here -1 leaves the POV unused, so the data string ends with the button
            // number 3.
            Assert.True(button.AddEvent(guid, 3, -1, "Stick, Pro", "Trigger", 0));
            loaded.LoadFromDataString(button.GenerateDataString());
            Assert.Equal("button:StickVK_COMMA Pro,Trigger," + guid.ToString("B") + ",3", loaded.GenerateDataString());
            Assert.Equal(3, loaded.GetButtonID());
            Assert.Equal(guid, loaded.GetGuid());
            Assert.Equal("Stick, Pro, Trigger", loaded.GenerateHumanReadableString());

            KeyButtonMappingInstance2 pov = new KeyButtonMappingInstance2();
            // With button -1 and POV 0, this is a POV mapping. Its value 9000 ends the data
            // string, comes back from GetData as unsigned, and follows a colon in the readable
            // form.
            Assert.True(pov.AddEvent(guid, -1, 0, "Stick", "Hat", 9000));
            loaded.LoadFromDataString(pov.GenerateDataString());
            Assert.Equal("pov:Stick,Hat," + guid.ToString("B") + ",0,9000", loaded.GenerateDataString());
            Assert.Equal(0, loaded.GetPOVID());
            Assert.Equal(9000u, loaded.GetData());
            Assert.Equal("Stick, Hat:9000", loaded.GenerateHumanReadableString());
        }

        [Fact]
        public void AReversedAxisGoesToAndFromItsDataString()
        {
            AxisMappingInstance axis = new AxisMappingInstance();
            Assert.True(axis.AddAxis(guid, "RzAxis", "Throttle, Quadrant", "Rudder"));
            axis.Reverse = true;
            AxisMappingInstance loaded = new AxisMappingInstance();
            loaded.LoadFromDataString(axis.GenerateDataString());
            // A leading ^ on the axis name marks the reversed axis, and the readable form adds
            // "(Reverse)". The comma in the device name is stored as VK_COMMA, as for buttons.
            Assert.Equal("axis:ThrottleVK_COMMA Quadrant,Rudder," + guid.ToString("B") + ",^RzAxis", loaded.GenerateDataString());
            Assert.True(loaded.GetReverse());
            Assert.Equal("RzAxis", loaded.GetAxisName());
            Assert.Equal(3, loaded.GetAxis());
            Assert.Equal("Throttle, Quadrant, Rudder (Reverse)", loaded.GenerateHumanReadableString());
        }

        [Fact]
        public void AddKeyTakesTwoKeysOrAModifierAndTwoAndNoKeyOnAJoystickMapping()
        {
            KeyButtonMappingInstance2 plain = new KeyButtonMappingInstance2();
            Assert.True(plain.AddKey(Key.A));
            // A repeated key and the Windows key are both refused. After two plain keys a third is
            // refused, and the mapping then accepts no joystick event.
            Assert.False(plain.AddKey(Key.A));
            Assert.False(plain.AddKey(Key.LWin));
            Assert.True(plain.AddKey(Key.B));
            Assert.False(plain.AddKey(Key.C));
            Assert.False(plain.CanAcceptEvent());
            Assert.False(plain.AddEvent(guid, 1, -1, "Stick", "Trigger", 0));

            KeyButtonMappingInstance2 modified = new KeyButtonMappingInstance2();
            // When the first key is a modifier, two more keys still fit, but a fourth is refused.
            Assert.True(modified.AddKey(Key.LeftShift));
            Assert.True(modified.AddKey(Key.A));
            Assert.True(modified.AddKey(Key.B));
            Assert.False(modified.AddKey(Key.C));

            KeyButtonMappingInstance2 joystick = new KeyButtonMappingInstance2();
            // A mapping that already holds a joystick button refuses keys.
            joystick.AddEvent(guid, 1, -1, "Stick", "Trigger", 0);
            Assert.False(joystick.AddKey(Key.A));
        }

        [Fact]
        public void AButtonMappingTakesASecondButtonOnlyWithMultiB()
        {
            // Without multi_b, a mapping stops accepting events after one button. The refused
            // second button leaves button 1 in place.
            KeyButtonMappingInstance2 single = new KeyButtonMappingInstance2();
            Assert.True(single.CanAcceptEvent());
            Assert.True(single.AddEvent(guid, 1, -1, "Stick", "Trigger", 0));
            Assert.False(single.CanAcceptEvent());
            Assert.False(single.AddEvent(guid, 2, -1, "Stick", "Pinkie", 0));
            Assert.Equal(1, single.GetButtonID());

            KeyButtonMappingInstance2 multi = new KeyButtonMappingInstance2();
            // multi_b is set before the first AddEvent. The second button is kept apart, read
            // through GetButton2ID, and shown after a | in the readable form. A third button is
            // refused.
            multi.multi_b = true;
            Assert.True(multi.AddEvent(guid, 1, -1, "Stick", "Trigger", 0));
            Assert.True(multi.CanAcceptEvent());
            Assert.True(multi.AddEvent(guid, 2, -1, "Stick", "Pinkie", 0));
            Assert.False(multi.CanAcceptEvent());
            Assert.False(multi.AddEvent(guid, 3, -1, "Stick", "Pinkie", 0));
            Assert.Equal(1, multi.GetButtonID());
            Assert.Equal(2, multi.GetButton2ID());
            Assert.Equal("Stick, Trigger|Pinkie", multi.GenerateHumanReadableString());
        }

        [Fact]
        public void MalformedDataStringsLeaveTheMappingEmpty()
        {
            KeyButtonMappingInstance2 mapping = new KeyButtonMappingInstance2();
            // The cases are an empty string, a button without a GUID, a POV without its value,
            // unknown key names, and an unknown prefix. Each one must leave no event and no keys.
            foreach (string data in new[] { "", "button:Stick,Trigger,3", "pov:Stick,Hat," + guid.ToString("B") + ",0", "key:Nope+Zzz", "joystick:Stick" })
            {
                mapping.LoadFromDataString(data);
                Assert.False(mapping.HasEvent() || mapping.HasKeys(), data);
                Assert.Equal("", mapping.GenerateDataString());
            }
            // An INI string made only of unknown key names gives an empty INI string.
            mapping.LoadFromINIString("Nope+Zzz");
            Assert.Equal("", mapping.GenerateINIString());

            AxisMappingInstance axis = new AxisMappingInstance();
            // Two axis strings that must be refused: one without the axis field, and one without
            // the "axis:" prefix.
            foreach (string data in new[] { "", "axis:Stick,X," + guid.ToString("B"), "Stick,X," + guid.ToString("B") + ",XAxis" })
            {
                axis.LoadFromDataString(data);
                Assert.False(axis.HasAxis(), data);
                Assert.Equal("", axis.GenerateDataString());
            }
        }

        [Fact]
        public void CopiesCarryTheMappingOver()
        {
            KeyButtonMappingInstance2 button = new KeyButtonMappingInstance2();
            button.multi_b = true;
            button.AddEvent(guid, 1, -1, "Stick", "Trigger", 0);
            button.AddEvent(guid, 2, -1, "Stick", "Pinkie", 0);
            KeyButtonMappingInstance2 copy = new KeyButtonMappingInstance2();
            // CopyJ carries over both buttons of a multi_b mapping, and CopyK carries over the
            // keys, here Ctrl+F5.
            copy.CopyJ(button);
            Assert.Equal(button.GenerateDataString(), copy.GenerateDataString());
            Assert.Equal("Stick, Trigger|Pinkie", copy.GenerateHumanReadableString());

            KeyButtonMappingInstance2 keys = new KeyButtonMappingInstance2();
            keys.AddKey(Key.LeftCtrl);
            keys.AddKey(Key.F5);
            copy = new KeyButtonMappingInstance2();
            copy.CopyK(keys);
            Assert.Equal("key:Ctrl+F5", copy.GenerateDataString());

            AxisMappingInstance axis = new AxisMappingInstance();
            // The lower-case "slider" is accepted as an axis name. Copy must keep the reverse
            // flag, or the copy's data string would lack the ^. GetAxis is expected to give 7.
            axis.AddAxis(guid, "slider", "Throttle", "Slider");
            axis.Reverse = true;
            AxisMappingInstance axisCopy = new AxisMappingInstance();
            axisCopy.Copy(axis);
            Assert.Equal(axis.GenerateDataString(), axisCopy.GenerateDataString());
            Assert.Equal(7, axisCopy.GetAxis());
        }
    }
}
