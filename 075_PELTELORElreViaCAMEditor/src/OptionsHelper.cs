/*
 * Keeps graph window settings as named values in one option subkey under the profile root. The
 * four Show flags read as true unless a bool value is stored, and the four heights read as 0
 * unless an int value is stored. Each setter writes its value unchanged. Every access goes through
 * OptionKey, which calls CreateSubKey on each get, so no key object is held between calls.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.CAMEditor
{
 abstract class OptionsHelper
 {
  #region Constants

  private static readonly string GRAPHWINDOW_SHOWPOSITION = "GraphWindow_ShowPosition";
  private static readonly string GRAPHWINDOW_SHOWVELOCITY = "GraphWindow_Showvelocity";
  private static readonly string GRAPHWINDOW_SHOWACCELERATION = "GraphWindow_ShowAcceleration";
  private static readonly string GRAPHWINDOW_SHOWJERK = "GraphWindow_ShowJerk";
  private static readonly string GRAPHWINDOW_POSITIONHEIGHT = "GraphWindow_PositionHeight";
  private static readonly string GRAPHWINDOW_VELOCITYHEIGHT = "GraphWindow_VelocityHeight";
  private static readonly string GRAPHWINDOW_ACCELERATIONHEIGHT = "GraphWindow_AccelerationHeight";
  private static readonly string GRAPHWINDOW_JERKHEIGHT = "GraphWindow_JerkHeight";

  /// <summary>
  /// All eight value names live under this one subkey. Changing it puts earlier stored values out
  /// of reach of these properties.
  /// </summary>
  private static readonly string SUB_KEY = "{74D854E3-2496-455f-AC0C-718F49D11C00}";

  #endregion

  static public bool ShowPosition
  {
   get
   {
    // A value of another type counts as absent, so the flag then reads true, just as when nothing
    // is stored.
    return !OptionKey.HasValue(GRAPHWINDOW_SHOWPOSITION, typeof(bool)) || (bool)OptionKey[GRAPHWINDOW_SHOWPOSITION];
   }
   set
   {
    OptionKey[GRAPHWINDOW_SHOWPOSITION] = value;
   }
  }

  static public bool ShowVelocity
  {
   get
   {
    return !OptionKey.HasValue(GRAPHWINDOW_SHOWVELOCITY, typeof(bool)) || (bool)OptionKey[GRAPHWINDOW_SHOWVELOCITY];
   }
   set
   {
    OptionKey[GRAPHWINDOW_SHOWVELOCITY] = value;
   }
  }

  static public bool ShowAcceleration
  {
   get
   {
    return !OptionKey.HasValue(GRAPHWINDOW_SHOWACCELERATION, typeof(bool)) || (bool)OptionKey[GRAPHWINDOW_SHOWACCELERATION];
   }
   set
   {
    OptionKey[GRAPHWINDOW_SHOWACCELERATION] = value;
   }
  }

  static public bool ShowJerk
  {
   get
   {
    return !OptionKey.HasValue(GRAPHWINDOW_SHOWJERK, typeof(bool)) || (bool)OptionKey[GRAPHWINDOW_SHOWJERK];
   }
   set
   {
    OptionKey[GRAPHWINDOW_SHOWJERK] = value;
   }
  }

  static public int PositionHeight
  {
   get
   {
    // A missing or non-int value yields 0 and no error, so callers must treat 0 as unset.
    if (OptionKey.HasValue(GRAPHWINDOW_POSITIONHEIGHT, typeof(int)))
     return (int)OptionKey[GRAPHWINDOW_POSITIONHEIGHT];
    return 0;
   }
   set
   {
    OptionKey[GRAPHWINDOW_POSITIONHEIGHT] = value;
   }
  }

  static public int VelocityHeight
  {
   get
   {
    if (OptionKey.HasValue(GRAPHWINDOW_VELOCITYHEIGHT, typeof(int)))
     return (int)OptionKey[GRAPHWINDOW_VELOCITYHEIGHT];
    return 0;
   }
   set
   {
    OptionKey[GRAPHWINDOW_VELOCITYHEIGHT] = value;
   }
  }

  static public int AccelerationHeight
  {
   get
   {
    if (OptionKey.HasValue(GRAPHWINDOW_ACCELERATIONHEIGHT, typeof(int)))
     return (int)OptionKey[GRAPHWINDOW_ACCELERATIONHEIGHT];
    return 0;
   }
   set
   {
    OptionKey[GRAPHWINDOW_ACCELERATIONHEIGHT] = value;
   }
  }

  static public int JerkHeight
  {
   get
   {
    if (OptionKey.HasValue(GRAPHWINDOW_JERKHEIGHT, typeof(int)))
     return (int)OptionKey[GRAPHWINDOW_JERKHEIGHT];
    return 0;
   }
   set
   {
    OptionKey[GRAPHWINDOW_JERKHEIGHT] = value;
   }
  }

  static private IOptionKey OptionKey
  {
   get
   {
    // The same call serves reads and writes, and every property resolves the key again on each
    // access.
    return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Profile).CreateSubKey(SUB_KEY);
   }
  }
 }
}
