using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace DRADEREX
{
   /// <summary>
   /// Key / Button event mapper.
   /// </summary>
   class KeyButtonMappingInstance2
   {
      private enum MappingMode
      {
         MappingMode_Indeterminate,
         MappingMode_Keys,
         MappingMode_Joystick
      }

      private MappingMode Mode;
      
      private String JoystickName;
      private String ButtonName;
      private String Button2Name;
      private String POVName;

      private Guid InstanceGuid;
      private int ButtonID;
      private int Button2ID;
      private int POVID;
      /// <summary>
      /// This is the value stored with a POV mapping, -1 when unset, and it is written as the fifth
      /// "pov:" field. The parameter of LoadFromDataString has the same name and hides this field.
      /// </summary>
      private int Data;
      public Boolean cmod;
      public Boolean amod;
      public Boolean smod;
      public Boolean bmod;
      public Boolean brmod;
      public Boolean multi_b;

      private Dictionary<Key, Boolean> Keys;

      /// <summary>
      /// Generic constructor. just clear data.
      /// </summary>
      public KeyButtonMappingInstance2()
      {
         Mode = MappingMode.MappingMode_Indeterminate;
         Keys = new Dictionary<Key, bool>();
         Clear();
      }

      /// <summary>
      /// Parse an input string (gotten from the ini file load) into the appropriate storage pieces for INI.
      /// </summary>
      /// <param name="Data">Input string from ini</param>
      public void LoadFromINIString(String Data)
      {
         Clear();

         if (Data == "")
         {
            return;
         }

         // INI strings carry no prefix; the whole string is key names joined by '+'. The mode
         // becomes Keys even if no name is recognised.
         Mode = MappingMode.MappingMode_Keys;

         //MappingMode_Keys
         String[] parts = Data.Split('+');

         foreach (String sz in parts)
         {
            if (InputMappingSystem2.StringToKeyMap.ContainsKey(sz))
            {
               AddKey(InputMappingSystem2.StringToKeyMap[sz]);
            }
         }
      }

      /// <summary>
      /// Parse an input string (gotten from the profile load) into the appropriate storage pieces for profiles.
      /// </summary>
      /// <param name="Data">Input string from profile</param>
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

         // The POV form has five fields: joystick, POV name, {guid}, POV ID, data.
         if (lower.StartsWith("pov:", StringComparison.CurrentCultureIgnoreCase))
         {
            Mode = MappingMode.MappingMode_Joystick;

            //MappingMode_Joystick
            String[] parts = Data.Substring(4).Split(',');

            if (parts.Length == 5)
            {
               Guid theGuid = Guid.Empty;
               int theID = -1;
               try
               {
                  Guid.TryParse(parts[2], out theGuid);
                  if (!int.TryParse(parts[3], out theID)) { theID = -1; }

                  JoystickName = parts[0].Replace("VK_COMMA", ",");
                  POVName = parts[1].Replace("VK_COMMA", ",");
                  InstanceGuid = theGuid;
                  POVID = theID;
                  // "this." is needed because the parameter Data hides the field. A failed parse
                  // sets the field to 0.
                  int.TryParse(parts[4], out this.Data);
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

            foreach (String sz in parts)
            {
               if (InputMappingSystem2.StringToKeyMap.ContainsKey(sz))
               {
                  AddKey(InputMappingSystem2.StringToKeyMap[sz]);
               }
            }
         }
      }

      /// <summary>
      /// Generate an output string (readable by the profile input load function).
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
               // When both are set, the button form takes priority over the POV form.
               if (ButtonName != "" && ButtonID != -1)
               {
                  return "button:" + JoystickName.Replace(",", "VK_COMMA") + "," + ButtonName.Replace(",", "VK_COMMA") + "," + InstanceGuid.ToString("B") + "," + ButtonID.ToString();
               }

               if (POVName != "" && POVID != -1)
               {
                  return "pov:" + JoystickName.Replace(",", "VK_COMMA") + "," + POVName.Replace(",", "VK_COMMA") + "," + InstanceGuid.ToString("B") + "," + POVID.ToString() + "," + Data.ToString();
               }
            }
         }
         return "";
      }

      /// <summary>
      /// Generate an ini output string.
      /// </summary>
      /// <returns>ini-savable formatted string</returns>
      public String GenerateINIString()
      {
         if (HasEvent() || HasKeys())
         {
            if (Mode == MappingMode.MappingMode_Keys)
            {
               // Unlike GenerateDataString, keys are written without the "key:" prefix, matching
               // what LoadFromINIString reads.
               return GenerateVKeyString();
            }
            else
            if (Mode == MappingMode.MappingMode_Joystick)
            {
               if (ButtonName != "" && ButtonID != -1)
               {
                  return "button:" + JoystickName.Replace(",", "VK_COMMA") + "," + ButtonName.Replace(",", "VK_COMMA") + "," + InstanceGuid.ToString("B") + "," + ButtonID.ToString();
               }

               if (POVName != "" && POVID != -1)
               {
                  return "pov:" + JoystickName.Replace(",", "VK_COMMA") + "," + POVName.Replace(",", "VK_COMMA") + "," + InstanceGuid.ToString("B") + "," + POVID.ToString() + "," + Data.ToString();
               }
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
            // An undetermined mode is resolved from the stored content, and an event wins over
            // keys because it is tested second. Displaying the mapping can therefore change Mode.
            if (Mode == MappingMode.MappingMode_Indeterminate)
            {
               if (HasKeys())
               {
                  Mode = MappingMode.MappingMode_Keys;
               }

               if (HasEvent())
               {
                  Mode = MappingMode.MappingMode_Joystick;
               }
            }

            if (Mode == MappingMode.MappingMode_Keys)
            {
               return GenerateHumanReadableKeyString();
            }
            else
            if (Mode == MappingMode.MappingMode_Joystick)
            {
               if (!HasEvent())
               {
                  // Reached when keys are stored but the mode is joystick, for example after
                  // CopyJ.
                  return "UNMAPPED";
               }

               if (ButtonName != "" && ButtonID != -1)
               {
                  if (!multi_b)
                  {
                     return JoystickName + ", " + ButtonName;
                  }
                  else
                  {
                     // With multi_b the second button's name follows a '|'.
                     return JoystickName + ", " + ButtonName + "|" + Button2Name;
                  }
               }

               if (POVName != "" && POVID != -1)
               {
                  return JoystickName + ", " + POVName + ":" + Data.ToString();
               }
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
         Button2Name = "";
         Button2ID = -1;
         // Throughout, -1 means unset for IDs and for Data.
         POVID = -1;
         Data = -1;
         POVName = "";
         cmod = false;
         amod = false;
         smod = false;
         bmod = false;
         brmod = false;
         multi_b = false;
         Mode = MappingMode.MappingMode_Indeterminate;
      }

      /// <summary>
      /// Copy Joystick based setting from one object to this one, overwriting this one's settings.
      /// </summary>
      /// <param name="source">Object to copy from</param>
      public void CopyJ(KeyButtonMappingInstance2 source)
      {
         // Keys are left in place, but Mode is forced to joystick, so saving writes the joystick
         // form and ignores them.
         JoystickName = source.JoystickName;
         ButtonName = source.ButtonName;
         Button2Name = source.Button2Name;
         POVName = source.POVName;
         InstanceGuid = source.InstanceGuid;
         ButtonID = source.ButtonID;
         Button2ID = source.Button2ID;
         POVID = source.POVID;
         Data = source.Data;
         cmod = source.cmod;
         amod = source.amod;
         smod = source.smod;
         bmod = source.bmod;
         brmod = source.brmod;
         multi_b = source.multi_b;
         Mode = MappingMode.MappingMode_Joystick;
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

         // The slot is open when there is no device, when neither a button nor a POV is set, or
         // when multi_b is on and the second button is still missing.
         if (InstanceGuid == Guid.Empty || (ButtonID == -1 && POVID == -1) || (Button2ID == -1 && multi_b))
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
      public int GetButton2ID()
      {
         return Button2ID;
      }
      public int GetPOVID()
      {
         return POVID;
      }
      /// <summary>
      /// The unset value -1 comes back as 4294967295.
      /// </summary>
      public uint GetData()
      {
         return (uint)Data;
      }

      public Guid GetGuid()
      {
         return InstanceGuid;
      }

      /// <summary>
      /// Add a joystick event to the instance (if there is not already an event to map).
      /// </summary>
      /// <param name="InstanceGUID">GUID of the joystick the event came from (InstanceGuid in DirectInput)</param>
      /// <param name="ButtonId">ID of the button that was pressed</param>
      /// <param name="povid">ID of the POV that was used</param>
      /// <param name="Joystickname">Name of the joystick the event came from (ProductName)</param>
      /// <param name="Objectname">Name of the button that was pressed</param>
      /// <returns>True is event can be added</returns>
      public Boolean AddEvent(Guid InstanceGUID, int ButtonId, int povid, String Joystickname, String Objectname, int data)
      {
         if (CanAcceptEvent())
         {
            // An event identical to the stored one returns false. With multi_b, a match with
            // Button2ID also counts as a change.
            if (InstanceGuid != InstanceGUID || ButtonID != ButtonId || (Button2ID != ButtonId && multi_b) || POVID != povid)
            {
               InstanceGuid = InstanceGUID;
               JoystickName = Joystickname;
               if (ButtonId != -1)
               {
                  // When a second button is already stored, the first is released so the block
                  // below starts a fresh pair and clears the second.
                  if (Button2ID != -1)
                  {
                     ButtonID = -1;
                  }
                  // This step must run before the ButtonID == -1 step. If it ran after, the button
                  // just stored as first would immediately be copied into the second slot too.
                  // With multi_b, the first press fills ButtonID and the next fills Button2ID.
                  if (Button2ID == -1 && multi_b && ButtonID != -1)
                  {
                     Button2ID = ButtonId;
                     Button2Name = Objectname;
                  }

                  // This runs both for a new mapping and after the reset above; it always clears
                  // the second button.
                  if (ButtonID == -1)
                  {
                     ButtonID = ButtonId;
                     ButtonName = Objectname;
                     Button2ID = -1;
                     Button2Name = "";
                  }

               }
               else if (povid != -1)
               {
                  POVID = povid;
                  POVName = Objectname;
                  Data = data;
               }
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
         if (InstanceGuid != Guid.Empty)
         {
            if (ButtonID != -1 || POVID != -1)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Copy Key based settings from one object to this one, overwriting this one's settings.
      /// </summary>
      /// <param name="source">Object to copy from</param>
      public void CopyK(KeyButtonMappingInstance2 source)
      {
         // The joystick fields are kept, but Mode is forced to Keys, so they are no longer saved
         // or shown.
         Keys.Clear();
         foreach (KeyValuePair<Key, Boolean> key in source.Keys)
         {
            Keys[key.Key] = source.Keys[key.Key];
         }

         Mode = MappingMode.MappingMode_Keys;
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
      public Dictionary<Key, Boolean> GetKeys()
      {
         return Keys;
      }

      /// <summary>
      /// Generate a vkey string based on key dictionary. Mode must be keys or the string will be empty.
      /// </summary>
      /// <returns>String to save to INI file</returns>
      private String GenerateVKeyString()
      {
         if (Mode != MappingMode.MappingMode_Keys)
         {
            return "";
         }

         String ret = "";
         String plainKeys = "";
         String ctrl = "";
         String alt = "";
         String shift = "";
         foreach (var key in Keys)
         {
            // Output order is normalised to Ctrl, Alt, Shift, then other keys in dictionary order,
            // so stored A plus LeftShift gives "Shift+A". Two keys that map to the same modifier
            // name appear once.
            if (InputMappingSystem2.KeyToStringMap[key.Key] == "Ctrl")
            {
               ctrl = InputMappingSystem2.KeyToStringMap[key.Key];
            } else if (InputMappingSystem2.KeyToStringMap[key.Key] == "Alt")
            {
               alt = InputMappingSystem2.KeyToStringMap[key.Key];
            } 
            else if (InputMappingSystem2.KeyToStringMap[key.Key] == "Shift")
            {
               shift = InputMappingSystem2.KeyToStringMap[key.Key];
            }
            else
            {
               plainKeys += (plainKeys != "" ? "+" : "") + InputMappingSystem2.KeyToStringMap[key.Key];
            }
         }
         if (ctrl != "") { ret = ctrl; ret += "+";  }
         if (alt != "") { ret += alt; ret += "+";  }
         if (shift != "") { ret += shift; ret += "+";  }
         ret = ret + plainKeys;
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

         // Reached only when an event exists but the mode is Keys; GenerateHumanReadableString
         // calls this only when keys or an event are present.
         if (!HasKeys())
         {
            return "UNMAPPED";
         }

         return InputMappingSystem2.ConvertVKeyToHumanReadableKey(GenerateVKeyString());
      }

      /// <summary>
      /// Add a key to the instance (if conditions to store a new key exist).
      /// </summary>
      /// <param name="e">Key to add to dictionary</param>
      /// <returns>True if key added</returns>
      public Boolean AddKey(Key e)
      {
         if (InputMappingSystem2.KeyToStringMap.ContainsKey(e) && CanAcceptKeys() && !Keys.ContainsKey(e))
         {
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
