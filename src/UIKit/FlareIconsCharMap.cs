/*
 * Maps patch and timeline commands to single-character strings, grouped in two nested static
 * classes. The fields are public static and not readonly, so any code can reassign them at run
 * time. No character is used twice across the two classes, and a toggle gets separate On and Off
 * characters, so a new entry must take a character that neither class uses yet.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit {

  [ComVisible(false)]
  public static class FlareIconsCharMap {

    /// <summary>
    /// Patch takes '!' to '&amp;' and '2' to '8'; Timeline fills the characters in between.
    /// </summary>
    public static class Patch {
      public static string Move = "!";
      public static string Link = "\"";
      public static string LinkReplace = "#";
      
      public static string SmartLink = "$";
      public static string LinkBatch = "%";
      public static string CutLink = "&";
      
      /// <summary>
      /// The On and Off states sit on adjacent characters, e.g. '2' then '3'.
      /// </summary>
      public static string ToggleLockEdit_On = "2";
      public static string ToggleLockEdit_Off = "3";
      
      public static string ToggleGridVisibility_On = "4";
      public static string ToggleGridVisibility_Off = "5";
      
      public static string ToggleTimings = "6";
      public static string ToggleBoundedTimings = "7";
      public static string CenterToSelectionCommand = "8";
    }

    /// <summary>
    /// Timeline takes the single quote through '1' and '9' through 'C', which leaves no overlap
    /// with Patch.
    /// </summary>
    public static class Timeline {
      public static string Play = "'";
      public static string Pause = "(";
      public static string Stop = ")";
      public static string Loop = "*";
      public static string PreviousRuler = "+";
      public static string NextRuler = ",";
      public static string MoveInTime = "-";
      public static string CopyInTime = ".";
      public static string Duplicate = "/";
      public static string ChildKey = "0";
      public static string MoveValue = "1";
      public static string ToggleValueEdit_On = "9";
      public static string ToggleValueEdit_Off = ":";
      public static string ToggleTimeEdit_On = ";";
      public static string ToggleTimeEdit_Off = "<";
      public static string ToggleQuantizeTime = "=";
      public static string ToggleQuantizeValue = ">";
      public static string ToggleAutoSmooth = "?";
      public static string ToggleBreakTangent = "@";
      public static string ToggleHandleLength = "A";
      public static string ToggleHandleTangent = "B";
      public static string ToggleHandleLengthAndTangent = "C";
    }
  }
}
