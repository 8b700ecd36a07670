using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DRADEREX
{
   /// <summary>
   /// Key / Button event mapper.
   /// </summary>
   [Obsolete("This has been replaced by KeyButtonMappingInstance2 to allow support for the POV switch.")]
   class KeyButtonMappingInstance
   {
      /// <summary>
      /// Keys and joystick modes exclude each other: AddKey refuses in joystick mode, and
      /// CanAcceptEvent refuses in keys mode.
      /// </summary>
      private enum MappingMode
      {
         MappingMode_Indeterminate,
         MappingMode_Keys,
         MappingMode_Joystick
      }

      private MappingMode Mode;

      private String JoystickName;
      private String ButtonName;

      private Guid InstanceGuid;
      private int ButtonID;
      public Boolean cmod;
      public Boolean amod;
      public Boolean smod;
      public Boolean bmod;
      public Boolean brmod;

      private Dictionary<Key, Boolean> Keys;

      /// <summary>
      /// Generic constructor. just clear data.
      /// </summary>
      public KeyButtonMappingInstance()
      {
         Mode = MappingMode.MappingMode_Indeterminate;
         Keys = new Dictionary<Key, bool>();
         Clear();
      }

      /// <summary>
      /// Parse an input string (gotten from the ini file load) into the appropriate storage pieces.
      /// </summary>
      /// <param name="Data">Input string from ini</param>
      public void LoadFromDataString(String Data)
      {
         Clear();

         if (Data == "")
         {
            return;
         }
         String lower = Data.ToLower();
         if (lower.StartsWith("button:", StringComparison.CurrentCultureIgnoreCase))
         {
            // The mode is set before the field count is checked. A malformed button string
            // therefore leaves joystick mode with no event, and GenerateDataString returns "".
            Mode = MappingMode.MappingMode_Joystick;

            //MappingMode_Joystick
            String[] parts = Data.Substring(7).Split(',');

            if (parts.Length == 4)
            {
               Guid theGuid = Guid.Empty;
               int theID = -1;
               try
               {
                  Guid.TryParse(parts[2], out theGuid);
                  // An unparsable ID becomes -1, meaning no button, so HasEvent stays false.
                  if (!int.TryParse(parts[3], out theID)) { theID = -1; }

                  JoystickName = parts[0].Replace("VK_COMMA", ",");
                  ButtonName = parts[1].Replace("VK_COMMA", ",");
                  InstanceGuid = theGuid;
                  ButtonID = theID;
               }
               catch
               {
                  //welp, try something else.
               }
            }
         }
         else
         if (lower.StartsWith("key:", StringComparison.CurrentCultureIgnoreCase))
         {
            Mode = MappingMode.MappingMode_Keys;

            //MappingMode_Keys
            String[] parts = Data.Substring(4).Split('+');

            // Names not found in StringToKeyMap are skipped. AddKey enforces the key limit, so
            // surplus names are dropped; "key:Ctrl+A+B" keeps only as many keys as CanAcceptKeys
            // allows.
            foreach (String sz in parts)
            {
               if (InputMappingSystem.StringToKeyMap.ContainsKey(sz))
               {
                  AddKey(InputMappingSystem.StringToKeyMap[sz]);
               }
            }
         }
      }

      /// <summary>
      /// Generate an output string (readable by the input load function).
      /// </summary>
      /// <returns>ini-savable formatted string</returns>
      public String GenerateDataString()
      {
         if (HasEvent() || HasKeys())
         {
            if (Mode == MappingMode.MappingMode_Keys)
            {
               return "key:" + GenerateVKeyString();
            }
            else
            if (Mode == MappingMode.MappingMode_Joystick)
            {
               // Format is "button:joystick,button,{guid},id", with commas in names escaped as
               // VK_COMMA.
               return "button:" + JoystickName.Replace(",", "VK_COMMA") + "," + ButtonName.Replace(",", "VK_COMMA") + "," + InstanceGuid.ToString("B")+ "," + ButtonID.ToString();
            }
         }
         return "";
      }

      /// <summary>
      /// Generate a string for display in the interface (non-save-able).
      /// </summary>
      /// <returns>Text to display</returns>
      public String GenerateHumanReadableString()
      {
         if (HasEvent() || HasKeys())
         {
            if (Mode == MappingMode.MappingMode_Keys)
            {
               return GenerateHumanReadableKeyString();
            }
            else
            if (Mode == MappingMode.MappingMode_Joystick)
            {
               return JoystickName + ", " + ButtonName;
            }
         }
         return "";
      }

      /// <summary>
      /// Clear all data.
      /// </summary>
      public void Clear()
      {
         Keys.Clear();
         InstanceGuid = Guid.Empty;
         JoystickName = "";
         ButtonName = "";
         ButtonID = -1;
         Mode = MappingMode.MappingMode_Indeterminate;
         cmod = false;
         amod = false;
         smod = false;
         bmod = false;
         brmod = false;
      }

      /// <summary>
      /// Is the instance capable of accepting joystick events? (We can only map one event per instance. Not this one? Build your own!)
      /// </summary>
      /// <returns>True if available to map</returns>
      public Boolean CanAcceptEvent()
      {
         if (Mode == MappingMode.MappingMode_Keys)
         {
            return false;
         }

         // The slot is open while either the Guid or the button ID is unset. Once both are set, no
         // other event is accepted until Clear.
         if (InstanceGuid == Guid.Empty || ButtonID == -1)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Return the button ID (none if no button assigned)
      /// </summary>
      /// <returns>Button ID (-1 for none)</returns>
      public int GetButtonID()
      {
         return ButtonID;
      }

      /// <summary>
      /// Add a joystick event to the instance (if there is not already an event to map).
      /// </summary>
      /// <param name="InstanceGUID">GUID of the joystick the event came from (InstanceGuid in DirectInput)</param>
      /// <param name="ButtonId">ID of the button that was pressed</param>
      /// <param name="Joystickname">Name of the joystick the event came from (ProductName)</param>
      /// <param name="Buttonname">Name of the button that was pressed</param>
      /// <returns>True is event can be added</returns>
      public Boolean AddEvent(Guid InstanceGUID, int ButtonId, String Joystickname, String Buttonname)
      {
         if (CanAcceptEvent())
         {
            // Re-sending the same device and button returns false and changes nothing.
            if (InstanceGuid != InstanceGUID || ButtonID != ButtonId)
            {
               InstanceGuid = InstanceGUID;
               ButtonID = ButtonId;
               JoystickName = Joystickname;
               ButtonName = Buttonname;
               Mode = MappingMode.MappingMode_Joystick;
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Does the instance contain a joystick event trigger?
      /// </summary>
      /// <returns>True if event is present</returns>
      public Boolean HasEvent()
      {
         if (InstanceGuid != Guid.Empty && ButtonID != -1)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Can accept more keys? It depends if the first stored key was a modifier or not.
      /// </summary>
      /// <returns>True if allowable</returns>
      private Boolean CanAcceptKeys()
      {
         if (Mode == MappingMode.MappingMode_Joystick)
         {
            return false;
         }

         // The limit depends on the keys already stored, not the order they arrived: with any
         // Shift or Ctrl key present the cap is three, otherwise two. Alt does not raise the cap.
         // After "A" and "B" the set is full, so Ctrl can no longer be added.
         if (Keys.ContainsKey(Key.LeftShift) || Keys.ContainsKey(Key.RightShift) || Keys.ContainsKey(Key.LeftCtrl) || Keys.ContainsKey(Key.RightCtrl))
         {
            if (Keys.Count < 3)
            {
               return true;
            }
         }
         else
         {
            if (Keys.Count < 2)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Get the dictionary of keys (used when executing an event from the "GetAction()" function)
      /// </summary>
      /// <returns>Dictionary of keys that represent this object's key mapping (or empty if there is none)</returns>
      public Dictionary<System.Windows.Input.Key, Boolean> GetKeys()
      {
         // This returns the internal dictionary itself, so a caller's changes alter this mapping.
         return Keys;
      }

      /// <summary>
      /// Generate a vkey string based on key dictionary. Mode must be keys or the string will be empty.
      /// </summary>
      private String GenerateVKeyString()
      {
         if (Mode != MappingMode.MappingMode_Keys)
         {
            return "";
         }

         String ret = "";
         // Keys are joined in the dictionary's enumeration order, not sorted.
         foreach (var key in Keys)
         {
            if (ret != "")
            {
               ret += "+";
            }
            // The indexer throws for an unknown key. AddKey stores only keys present in
            // KeyToStringMap, so this lookup holds while that map is unchanged.
            ret += InputMappingSystem.KeyToStringMap[key.Key];
         }
         return ret;
      }

      /// <summary>
      /// Get a human readable version of the key data (use KeyToStringMap for conversion).
      /// </summary>
      /// <returns>String for display / human read</returns>
      private String GenerateHumanReadableKeyString()
      {
         if (Mode != MappingMode.MappingMode_Keys)
         {
            return "";
         }
         return InputMappingSystem.ConvertVKeyToHumanReadableKey(GenerateVKeyString());
      }

      /// <summary>
      /// Add a key to the instance (if conditions to store a new key exist).
      /// </summary>
      /// <param name="e">Key to add to dictionary</param>
      /// <returns>True if key added</returns>
      public Boolean AddKey(Key e)
      {
         if (InputMappingSystem.KeyToStringMap.ContainsKey(e) && CanAcceptKeys() && !Keys.ContainsKey(e))
         {
            // The value is always true; the dictionary is used as a set of keys.
            Keys[e] = true;
            Mode = MappingMode.MappingMode_Keys;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Check if any body key mapping is assigned.
      /// </summary>
      /// <returns>True if keys are stored</returns>
      public Boolean HasKeys()
      {
         return Keys.Count > 0;
      }
   }
}
