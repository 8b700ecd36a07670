using System;
using System.Linq;

namespace DRADEREX
{
   /// <summary>
   /// Axis event mapping object.
   /// </summary>
   class AxisMappingInstance
   {
      public Boolean Reverse;

      private String JoystickName;

      private Guid InstanceGuid;

      private String AxisFriendlyName;

      private String AxisName;
      
      /// <summary>
      /// Generic constructor. Set data as default.
      /// </summary>
      public AxisMappingInstance()
      {
         Clear();
      }

      /// <summary>
      /// Generate a data string from our dumb little data formats.
      /// </summary>
      public String GenerateDataString()
      {
         if (HasAxis())
         {
            // Commas inside names are written as VK_COMMA so that the loader's split on ',' gives
            // exactly four fields. The "B" GUID format uses braces and hyphens, never commas.
            // Reverse is stored as a '^' before the axis name, e.g. "axis:Stick,X
            // Axis,{guid},^XAxis".
            return "axis:" + JoystickName.Replace(",", "VK_COMMA") + "," + AxisFriendlyName.Replace(",", "VK_COMMA") + "," + InstanceGuid.ToString("B") + "," + (Reverse?"^":"") + AxisName;
         }
         else
         {
            return "";
         }
      }

      /// <summary>
      /// Generate a human readable version of our instance's data.
      /// </summary>
      public String GenerateHumanReadableString()
      {
         if (HasAxis())
         {
            return JoystickName + ", " + AxisFriendlyName + (Reverse?" (Reverse)":"");
         }
         else 
         {
            return "";
         }
      }

      /// <summary>
      /// Get the ID based on the Axis Name (used to find the data element in the joystick system's contiguous buffer).
      /// </summary>
      public Int16 GetAxis()
      {
         // Any name not listed below returns 0, including the empty name left by Clear. The match
         // is exact and case-sensitive.
         Int16 ret = 0;
         switch (AxisName)
         {
            case "RxAxis":
               ret = 1;
               break;
            case "RyAxis":
               ret = 2;
               break;
            case "RzAxis":
               ret = 3;
               break;
            case "XAxis":
               ret = 4;
               break;
            case "YAxis":
               ret = 5;
               break;
            case "ZAxis":
               ret = 6;
               break;
            case "slider":
               ret = 7;
               break;

         }
         return ret;
      }

      /// <summary>
      /// Reverse property.
      /// </summary>
      public Boolean GetReverse()
      {
         return Reverse;
      }

      public Guid GetGuid()
      {
         return InstanceGuid;
      }

      /// <summary>
      /// Get "Slider" or "Axis" from the text AxisFriendlyName (already enforced by accepting event)
      /// </summary>
      public String GetAxisName()
      {
         return AxisName;
      }

      /// <summary>
      /// Parse an input string (gotten from the ini file load) into the appropriate storage pieces.
      /// </summary>
      /// <param name="Data">INI string</param>
      public void LoadFromDataString(String Data)
      {
         // Clearing first means an empty or malformed string leaves a default mapping rather than
         // leftover values.
         Clear();

         if (Data == "")
         {
            return;
         }

         // The prefix test ignores case, and Substring(5) drops exactly the five characters of
         // "axis:".
         if (Data.StartsWith("axis:", StringComparison.CurrentCultureIgnoreCase))
         {
            String[] parts = Data.Substring(5).Split(',');

            // Any other field count leaves the instance in its cleared state without raising an
            // error.
            if (parts.Length == 4)
            {
               Guid theGuid = Guid.Empty;
               try
               {
                  // If parsing fails, theGuid ends up as Guid.Empty, so HasAxis reports false even
                  // though the name fields are filled in.
                  Guid.TryParse(parts[2], out theGuid);

                  JoystickName = parts[0].Replace("VK_COMMA", ",");
                  AxisFriendlyName = parts[1].Replace("VK_COMMA", ",");
                  InstanceGuid = theGuid;


                  // A leading '^' sets Reverse and is removed from the stored name, so "^ZAxis"
                  // gives AxisName "ZAxis" with Reverse true.
                  if (parts[3].StartsWith("^",StringComparison.CurrentCultureIgnoreCase))
                  {
                     AxisName = parts[3].Substring(1);
                     Reverse = true;
                  }
                  else
                  {
                     AxisName = parts[3];
                     Reverse = false;
                  }
               }
               catch
               {
                  return;
               }
            }
         }
      }

      /// <summary>
      /// Clear all the storage and settle down to a default set (including none wanting to reverse).
      /// </summary>
      public void Clear()
      {
         JoystickName = "";
         Reverse = false;
         AxisName = "";
         AxisFriendlyName = "";
         InstanceGuid = Guid.Empty;
      }

      /// <summary>
      /// Is this Axis instance able to accept an Axis mapping below?
      /// </summary>
      public Boolean CanAcceptAxis()
      {
         // The slot stays open while any name field is empty. The Guid is not checked here, so
         // after one complete AddAxis, later calls return false until Clear.
         if (JoystickName == "" || AxisFriendlyName == "" || AxisName == "")
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Does the instance contain mapping data?
      /// </summary>
      public Boolean HasAxis()
      {
         // A mapping counts as present only when both the Guid and the axis name are set. The
         // display names are not required.
         if (InstanceGuid == Guid.Empty || AxisName == "")
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Catch an USB DX input and force it on this instance (if it can fit).
      /// </summary>
      /// <param name="InstanceGUID">Guid from DirectX event</param>
      /// <param name="Axisname">Axis name ("Slider" or "Axis")</param>
      /// <param name="Joystickname">Joystick Instance Name (ProductName)</param>
      /// <param name="Axisfriendlyname">The fancy name from dinput (ObjectInstance.Name)</param>
      /// <returns>True if able to set the mapping</returns>
      public Boolean AddAxis(Guid InstanceGUID, String Axisname, String Joystickname, String Axisfriendlyname)
      {
         if (CanAcceptAxis())
         {
            InstanceGuid = InstanceGUID;
            AxisName = Axisname;
            JoystickName = Joystickname;
            AxisFriendlyName = Axisfriendlyname;
            return true;
         }
         return false;
      }
      
      /// <summary>
      /// Copy information from another AxisMappingInstance object instance.
      /// </summary>
      /// <param name="source">Other AxisMappingInstance object</param>
      public void Copy(AxisMappingInstance source)
      {
         Reverse = source.Reverse;
         JoystickName = source.JoystickName;
         InstanceGuid = source.InstanceGuid;
         AxisFriendlyName = source.AxisFriendlyName;
         AxisName = source.AxisName;
      }
   }
}
