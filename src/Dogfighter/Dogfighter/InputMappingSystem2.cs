/*
 * Reads game controllers through DirectInput on a background thread and turns their changes into
 * callbacks, and also keeps lookup tables between keyboard keys and key-name strings, with
 * converters between those names and a shorter readable form. InitializeInputMappingSystem must
 * run first. It fills the key tables and stores the callbacks, poll interval and axis threshold in
 * static fields. It then enumerates attached controllers, records each one's buttons, POVs and
 * axes with a baseline state, and starts the polling thread. That thread compares each reading
 * with the stored previous states, raises button, POV and axis callbacks on change and updates the
 * stored state as it goes. CleanupInputMappingSystem stops the thread and releases the devices,
 * and SetPollDelta can retune timing and sensitivity while polling runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SharpDX.DirectInput;
using System.Windows.Input;

namespace DRADEREX
{
    class InputMappingSystem2
    {
        /// <summary>
        /// Holds the last known pressed state of one button. SetState only overwrites
        /// PreviousState, so the poll loop calls it after deciding whether a press or a release
        /// happened.
        /// </summary>
        public class Button { public string Name; public bool PreviousState; public int Offset; public void SetState(bool State) { PreviousState = State; } }
        /// <summary>
        /// PreviousState is the axis value last accepted by the threshold check, not simply the
        /// last value read, so small moves are held back until they add up.
        /// </summary>
        public class Axis { public string Name; public int Offset, PreviousState; public void SetState(int State) { PreviousState = State; } }
        /// <summary>
        /// PreviousState keeps the raw POV reading last reported, and any difference from it counts
        /// as a change.
        /// </summary>
        public class POV { public string Name; public int Offset, PreviousState; public void SetState(int State) { PreviousState = State; } }
        /// <summary>
        /// One attached controller and its parts, keyed for the poll loop: buttons and POVs by
        /// DirectInput instance number, axes by the name from AxisGuidToString.
        /// </summary>
        public class JoystickObject
        {
            public Joystick Device;
            public Dictionary<int, Button> Buttons;
            public Dictionary<int, POV> POVs;
            public Dictionary<string, Axis> Axes;  //string is key based on the guid of the axis

            public JoystickObject()
            {
                Buttons = new Dictionary<int, Button>();
                Axes = new Dictionary<string, Axis>();
                POVs = new Dictionary<int, POV>();
            }

            /// <summary>
            /// At finalization, releases the device if it is still there and not disposed; after
            /// CleanupDirectInput has disposed it, the IsDisposed check makes this step do nothing.
            /// </summary>
            ~JoystickObject()
            {
                if (Device != null && Device.IsDisposed == false)
                {
                    Device.Unacquire();
                }
            }
        }

        /// <summary>
        /// Milliseconds the poll thread sleeps after each pass over all controllers; it is read on
        /// every pass, so SetPollDelta takes effect on the next one.
        /// </summary>
        private static int PollSleepTime;
        /// <summary>
        /// Smallest change in raw axis units, measured from the last accepted value, that counts as
        /// axis movement.
        /// </summary>
        private static int MinimumAxisDelta;

        /// <summary>
        /// Filled by InitializeInputMappingSystem; both maps are null until then.
        /// </summary>
        public static Dictionary<Key, string> KeyToStringMap;
        public static Dictionary<string, Key> StringToKeyMap;

        static DirectInput directinput;

        /// <summary>
        /// Polling thread; endjsthread is its stop flag, set and then cleared again by
        /// CleanupDirectInput.
        /// </summary>
        private static Thread jsthread;
        private static bool endjsthread = false;
 
        /// <summary>
        /// Button and POV callbacks receive the joystick index in Joysticks, the button or POV
        /// index, and a value: 1 for a press or 0 for a release on buttons, or the raw reading on
        /// POVs.
        /// </summary>
        public delegate void void_int_int_int(int arg1, int arg2, int arg3); 
        /// <summary>
        /// Axis callback receives the joystick index, the axis name such as XAxis or slider, and
        /// the new axis value.
        /// </summary>
        public delegate void void_int_string_int(int arg1, string arg2, int arg3); 
        

        //if you need entire axes world, don't turn on these events, set the damn thing up yourself
        private static void_int_int_int JoystickButtonHandler = null;
        /// <summary>
        /// A null handler means that kind of change is still tracked in PreviousState but not
        /// reported.
        /// </summary>
        private static void_int_int_int JoystickPovHandler = null;
        private static void_int_string_int JoystickAxisHandler = null;
            
        /// <summary>
        /// Controllers in enumeration order; a controller's position here is the first argument of
        /// every callback.
        /// </summary>
        public static List<JoystickObject> Joysticks;


        #region Input Mapping System Helpers
        /// <summary>
        /// Defaults are 200 ms between polls and an axis threshold of 1024 raw units, and each
        /// delegate may be null. Calling this also enumerates devices and starts the poll thread.
        /// </summary>
        public static void InitializeInputMappingSystem(void_int_int_int JsEventHandler = null, void_int_int_int jsPovHandler = null, void_int_string_int jsAxisHandler = null, int SleepTime = 200, int MinimumDelta = 1024)
        {
            KeyToStringMap = new Dictionary<Key, string>();
            //numeric and alpha keys
            KeyToStringMap[Key.A] = "A"; KeyToStringMap[Key.B] = "B"; KeyToStringMap[Key.C] = "C"; KeyToStringMap[Key.D] = "D"; KeyToStringMap[Key.E] = "E"; KeyToStringMap[Key.F] = "F";
            KeyToStringMap[Key.G] = "G"; KeyToStringMap[Key.H] = "H"; KeyToStringMap[Key.I] = "I"; KeyToStringMap[Key.J] = "J"; KeyToStringMap[Key.K] = "K"; KeyToStringMap[Key.L] = "L";
            KeyToStringMap[Key.M] = "M"; KeyToStringMap[Key.N] = "N"; KeyToStringMap[Key.O] = "O"; KeyToStringMap[Key.P] = "P"; KeyToStringMap[Key.Q] = "Q"; KeyToStringMap[Key.R] = "R";
            KeyToStringMap[Key.S] = "S"; KeyToStringMap[Key.T] = "T"; KeyToStringMap[Key.U] = "U"; KeyToStringMap[Key.V] = "V"; KeyToStringMap[Key.W] = "W"; KeyToStringMap[Key.X] = "X";
            KeyToStringMap[Key.Y] = "Y"; KeyToStringMap[Key.Z] = "Z";

            KeyToStringMap[Key.D1] = "1"; KeyToStringMap[Key.D2] = "2"; KeyToStringMap[Key.D3] = "3"; KeyToStringMap[Key.D4] = "4"; KeyToStringMap[Key.D5] = "5";
            KeyToStringMap[Key.D6] = "6"; KeyToStringMap[Key.D7] = "7"; KeyToStringMap[Key.D8] = "8"; KeyToStringMap[Key.D9] = "9"; KeyToStringMap[Key.D0] = "0";

            //operator keys
            KeyToStringMap[Key.NumPad0] = "VK_NUMPAD0"; KeyToStringMap[Key.NumPad1] = "VK_NUMPAD1"; KeyToStringMap[Key.NumPad2] = "VK_NUMPAD2"; KeyToStringMap[Key.NumPad3] = "VK_NUMPAD3";
            KeyToStringMap[Key.NumPad4] = "VK_NUMPAD4"; KeyToStringMap[Key.NumPad5] = "VK_NUMPAD5"; KeyToStringMap[Key.NumPad6] = "VK_NUMPAD6"; KeyToStringMap[Key.NumPad7] = "VK_NUMPAD7";
            KeyToStringMap[Key.NumPad8] = "VK_NUMPAD8"; KeyToStringMap[Key.NumPad9] = "VK_NUMPAD9";

            KeyToStringMap[Key.Capital] = "Caps_Lock"; KeyToStringMap[Key.Divide] = "VK_DIVIDE"; KeyToStringMap[Key.Multiply] = "VK_MULTIPLY"; KeyToStringMap[Key.Subtract] = "VK_SUBTRACT";
            KeyToStringMap[Key.Add] = "VK_ADD"; KeyToStringMap[Key.Decimal] = "VK_DECIMAL"; KeyToStringMap[Key.Back] = "Backspace"; KeyToStringMap[Key.Tab] = "Tab";

            KeyToStringMap[Key.Pause] = "VK_PAUSE"; KeyToStringMap[Key.Oem4] = "VK_LBRACKET"; KeyToStringMap[Key.Oem6] = "VK_RBRACKET"; KeyToStringMap[Key.OemPlus] = "VK_PLUS";

            KeyToStringMap[Key.OemPeriod] = "VK_PERIOD"; KeyToStringMap[Key.Oem3] = "VK_TILDE"; KeyToStringMap[Key.OemComma] = "VK_COMMA";
            KeyToStringMap[Key.Oem1] = "VK_SEMICOLON"; KeyToStringMap[Key.Oem7] = "VK_QUOTE"; KeyToStringMap[Key.Return] = "Enter"; KeyToStringMap[Key.LeftShift] = "Shift";

            KeyToStringMap[Key.RightShift] = "Shift"; KeyToStringMap[Key.LeftCtrl] = "Ctrl"; KeyToStringMap[Key.RightCtrl] = "Ctrl"; KeyToStringMap[Key.Oem102] = "VK_BACKSLASH";
            KeyToStringMap[Key.Oem2] = "VK_SLASH"; KeyToStringMap[Key.OemMinus] = "VK_MINUS"; KeyToStringMap[Key.Scroll] = "Scroll_Lock"; KeyToStringMap[Key.Return] = "Enter";

            KeyToStringMap[Key.Escape] = "Esc";
            KeyToStringMap[Key.F1] = "F1"; KeyToStringMap[Key.F2] = "F2"; KeyToStringMap[Key.F3] = "F3"; KeyToStringMap[Key.F4] = "F4";
            KeyToStringMap[Key.F5] = "F5"; KeyToStringMap[Key.F6] = "F6"; KeyToStringMap[Key.F7] = "F7"; KeyToStringMap[Key.F8] = "F8";
            KeyToStringMap[Key.F9] = "F9"; KeyToStringMap[Key.F10] = "F10"; KeyToStringMap[Key.F11] = "F11"; KeyToStringMap[Key.F12] = "F12"; KeyToStringMap[Key.Space] = "Space";

            // Navigation keys are named after the keypad digits they share when NumLock is off,
            // e.g. Home becomes Num_7 and Up becomes Num_8; ConvertVKeyToHumanReadableKey turns
            // these back into home, uparrow and so on.
            KeyToStringMap[Key.Left] = "Num_4"; KeyToStringMap[Key.Right] = "Num_6"; KeyToStringMap[Key.Up] = "Num_8"; KeyToStringMap[Key.Down] = "Num_2";
            KeyToStringMap[Key.Insert] = "Num_0"; KeyToStringMap[Key.Delete] = "Num_del"; KeyToStringMap[Key.Home] = "Num_7";  //Num_del has to be examined because word del does not work!
            KeyToStringMap[Key.End] = "Num_1"; KeyToStringMap[Key.Prior] = "Num_9"; KeyToStringMap[Key.Next] = "Num_3";

            // Reverse table built from the forward one. When several keys share a string, such as
            // Shift or Ctrl, only the first pair found is added, so that string maps back to just
            // one of the keys.
            StringToKeyMap = new Dictionary<string, Key>();
            foreach (var k in KeyToStringMap)
                if (!StringToKeyMap.ContainsKey(k.Value))
                    StringToKeyMap.Add(k.Value, k.Key);
            
            // Settings are stored before InitializeDirectInput because the poll thread it starts
            // reads them straight away.
            PollSleepTime = SleepTime;
            JoystickButtonHandler = JsEventHandler;
            JoystickPovHandler = jsPovHandler;
            JoystickAxisHandler = jsAxisHandler;
            MinimumAxisDelta = MinimumDelta;
            
            InitializeDirectInput();
        }

        //win vkeys are human readable, but ugly, and can't be parsed in join strings.
        public static string ConvertVKeyToHumanReadableKey(string Key)
        {
            //these get it down to single chars for some punc. keys
            Key = Key.Replace("VK_MINUS", "-");
            // Replace works on substrings, so a string holding several key names has each name
            // rewritten in place.
            Key = Key.Replace("VK_BACKSLASH", "\\");
            Key = Key.Replace("VK_SLASH", "/");
            Key = Key.Replace("VK_QUOTE", "'");
            Key = Key.Replace("VK_SEMICOLON", ";");
            Key = Key.Replace("VK_COMMA", ",");
            Key = Key.Replace("VK_TILDE", "`");
            Key = Key.Replace("VK_PERIOD", ".");
            Key = Key.Replace("VK_PLUS", "=");
            Key = Key.Replace("VK_RBRACKET", "]");
            Key = Key.Replace("VK_LBRACKET", "[");
            
            //shorten some funcs
            Key = Key.Replace("VK_PAUSE", "pause");
            Key = Key.Replace("VK_ADD", "add");
            Key = Key.Replace("VK_SUBTRACT", "subtract");
            Key = Key.Replace("VK_DIVIDE", "divide");
            
            //get nums off when no numlock
            Key = Key.Replace("Num_7", "home");
            Key = Key.Replace("Num_1", "end");
            Key = Key.Replace("Num_9", "pageup");
            Key = Key.Replace("Num_3", "pagedown");
            Key = Key.Replace("Num_0", "insert");
            Key = Key.Replace("Num_del", "delete");
            Key = Key.Replace("Num_8", "uparrow");
            Key = Key.Replace("Num_2", "downarrow");
            Key = Key.Replace("Num_4", "leftarrow");
            Key = Key.Replace("Num_6", "rightarrow");
            
            //no semantic mapping for these Keys
            Key = Key.Replace("VK_NUMPAD0", "Num_0");
            // Runs after the navigation rewrites above so that the Num_n names made here are not
            // then turned into home, end and so on; for example VK_NUMPAD7 becomes Num_7 and stays
            // Num_7.
            Key = Key.Replace("VK_NUMPAD1", "Num_1");
            Key = Key.Replace("VK_NUMPAD2", "Num_2");
            Key = Key.Replace("VK_NUMPAD3", "Num_3");
            Key = Key.Replace("VK_NUMPAD4", "Num_4");
            Key = Key.Replace("VK_NUMPAD5", "Num_5");
            Key = Key.Replace("VK_NUMPAD6", "Num_6");
            Key = Key.Replace("VK_NUMPAD7", "Num_7");
            Key = Key.Replace("VK_NUMPAD8", "Num_8");
            Key = Key.Replace("VK_NUMPAD9", "Num_9");
            
            return Key;
        }

        //Windows vkeys add the VK_ and caps them
        public static string ConvertHumanReadableKeyToVKey(string Key)
        {
            //these get it down to single chars for some punc. keys
            Key = Key.Replace("-", "VK_MINUS");
            Key = Key.Replace("\\", "VK_BACKSLASH");
            Key = Key.Replace("/", "VK_SLASH");
            Key = Key.Replace("'", "VK_QUOTE");
            Key = Key.Replace(";", "VK_SEMICOLON");
            Key = Key.Replace(",", "VK_COMMA");
            Key = Key.Replace("`", "VK_TILDE");
            Key = Key.Replace(".", "VK_PERIOD");
            Key = Key.Replace("=", "VK_PLUS");
            Key = Key.Replace("]", "VK_RBRACKET");
            Key = Key.Replace("[", "VK_LBRACKET");
            
            //shorten some funcs
            Key = Key.Replace("pause", "VK_PAUSE");
            // Like the punctuation rewrites, these match substrings, so the words are replaced
            // wherever they occur in the input.
            Key = Key.Replace("add", "VK_ADD");
            Key = Key.Replace("subtract", "VK_SUBTRACT");
            Key = Key.Replace("divide", "VK_DIVIDE");

            // The keypad rewrite runs before the navigation words below, so that home becomes
            // Num_7 and is left as Num_7 rather than being turned into VK_NUMPAD7.
            Key = Key.Replace("Num_0", "VK_NUMPAD0");
            Key = Key.Replace("Num_1", "VK_NUMPAD1");
            Key = Key.Replace("Num_2", "VK_NUMPAD2");
            Key = Key.Replace("Num_3", "VK_NUMPAD3");
            Key = Key.Replace("Num_4", "VK_NUMPAD4");
            Key = Key.Replace("Num_5", "VK_NUMPAD5");
            Key = Key.Replace("Num_6", "VK_NUMPAD6");
            Key = Key.Replace("Num_7", "VK_NUMPAD7");
            Key = Key.Replace("Num_8", "VK_NUMPAD8");
            Key = Key.Replace("Num_9", "VK_NUMPAD9");
            
            //get nums off when no numlock
            Key = Key.Replace("home", "Num_7");
            Key = Key.Replace("end", "Num_1");
            Key = Key.Replace("pageup", "Num_9");
            Key = Key.Replace("pagedown", "Num_3");
            Key = Key.Replace("insert", "Num_0");
            Key = Key.Replace("delete", "Num_del");
            Key = Key.Replace("uparrow", "Num_8");
            Key = Key.Replace("downarrow", "Num_2");
            Key = Key.Replace("leftarrow", "Num_4");
            Key = Key.Replace("rightarrow", "Num_6");
            
            return Key;
        }

        /// <summary>
        /// Stops polling and frees the DirectInput objects. It walks Joysticks, so it relies on the
        /// list that initialization creates.
        /// </summary>
        public static void CleanupInputMappingSystem()
        {
            CleanupDirectInput();
        }

        /// <summary>
        /// Changes the sleep time and axis threshold used by the running poll thread, which reads
        /// both fields on every pass.
        /// </summary>
        public static void SetPollDelta(int poll, int delta)
        {
            PollSleepTime = poll;
            MinimumAxisDelta = delta;
        }
        #endregion

        /// <summary>
        /// Maps a DirectInput object type to the key used in JoystickObject.Axes. These strings
        /// must match the switch cases in the baseline and poll loops, and the empty result marks
        /// objects that are not one of the handled axes.
        /// </summary>
        private static string AxisGuidToString(Guid guid)
        {
            if (guid == ObjectGuid.XAxis)
                return "XAxis";
            else if (guid == ObjectGuid.Slider)
                return "slider";
            else if (guid == ObjectGuid.YAxis)
                return "YAxis";
            else if (guid == ObjectGuid.ZAxis)
                return "ZAxis";
            else if (guid == ObjectGuid.RxAxis)
                return "RxAxis";
            else if (guid == ObjectGuid.RyAxis)
                return "RyAxis";
            else if (guid == ObjectGuid.RzAxis)
                return "RzAxis";
            else
                return "";  //invalid
        }


        #region DirectInput Related Code
        /// <summary>
        /// Creates the DirectInput instance and builds a JoystickObject for each attached game
        /// controller. It then takes a baseline reading, so the first poll does not report every
        /// control as changed, and only then starts the poll thread.
        /// </summary>
        private static void InitializeDirectInput()
        {
            directinput = new DirectInput();
            Joysticks = new List<JoystickObject>();

            foreach (var deviceInstance in directinput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                JoystickObject joystick = new JoystickObject();
                joystick.Device = new Joystick(directinput, deviceInstance.InstanceGuid);//Instancing a joystick device. Need the devices Guid to do that.
                                                                        //Will prob want to store both the device fname and the guid in settings to avoid confusion with dup devices.

                joystick.Device.Properties.AxisMode = DeviceAxisMode.Absolute;
                // The device must be acquired before GetCurrentState can return data.
                joystick.Device.Acquire();//Acquiring the device to gather data

                // Poll events from interface
                JoystickState state = joystick.Device.GetCurrentState();

                //Scan the whole device case
                foreach (var d in joystick.Device.GetObjects())
                {
                    // Buttons are stored under the object's instance number, and the poll loop
                    // later looks them up by their index in state.Buttons.
                    int btnc = 0;
                    if (d.ObjectType == ObjectGuid.Button)
                    {
                        Button button = new Button();
                        button.Name = d.Name;
                        button.Offset = d.Offset;
                        button.PreviousState = state.Buttons[btnc++];   //won't get it without this!
                        joystick.Buttons[d.ObjectId.InstanceNumber] = button;

                    }

                    int povctrl = 0;
                    // POVs are keyed the same way as buttons, so the poll loop reaches them by
                    // their index in PointOfViewControllers.
                    if (d.ObjectType == ObjectGuid.PovController)
                    {
                        POV pov = new POV();
                        pov.Name = d.Name;
                        pov.Offset = d.Offset;
                        pov.PreviousState = state.PointOfViewControllers[povctrl++];
                        joystick.POVs[d.ObjectId.InstanceNumber] = pov;
                    }
                    // Only the first object of each axis type is kept, so a device with several
                    // sliders gets one slider entry, and it is always read from Sliders[0].
                    string axisid = AxisGuidToString(d.ObjectType);
                    if (axisid != "" && joystick.Axes.ContainsKey(axisid) == false)
                    {
                        Axis ax = new Axis();
                        ax.Name = d.Name;
                        // Axes start at zero; the baseline pass below replaces this where the
                        // current reading is far enough from zero.
                        ax.PreviousState = 0;
                        ax.Offset = d.Offset;
                        joystick.Axes[axisid] = ax;
                    }
                }
                Joysticks.Add(joystick);
            }

            // Second pass over every registered controller: copies the current button and POV
            // values into PreviousState so that only later changes fire callbacks.
            var js_count = Joysticks.Count;
            for (int i = 0; i < js_count; i++)
            {
                // A failed read leaves that controller with the states set during enumeration and
                // moves on to the next controller.
                try
                {

                JoystickState state = Joysticks[i].Device.GetCurrentState();

                int count = state.Buttons.Length;
                for (int j = 0; j < count; j++)
                {
                    // The state array index j is used as the dictionary key, and indices with no
                    // registered button are skipped.
                    if (Joysticks[i].Buttons.ContainsKey(j))
                        Joysticks[i].Buttons[j].SetState(state.Buttons[j]);
                }
                count = state.PointOfViewControllers.Length;
                for (int j = 0; j < count; j++)
                {
                    if (Joysticks[i].POVs.ContainsKey(j))
                        Joysticks[i].POVs[j].SetState(state.PointOfViewControllers[j]);
                }

                    #region Scan and group axis
                    // Axis baselines use the same threshold as polling, measured from zero. With a
                    // threshold of 1024, a reading of 32767 is stored, while a reading of 500 is
                    // stored as 0 because its change is under the threshold.
                    foreach (var d in Joysticks[i].Axes)
                    {
                        int axisval = 0;
                        //Where we monitor the whole thing... the rest are fixed offset..
                        //Anything not on there will always be zero
                        //since it doesn't double up the output it should be a fair sized list
                        switch (d.Key)
                        {
                            case "RxAxis":
                                if (Math.Abs(state.RotationX - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.RotationX;
                                break;
                            case "RyAxis":
                                if (Math.Abs(state.RotationY - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.RotationY;
                                break;
                            case "RzAxis":
                                if (Math.Abs(state.RotationZ - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.RotationZ;
                                break;
                            case "XAxis":
                                if (Math.Abs(state.X - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.X;
                                break;
                            case "YAxis":
                                if (Math.Abs(state.Y - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.Y;
                                break;
                            case "ZAxis":
                                if (Math.Abs(state.Z - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.Z;
                                break;
                            case "slider":
                                if (Math.Abs(state.Sliders[0] - d.Value.PreviousState) >= MinimumAxisDelta)
                                    axisval = state.Sliders[0];
                                break;
                            default:
                                break;
                        }
                        // SetState runs for every axis, so an axis whose reading is within the
                        // threshold of zero is set to 0.
                        d.Value.SetState(axisval);
                    }
                    #endregion
                }
                catch { }  //meh
            }

            // The thread starts only after the baselines exist, so its first comparison is against
            // real readings.
            jsthread = new Thread(new ThreadStart(jsproc));
            jsthread.Start();
        }

        /// <summary>
        /// Poll loop: each pass reads every controller, reports differences from the stored states,
        /// updates those states, then sleeps PollSleepTime ms. It runs until endjsthread is set.
        /// </summary>
        private static void jsproc()
        {
            while (!endjsthread)
            {
                // Count is read on each pass, but nothing after initialization adds to the list,
                // so controllers attached later are never polled.
                var js_count = Joysticks.Count;
                for (int i = 0; i < js_count; i++)
                {
                    try
                    {

                        #region Poll and Join
                        // Poll events from interface
                        JoystickState state = Joysticks[i].Device.GetCurrentState();

                        #region Buttons
                        int btc = state.Buttons.Length;
                        // For controllers whose instance name contains either of these model
                        // strings, buttons from index 33 upward are never checked, so no callbacks
                        // fire for them.
                        if (Joysticks[i].Device.Properties.InstanceName.Contains("X-56") ||
                            Joysticks[i].Device.Properties.InstanceName.Contains("X-55"))
                        {
                            if (btc > 33)
                                btc = 33;  //limit to first 33 buttons
                        }

                        for (int j = 0; j < btc; j++)
                        {
                            if (Joysticks[i].Buttons.ContainsKey(j))  //since dynamicly allocated dict only is sizeof map, avoids boxing for null stuffs
                            {
                                // A change from released to pressed reports 1, and the else branch
                                // catches the opposite change and reports 0. PreviousState is
                                // updated in both cases even when no handler is set, so each edge
                                // is reported only once.
                                if (state.Buttons[j] != Joysticks[i].Buttons[j].PreviousState && Joysticks[i].Buttons[j].PreviousState == false)
                                {
                                    if (JoystickButtonHandler != null)
                                        JoystickButtonHandler(i, j, 1);
                                    Joysticks[i].Buttons[j].SetState(state.Buttons[j]);
                                }
                                else if (state.Buttons[j] != Joysticks[i].Buttons[j].PreviousState)
                                {
                                    if (JoystickButtonHandler != null)
                                        JoystickButtonHandler(i, j, 0);
                                    Joysticks[i].Buttons[j].SetState(state.Buttons[j]);
                                }
                            }
                        }
                        #endregion

                        #region POVs
                        //haha this needs a smaller scan because it's also dynamic are you serious??!
                        var pvc = state.PointOfViewControllers.Length;
                        for (int j = 0; j < pvc; j++)
                        {
                            // POVs report the new raw reading on any change, with no threshold.
                            if (Joysticks[i].POVs.ContainsKey(j) && state.PointOfViewControllers[j] != Joysticks[i].POVs[j].PreviousState)
                            {
                                if (JoystickPovHandler != null)
                                    JoystickPovHandler(i, j, state.PointOfViewControllers[j]);
                                Joysticks[i].POVs[j].SetState(state.PointOfViewControllers[j]);
                            }
                        }
                        #endregion

                        #region Axis
                        // Axis changes are measured from the last reported value, not the last
                        // reading. With a threshold of 1024 and 10000 stored, a reading of 10500
                        // fires nothing and leaves 10000 stored; a later reading of 11100 differs
                        // by 1100, so the handler gets 11100 and that becomes the stored value.
                        foreach (var d in Joysticks[i].Axes)
                        {
                            bool changed = false;
                            int axisval = 0;
                            //Where we monitor the whole thing... the rest are fixed offset..it should be a fair sized list
                            switch (d.Key)
                            {
                                case "RxAxis":
                                    if (Math.Abs(state.RotationX - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.RotationX;
                                    }
                                    break;
                                case "RyAxis":
                                    if (Math.Abs(state.RotationY - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.RotationY;
                                    }
                                    break;
                                case "RzAxis":
                                    if (Math.Abs(state.RotationZ - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.RotationZ;
                                    }
                                    break;
                                case "XAxis":
                                    if (Math.Abs(state.X - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.X;
                                    }
                                    break;
                                case "YAxis":
                                    if (Math.Abs(state.Y - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.Y;
                                    }
                                    break;
                                case "ZAxis":
                                    if (Math.Abs(state.Z - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.Z;
                                    }
                                    break;
                                case "slider":  //throttle..
                                    if (Math.Abs(state.Sliders[0] - d.Value.PreviousState) >= MinimumAxisDelta)
                                    {
                                        changed = true;
                                        axisval = state.Sliders[0];
                                    }
                                    break;
                                default:
                                    break;
                            }

                            // Only changes that pass the threshold update the stored value, which
                            // lets slow drift build up until it crosses the threshold.
                            if (changed)  //means an axis was changed
                            {
                                d.Value.SetState(axisval);
                                if (JoystickAxisHandler != null)
                                    JoystickAxisHandler(i, d.Key, axisval);
                            }
                        }
                        #endregion

                        #endregion
                    }
                    catch
                    {
                        //input lost or device unplugged: acquire it again for the next poll
                        try { Joysticks[i].Device.Acquire(); } catch { }
                    }
                }
                // One sleep follows each full pass over all controllers, so a change waits at most
                // about one PollSleepTime plus the time of a pass before it is reported.
                Thread.Sleep(PollSleepTime);
            }
        }

        /// <summary>
        /// Stops the poll thread before touching the devices so the thread cannot read a device
        /// while it is disposed, then releases each device and finally the DirectInput object.
        /// </summary>
        private static void CleanupDirectInput()
        {
            //cleanup the thread
            if (jsthread != null)
            {
                if (jsthread.IsAlive == true)
                {
                    // Join waits for the current pass and its sleep to finish, which can take up
                    // to one PollSleepTime. The flag is then cleared so a later initialization can
                    // start a new thread.
                    endjsthread = true;//Stopping Scan-For-Events thread
                    jsthread.Join();
                    endjsthread = false;
                }
            }
            foreach (JoystickObject joystick in Joysticks)
            {
                joystick.Device.Unacquire();
                joystick.Device.Dispose();
            }
            // Emptied so that no disposed devices stay reachable through Joysticks.
            Joysticks.Clear();
            

            if (directinput != null)
                directinput.Dispose();
        }
        #endregion
    }
}
