/*
 * Keyboard keys are mapped to and from string names, and attached DirectInput game controllers are
 * polled on a background thread. InitializeInputMappingSystem builds the key tables, stores the
 * poll settings and callbacks, then enumerates devices and starts jsproc. jsproc compares each
 * poll's joystick state with the stored previous state and calls the registered delegates only for
 * button flips or axis moves of at least MinimumAxisDelta. CleanupInputMappingSystem stops the
 * thread and releases the devices, so it must follow initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading;
using SharpDX;
using SharpDX.DirectInput;


namespace DRADEREX
{
	[Obsolete("This has been replaced by InputMappingSystem2 to allow support for the POV switch.")]
	class InputMappingSystem
	{
		/// <summary>
		/// Milliseconds the polling thread sleeps after each pass over all joysticks; set before
		/// the thread starts.
		/// </summary>
		static int PollSleepTime;
		/// <summary>
		/// Smallest absolute change from an axis's last reported value that counts as movement.
		/// With the default 1024, a move from 0 to 1000 is ignored and a move from 0 to 1500 is
		/// reported.
		/// </summary>
		static int MinimumAxisDelta;

		public static Dictionary<Key, String> KeyToStringMap;
		/// <summary>
		/// Reverse of KeyToStringMap. Where several keys share one name, only one key is kept for
		/// it.
		/// </summary>
		public static Dictionary<String, Key> StringToKeyMap;

		static DirectInput directinput;
		static Thread jsthread;
		/// <summary>
		/// Stop flag checked once per polling pass; CleanupDirectInput sets it and waits for the
		/// thread to exit.
		/// </summary>
		static bool endjsthread = false;
		/// <summary>
		/// Button callback, called as (joystick index in Joysticks, button index, new pressed
		/// state).
		/// </summary>
		public delegate void void_int_int_bool(int arg1, int arg2, bool arg3);
		/// <summary>
		/// Axis callback, called as (joystick index in Joysticks, axis key from AxisGuidToString,
		/// new axis value).
		/// </summary>
		public delegate void void_int_string_int(int arg1, string arg2, int arg3);
		static void_int_int_bool JoystickEventHandler;
		static void_int_string_int JoystickAxisHandler;
		public static List<JoystickObject> Joysticks;


		// Joystick classes
		public class Button
		{
			public string Name;
			/// <summary>
			/// Last pressed state seen, so a callback fires only when a button changes.
			/// </summary>
			public bool PreviousState;
			public int Offset;
			public void SetState(bool State){ PreviousState = State; }
		}
		public class Axis
		{
			public string Name;
			public int Offset;
			/// <summary>
			/// Last value reported for this axis. It starts at 0, so an axis resting at least
			/// MinimumAxisDelta away from 0 is reported on the first poll.
			/// </summary>
			public int PreviousState;
			public void SetState(int State){ PreviousState = State;}
		}
		public class JoystickObject
		{
			public Joystick JoystickDevice;
			/// <summary>
			/// Keyed by the DirectInput object instance number; jsproc looks buttons up by their
			/// index in the state's Buttons array.
			/// </summary>
			public Dictionary<int, Button> Buttons;
			/// <summary>
			/// Keyed by the strings from AxisGuidToString, which jsproc's switch uses to pick the
			/// state field.
			/// </summary>
			public Dictionary<string, Axis> Axes;
			public JoystickObject()
			{
				Buttons = new Dictionary<int, Button>();
				Axes = new Dictionary<string, Axis>();
			}

			/// <summary>
			/// Releases the device at finalization unless it has already been disposed.
			/// </summary>
			~JoystickObject()
			{
				if(JoystickDevice != null)
				{
					if(!JoystickDevice.IsDisposed)
						JoystickDevice.Unacquire();
				}
			}
		}

		// Public initialization
		public static void InitializeInputMappingSystem(void_int_int_bool JsEventHandler = null, void_int_string_int jsAxisHandler = null, int SleepTime = 200, int MinimumDelta = 1024)
		{
			// Setup the key mapping lists
			KeyToStringMap = new Dictionary<Key, string>();
			KeyToStringMap[Key.A] = "a";
			KeyToStringMap[Key.B] = "b";
			KeyToStringMap[Key.C] = "c";
			KeyToStringMap[Key.D] = "d";
			KeyToStringMap[Key.E] = "e";
			KeyToStringMap[Key.F] = "f";
			KeyToStringMap[Key.G] = "g";
			KeyToStringMap[Key.H] = "h";
			KeyToStringMap[Key.I] = "i";
			KeyToStringMap[Key.J] = "j";
			KeyToStringMap[Key.K] = "k";
			KeyToStringMap[Key.L] = "l";
			KeyToStringMap[Key.M] = "m";
			KeyToStringMap[Key.N] = "n";
			KeyToStringMap[Key.O] = "o";
			KeyToStringMap[Key.P] = "p";
			KeyToStringMap[Key.Q] = "q";
			KeyToStringMap[Key.R] = "r";
			KeyToStringMap[Key.S] = "s";
			KeyToStringMap[Key.T] = "t";
			KeyToStringMap[Key.U] = "u";
			KeyToStringMap[Key.V] = "v";
			KeyToStringMap[Key.W] = "w";
			KeyToStringMap[Key.X] = "x";
			KeyToStringMap[Key.Y] = "y";
			KeyToStringMap[Key.Z] = "z";

			KeyToStringMap[Key.D1] = "1";
			KeyToStringMap[Key.D2] = "2";
			KeyToStringMap[Key.D3] = "3";
			KeyToStringMap[Key.D4] = "4";
			KeyToStringMap[Key.D5] = "5";
			KeyToStringMap[Key.D6] = "6";
			KeyToStringMap[Key.D7] = "7";
			KeyToStringMap[Key.D8] = "8";
			KeyToStringMap[Key.D9] = "9";
			KeyToStringMap[Key.D0] = "0";

			// Numpad and punctuation keys get VK_ style names, which ConvertVKeyToHumanReadableKey
			// turns into display text.
			KeyToStringMap[Key.NumPad0] = "VK_NUMPAD0";
			KeyToStringMap[Key.NumPad1] = "VK_NUMPAD1";
			KeyToStringMap[Key.NumPad2] = "VK_NUMPAD2";
			KeyToStringMap[Key.NumPad3] = "VK_NUMPAD3";
			KeyToStringMap[Key.NumPad4] = "VK_NUMPAD4";
			KeyToStringMap[Key.NumPad5] = "VK_NUMPAD5";
			KeyToStringMap[Key.NumPad6] = "VK_NUMPAD6";
			KeyToStringMap[Key.NumPad7] = "VK_NUMPAD7";
			KeyToStringMap[Key.NumPad8] = "VK_NUMPAD8";
			KeyToStringMap[Key.NumPad9] = "VK_NUMPAD9";
			
			KeyToStringMap[Key.Capital] = "Caps_Lock";
			KeyToStringMap[Key.Divide] = "VK_DIVIDE";
			KeyToStringMap[Key.Multiply] = "VK_MULTIPLY";
			KeyToStringMap[Key.Subtract] = "VK_SUBTRACT";
			KeyToStringMap[Key.Add] = "VK_ADD";
			KeyToStringMap[Key.Decimal] = "Num_del";
			KeyToStringMap[Key.Back] = "Backspace";
			KeyToStringMap[Key.Tab] = "Tab";
			KeyToStringMap[Key.Pause] = "VK_PAUSE";
			KeyToStringMap[Key.Oem4] = "VK_LBRACKET";
			KeyToStringMap[Key.Oem6] = "VK_RBRACKET";
			KeyToStringMap[Key.OemPlus] = "VK_PLUS";
			KeyToStringMap[Key.OemPeriod] = "VK_PERIOD";
			KeyToStringMap[Key.Oem3] = "VK_TILDE";
			KeyToStringMap[Key.OemComma] = "VK_COMMA";
			KeyToStringMap[Key.Oem1] = "VK_SEMICOLON";
			KeyToStringMap[Key.Oem7] = "VK_QUOTE";
			KeyToStringMap[Key.Return] = "Enter";
			// Left and right Shift (and Ctrl below) share one name, so bindings cannot tell the
			// two sides apart.
			KeyToStringMap[Key.LeftShift] = "Shift";
			KeyToStringMap[Key.RightShift] = "Shift";
			KeyToStringMap[Key.LeftCtrl] = "Ctrl";
			KeyToStringMap[Key.RightCtrl] = "Ctrl";
			KeyToStringMap[Key.Oem102] = "VK_BACKSLASH";
			KeyToStringMap[Key.Oem2] = "VK_SLASH";
			KeyToStringMap[Key.OemMinus] = "VK_MINUS";
			KeyToStringMap[Key.Scroll] = "Scroll_Lock";
			KeyToStringMap[Key.Return] = "Enter";
			KeyToStringMap[Key.Escape] = "Esc";

			KeyToStringMap[Key.F1] = "F1";
			KeyToStringMap[Key.F2] = "F2";
			KeyToStringMap[Key.F3] = "F3";
			KeyToStringMap[Key.F4] = "F4";
			KeyToStringMap[Key.F5] = "F5";
			KeyToStringMap[Key.F6] = "F6";
			KeyToStringMap[Key.F7] = "F7";
			KeyToStringMap[Key.F8] = "F8";
			KeyToStringMap[Key.F9] = "F9";
			KeyToStringMap[Key.F10] = "F10";
			KeyToStringMap[Key.F11] = "F11";
			KeyToStringMap[Key.F12] = "F12";

			KeyToStringMap[Key.Space] = "Space";

			StringToKeyMap = new Dictionary<string, Key>();
			// Builds the reverse table. The ContainsKey check keeps the first key seen for a
			// shared name such as "Shift" and avoids a duplicate-key exception from Add.
			foreach (KeyValuePair<Key, string> kvp in KeyToStringMap)
			{
				if (!StringToKeyMap.ContainsKey(kvp.Value))
					StringToKeyMap.Add(kvp.Value, kvp.Key);
			}

			// These settings and handlers are stored before InitializeDirectInput, because the
			// polling thread it starts reads them at once.
			PollSleepTime = SleepTime;

			JoystickEventHandler = JsEventHandler;
			JoystickAxisHandler = jsAxisHandler;

			MinimumAxisDelta = MinimumDelta;

			// Initialize bindings
			InitializeDirectInput();
		}

		/// <summary>
		/// Applies plain substring replacements in order, so a token is rewritten wherever it
		/// appears in the input. For example, "VK_NUMPAD5" becomes "Num_5" and "VK_PLUS" becomes
		/// "=". Strings with no VK_ token are returned unchanged.
		/// </summary>
		static public string ConvertVKeyToHumanReadableKey(string Key)
		{
			Key = Key.Replace("VK_MINUS", "-");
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
			Key = Key.Replace("VK_PAUSE", "pause");
			Key = Key.Replace("VK_ADD", "add");
			Key = Key.Replace("VK_SUBTRACT", "subtract");
			Key = Key.Replace("VK_DIVIDE", "divide");
			Key = Key.Replace("VK_NUMPAD0", "Num_0");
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
		/// <summary>
		/// Reverse of ConvertVKeyToHumanReadableKey, again by ordered substring replacement. Each
		/// step works on the output of the ones before it, so the order of these lines affects the
		/// result. For example, "Num_5" becomes "VK_NUMPAD5".
		/// </summary>
		static public string ConvertHumanReadableKeyToVKey(string Key)
		{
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
			Key = Key.Replace("pause", "VK_PAUSE");
			Key = Key.Replace("add", "VK_ADD");
			Key = Key.Replace("subtract", "VK_SUBTRACT");
			Key = Key.Replace("divide", "VK_DIVIDE");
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
			return Key;
		}

		public static void CleanupInputMappingSystem()
		{
			CleanupDirectInput();
		}

		/// <summary>
		/// Maps a DirectInput object type to the axis key used in JoystickObject.Axes and jsproc.
		/// It returns an empty string for anything else, buttons included, so the caller can skip
		/// those objects.
		/// </summary>
		static string AxisGuidToString(System.Guid guid)
		{
			if (guid == ObjectGuid.XAxis)
				return "XAxis";
			if (guid == ObjectGuid.Slider)
				return "slider";
			if (guid == ObjectGuid.YAxis)
				return "YAxis";
			if (guid == ObjectGuid.ZAxis)
				return "ZAxis";
			if (guid == ObjectGuid.RxAxis)
				return "RxAxis";
			if (guid == ObjectGuid.RyAxis)
				return "RyAxis";
			if (guid == ObjectGuid.RzAxis)
				return "RzAxis";
			return "";
		}

		// Direct Input routines
        static void InitializeDirectInput()
        {
			// Create a "DirectInput" object
			directinput = new DirectInput();
			// A new list replaces any earlier one, so only devices attached at initialization are
			// polled.
			Joysticks = new List<JoystickObject>();

			// Collect all device instances
			var devices = directinput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
			foreach (DeviceInstance device in devices)
			{
				// Create device
				JoystickObject jsObject = new JoystickObject();
				jsObject.JoystickDevice = new Joystick(directinput, device.InstanceGuid);
				// Absolute mode makes each poll return the axis position itself, which jsproc
				// compares with the stored value.
				jsObject.JoystickDevice.Properties.AxisMode = DeviceAxisMode.Absolute;
				jsObject.JoystickDevice.Acquire();
				// A first snapshot gives each button a starting PreviousState, so buttons held at
				// startup do not fire an event on the first poll.
				JoystickState state = jsObject.JoystickDevice.GetCurrentState();
				// Query all objects on the device
				int buttoncount = 0;
				foreach (DeviceObjectInstance deviceObject in jsObject.JoystickDevice.GetObjects())
				{
					if (deviceObject.ObjectType == ObjectGuid.Button)
					{
						Button button = new Button();
						button.Name = deviceObject.Name;
						button.Offset = deviceObject.Offset;
						// buttoncount advances only for button objects, pairing them in
						// enumeration order with entries of the state's Buttons array.
						button.PreviousState = state.Buttons[buttoncount++];
						jsObject.Buttons[deviceObject.ObjectId.InstanceNumber] = button;
					}

					string axisname = AxisGuidToString(deviceObject.ObjectType);
					// Only the first object of each axis type is kept, because the state exposes
					// one value per axis key.
					if(axisname != "" && jsObject.Axes.ContainsKey(axisname) == false)
					{
						Axis axis = new Axis();
						axis.Name = deviceObject.Name;
						axis.PreviousState = 0;
						axis.Offset = deviceObject.Offset;
						jsObject.Axes[axisname] = axis;
					}
				}
				Joysticks.Add(jsObject);
			}

			// start input loop
			jsthread = new Thread(new ThreadStart(jsproc));
			// From here on, the handlers run on this background thread rather than the caller's
			// thread.
			jsthread.Start();
		}

		static void jsproc()
		{
			while (endjsthread == false)
			{
				// The count is read once per pass; the list is only rebuilt at initialization.
				int jsCount = Joysticks.Count;
				for (int js = 0; js < jsCount; js++)
				{
					try
					{
						JoystickState state;
						state = Joysticks[js].JoystickDevice.GetCurrentState();

						// get buttons
						int count = state.Buttons.Length;
						for (int i = 0; i < count; i++)
						{
							// Reports a button only if it was found at initialization and its
							// state differs from the stored one, then stores the new state so that
							// holding the button fires nothing more.
							if (Joysticks[js].Buttons.ContainsKey(i) && state.Buttons[i] != Joysticks[js].Buttons[i].PreviousState)
							{
								if (JoystickEventHandler != null)
								{
									JoystickEventHandler(js, i, state.Buttons[i]);
								}
								Joysticks[js].Buttons[i].SetState(state.Buttons[i]);
							}
						}

						// get axes!
						foreach(KeyValuePair<string, Axis> kvp in Joysticks[js].Axes)
						{
							bool valueChanged = false;
							int axisValue = 0;
							// Each case compares the current value with the last reported one. If
							// the change is below MinimumAxisDelta, the case leaves valueChanged
							// false and the stored value stays put, so slow drift builds up until
							// it crosses the threshold.
							switch(kvp.Key)
							{
								case "RxAxis":
									if(Math.Abs(state.RotationX - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.RotationX;
									break;
								case "RyAxis":
									if(Math.Abs(state.RotationY - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.RotationY;
									break;
								case "RzAxis":
									if(Math.Abs(state.RotationZ - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.RotationZ;
									break;
								case "XAxis":
									if(Math.Abs(state.X - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.X;
									break;
								case "YAxis":
									if(Math.Abs(state.Y - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.Y;
									break;
								case "ZAxis":
									if(Math.Abs(state.Z - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.Z;
									break;
								case "slider":
									// The "slider" key reads only the first slider in the state.
									if(Math.Abs(state.Sliders[0] - kvp.Value.PreviousState) < MinimumAxisDelta)
										break;
									valueChanged = true;
									axisValue = state.Sliders[0];
									break;
							}
							if(valueChanged == true)
							{
								// The new value is stored before the callback, so the next
								// comparison starts from the value just reported.
								kvp.Value.SetState(axisValue);
								if(JoystickAxisHandler != null)
								{
									JoystickAxisHandler(js, kvp.Key, axisValue);
								}
							}
						}
					}
					catch
					{
						// input lost or device unplugged: acquire it again for the next poll
						try { Joysticks[js].JoystickDevice.Acquire(); } catch { }
					}
				}
				// Sleeping after the pass sets the polling rate; button or axis changes that
				// reverse within one interval are not seen.
				Thread.Sleep(PollSleepTime);
			}
		}
		static void CleanupDirectInput()
		{
			// Join waits for the current pass and its sleep to end. The flag is then reset so a
			// later initialization can start a new loop.
			if (jsthread != null && jsthread.IsAlive)
			{
				endjsthread = true;
				jsthread.Join();
				endjsthread = false;
			}
			// Expects InitializeInputMappingSystem to have run, since Joysticks is created there.
			foreach (JoystickObject jsObject in Joysticks)
			{
				jsObject.JoystickDevice.Unacquire();
				jsObject.JoystickDevice.Dispose();
			}
			Joysticks.Clear();
			if (directinput != null)
				directinput.Dispose();
		}
	}
}
