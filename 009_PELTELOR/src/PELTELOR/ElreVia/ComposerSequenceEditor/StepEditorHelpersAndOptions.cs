/*
 * Holds the helpers and display options used by the step sequence editor. ParamValue and Msg are
 * read-only holders that implement Composer interfaces. MDH searches declaration entries for
 * sections and definitions, matching name and target case-insensitively. GenH walks module
 * instance trees and derives GVL names and home locations from them. MSEConstantOptions reads and
 * writes the display settings under one user option subkey, and its getters store a default the
 * first time a value is missing. MSECellConstants copies those settings into static fields, which
 * keep their initial empty values until ReLoadCellConstants runs; Dispose(true) releases the fonts
 * it holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
// == ParamValue.cs ==
internal class ParamValue : PELTELOR.ElreVia.Composer.IParamValue
{
    /// <summary>
    /// Stores both strings exactly as given, with no null check, so Value returns the literal text
    /// unchanged.
    /// </summary>
    public ParamValue(string stDeclId, string stLiteral)
    {
        this.m_stDeclId = stDeclId;
        this.m_stLiteral = stLiteral;
    }
    public string DeclId
    {
        get { return this.m_stDeclId; }
    }
    public string Value
    {
        get { return this.m_stLiteral; }
    }
    private string m_stDeclId;
    private string m_stLiteral;
}

// == Msg.cs ==
public class Msg : PELTELOR.ElreVia.Composer.IMsg
{
    /// <summary>
    /// Keeps the severity, text and position as passed in; there are no setters, so a message does
    /// not change after it is built.
    /// </summary>
    public Msg(PELTELOR.ElreVia.Composer.ELogSeverity sev, string stMsg, PELTELOR.ElreVia.Composer.ISourcePos pos)
    {
        this.m_severity = sev;
        this.m_stMsg = stMsg;
        this.m_pos = pos;
    }
    public PELTELOR.ElreVia.Composer.ELogSeverity Severity
    {
        get { return this.m_severity; }
    }
    public string Message
    {
        get { return this.m_stMsg; }
    }
    public PELTELOR.ElreVia.Composer.ISourcePos Position
    {
        get { return this.m_pos; }
    }
    private PELTELOR.ElreVia.Composer.ELogSeverity m_severity;
    private string m_stMsg;
    private PELTELOR.ElreVia.Composer.ISourcePos m_pos;
}

// == Common.cs ==
public static class Common
{
    /// <summary>
    /// Reads the engine's primary project on every call and caches nothing, so callers always see
    /// the project that is current at that moment.
    /// </summary>
    public static PELTELOR.ElreVia.Core.IProject PrimaryProject()
    {
        return PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject;
    }
}

// == MDH.cs ==
public static class MDH
{
    /// <summary>
    /// Follows the Imports chain recursively until it reaches a declaration whose ImplementedBy is
    /// set. For example, if A imports B and B is implemented by F, the call on A recurses once and
    /// returns F. If the chain reaches a null Imports, the next call reads ImplementedBy on null
    /// and throws NullReferenceException.
    /// </summary>
    public static PELTELOR.ElreVia.Composer.IDecl GetFB(PELTELOR.ElreVia.Composer.IMDecl mdcl)
    {
        if (mdcl.ImplementedBy != null)
        {
            return mdcl.ImplementedBy;
        }
        else
        {
            return GetFB(mdcl.Imports);
        }
    }
    private static PELTELOR.ElreVia.Utilities.Pair<string, string> NameTargetPair(PELTELOR.ElreVia.Composer.ISec s)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Pair(s.SecSyn.Name, s.SecSyn.Target);
    }
    public static bool HasModifier(PELTELOR.ElreVia.Composer.IEntrySyn syn, params string[] mods)
    {
        return HasModifier(syn.Modifiers, mods);
    }
    /// <summary>
    /// Compares each modifier with each requested name using StrEqCI, so case does not matter. For
    /// example, modifiers {"hide"} tested against "UPDATE", "HIDE" gives true.
    /// </summary>
    public static bool HasModifier(IEnumerable<string> modifiers, params string[] mods)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Exists(modifiers, (string st) => PELTELOR.ElreVia.Utilities.Fun.Exists(mods, (string stMod) => GenH.StrEqCI(stMod, st)));
    }
    public static bool HasUpdateOrHide(PELTELOR.ElreVia.Composer.IEntrySyn syn)
    {
        return HasUpdateOrHide(syn.Modifiers);
    }
    /// <summary>
    /// Treats a syntax entry as carrying UPDATE or HIDE when either word appears among its
    /// modifiers, in any case.
    /// </summary>
    public static bool HasUpdateOrHide(IEnumerable<string> modifiers)
    {
        return HasModifier(modifiers, "UPDATE", "HIDE");
    }
    /// <summary>
    /// For an IIECPointerType it returns Base. For any other type, or for null, it returns null
    /// rather than t, so callers must not expect a non-pointer type to pass through unchanged.
    /// </summary>
    public static PELTELOR.ElreVia.Composer.IIECType DeRef(PELTELOR.ElreVia.Composer.IIECType t)
    {
        PELTELOR.ElreVia.Composer.IIECPointerType ptr = (t as PELTELOR.ElreVia.Composer.IIECPointerType);
        return (ptr != null) ? ptr.Base : null;
    }
    /// <summary>
    /// Passes an empty target to the three-argument overload, so a section whose target is not
    /// empty is not found here; use FindSec with the target for those.
    /// </summary>
    public static PELTELOR.ElreVia.Composer.ISec GetSec(PELTELOR.ElreVia.Composer.IMDecl mdcl, string stName)
    {
        return GetSec(PELTELOR.ElreVia.Utilities.Fun.Cast<PELTELOR.ElreVia.Composer.IEntry>(mdcl.Sections), stName);
    }
    /// <summary>
    /// Returns every section with a matching name whatever its target, whereas GetSec returns only
    /// the first section that also matches the target.
    /// </summary>
    public static IEnumerable<PELTELOR.ElreVia.Composer.ISec> GetSecs(IEnumerable<PELTELOR.ElreVia.Composer.IEntry> entries, string stName)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Cast<PELTELOR.ElreVia.Composer.ISec>(PELTELOR.ElreVia.Utilities.Fun.Filter((PELTELOR.ElreVia.Composer.IEntry e) => (e is PELTELOR.ElreVia.Composer.ISec) && GenH.StrEqCI(stName, ((PELTELOR.ElreVia.Composer.ISec)e).SecSyn.Name), entries));
    }
    public static PELTELOR.ElreVia.Composer.ISec GetSec(IEnumerable<PELTELOR.ElreVia.Composer.IEntry> entries, string stName)
    {
        return GetSec(entries, stName, "");
    }
    /// <summary>
    /// Uses Fun.Find and then an 'as' cast, so a missing section gives null rather than an
    /// exception. FindSec tests the same two conditions in the other order and gives the same
    /// result.
    /// </summary>
    public static PELTELOR.ElreVia.Composer.ISec GetSec(IEnumerable<PELTELOR.ElreVia.Composer.IEntry> entries, string stName, string stTarget)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Find((PELTELOR.ElreVia.Composer.IEntry e) => (e is PELTELOR.ElreVia.Composer.ISec) && GenH.StrEqCI(stTarget, ((PELTELOR.ElreVia.Composer.ISec)e).SecSyn.Target) && GenH.StrEqCI(stName, ((PELTELOR.ElreVia.Composer.ISec)e).SecSyn.Name), entries) as PELTELOR.ElreVia.Composer.ISec;
    }
    /// <summary>
    /// A definition that is missing gives defVal. A definition that is present is unboxed to T,
    /// which can still throw if its value is of another type.
    /// </summary>
    public static T GetDefOptVal<T>(PELTELOR.ElreVia.Composer.ISec sec, string stName, T defVal)
    {
        return GetDefOptVal(GetDef(sec, stName), defVal);
    }
    /// <summary>
    /// Casting through object unboxes the value, and unboxing needs the exact value type. A
    /// definition that holds a boxed int, read with T = long, throws InvalidCastException instead
    /// of converting.
    /// </summary>
    public static T GetDefOptVal<T>(PELTELOR.ElreVia.Composer.IDef defOpt, T defVal)
    {
        return (defOpt != null) ? (T)(object)defOpt.Value : defVal;
    }
    /// <summary>
    /// Has no fallback: when the definition is missing, GetDef returns null and reading Value
    /// throws NullReferenceException. Use GetDefOptVal when absence is expected.
    /// </summary>
    public static T GetDefVal<T>(PELTELOR.ElreVia.Composer.ISec sec, string stName)
    {
        return (T)(object)GetDef(sec, stName).Value;
    }
    public static PELTELOR.ElreVia.Composer.IDef GetDef(PELTELOR.ElreVia.Composer.ISec sec, string stName)
    {
        return GetDef(sec.Entries, stName);
    }
    /// <summary>
    /// Matches only the definition name, case-insensitively, and returns the first match, or null
    /// when the entries have none.
    /// </summary>
    public static PELTELOR.ElreVia.Composer.IDef GetDef(IEnumerable<PELTELOR.ElreVia.Composer.IEntry> entries, string stName)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Find((PELTELOR.ElreVia.Composer.IEntry e) => (e is PELTELOR.ElreVia.Composer.IDef) && GenH.StrEqCI(stName, ((PELTELOR.ElreVia.Composer.IDef)e).DefSyn.Name), entries) as PELTELOR.ElreVia.Composer.IDef;
    }
    public static PELTELOR.ElreVia.Composer.ISec FindSec(IEnumerable<PELTELOR.ElreVia.Composer.IEntry> entries, string stName, string stTarget)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Find((PELTELOR.ElreVia.Composer.IEntry e) => (e is PELTELOR.ElreVia.Composer.ISec) && GenH.StrEqCI(stName, ((PELTELOR.ElreVia.Composer.ISec)e).SecSyn.Name) && GenH.StrEqCI(stTarget, ((PELTELOR.ElreVia.Composer.ISec)e).SecSyn.Target), entries) as PELTELOR.ElreVia.Composer.ISec;
    }
    public static PELTELOR.ElreVia.Composer.ISec FindSec(PELTELOR.ElreVia.Composer.IMDecl mdcl, string stName, string stTarget)
    {
        return FindSec(PELTELOR.ElreVia.Utilities.Fun.Cast<PELTELOR.ElreVia.Composer.IEntry>(mdcl.Sections), stName, stTarget);
    }
}

// == GenH.cs ==
public static class GenH
{
    /// <summary>
    /// Combines the module's raw GVL name pattern with this instance's name; the rules for the
    /// result are in the string overload.
    /// </summary>
    public static string GetGVLName(PELTELOR.ElreVia.Composer.IModule md, PELTELOR.ElreVia.Composer.IModuleInstance tl)
    {
        return GetGVLName(md.ToplevelInfo.GVLName, tl.InstanceName);
    }
    public static bool ModuleNameMatches(PELTELOR.ElreVia.Composer.IModule md, PELTELOR.ElreVia.Composer.IModuleInstance mi)
    {
        return ModuleNameMatches(md.ModuleName, mi);
    }
    /// <summary>
    /// Compares the module name only with the last component of the instance's module path, index
    /// NumComponents - 1. Earlier components do not count, so two modules with the same final name
    /// both match.
    /// </summary>
    public static bool ModuleNameMatches(string stModuleName, PELTELOR.ElreVia.Composer.IModuleInstance mi)
    {
        PELTELOR.ElreVia.Utilities.DPath path = new PELTELOR.ElreVia.Utilities.DPath(mi.ModulePath);
        return StrEqCI(stModuleName, path[path.NumComponents - 1]);
    }
    /// <summary>
    /// Uppercases the raw pattern first and then puts in the instance name as it is. For example,
    /// "gvl_%instancename%" with instance "Belt1" gives "GVL_%INSTANCENAME%", which becomes
    /// "GVL_Belt1". An empty pattern gives "GVL_MODULE".
    /// </summary>
    public static string GetGVLName(string stGVLNameRaw, string stInstanceName)
    {
        return (stGVLNameRaw != "") ? stGVLNameRaw.ToUpperInvariant().Replace("%INSTANCENAME%", stInstanceName) : "GVL_MODULE";
    }
    /// <summary>
    /// Climbs Parent links until it reaches an instance with no parent. An instance that already
    /// has no parent is returned as it is.
    /// </summary>
    public static PELTELOR.ElreVia.Composer.IModuleInstance GetToplevelInst(PELTELOR.ElreVia.Composer.IModuleInstance mi)
    {
        PELTELOR.ElreVia.Composer.IModuleInstance miTL = mi;
        while (miTL.Parent != null)
        {
            miTL = miTL.Parent;
        }
        return miTL;
    }
    /// <summary>
    /// Checks its arguments in order: both must be non-null and mi must have ToplevelInfo, or an
    /// exception is thrown. After that, the instance's own HomeLocation wins over the module's
    /// DefaultHome.
    /// </summary>
    public static string GetHomeLocationTL(PELTELOR.ElreVia.Composer.IModule md, PELTELOR.ElreVia.Composer.IModuleInstance mi)
    {
        if (md == null) { throw new ArgumentNullException("md"); }
        if (mi == null) { throw new ArgumentNullException("mi"); }
        if (mi.ToplevelInfo == null) { throw new ArgumentException("GetHomeLocation: not a top-level instance"); }
        if (mi.ToplevelInfo.HomeLocation != null) { return mi.ToplevelInfo.HomeLocation; }
        return (md != null) ? md.ToplevelInfo.DefaultHome : null;
    }
    /// <summary>
    /// Casts mio directly to IModuleInstance, so an object that does not implement it throws
    /// InvalidCastException.
    /// </summary>
    public static string GetHomeLocationTL(PELTELOR.ElreVia.Composer.IModuleInstanceObject mio)
    {
        return GetHomeLocationTL(mio.MetaData, (PELTELOR.ElreVia.Composer.IModuleInstance)mio);
    }
    public static bool StrEqCI(string st1, string st2)
    {
        return StrCmpCI(st1, st2) == 0;
    }
    /// <summary>
    /// Compares with invariant culture, ignoring case, so the result does not depend on the user's
    /// locale. A null string sorts before any string, and two nulls compare equal.
    /// </summary>
    public static int StrCmpCI(string st1, string st2)
    {
        return String.Compare(st1, st2, StringComparison.InvariantCultureIgnoreCase);
    }
    /// <summary>
    /// For each slot it keeps only the connections with Owned ownership, joins those lists into one
    /// and maps each connection to its Target. The result holds direct owned children only;
    /// connections with any other ownership are left out, and deeper levels are not visited.
    /// </summary>
    public static IEnumerable<PELTELOR.ElreVia.Composer.IModuleInstance> Submodules(PELTELOR.ElreVia.Composer.IModuleInstance mi)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Map((PELTELOR.ElreVia.Composer.IModuleConnection cm) => cm.Target, PELTELOR.ElreVia.Utilities.Fun.Join(PELTELOR.ElreVia.Utilities.Fun.Map((PELTELOR.ElreVia.Composer.ISlotInstance c) => PELTELOR.ElreVia.Utilities.Fun.Filter(IsSubmodule, c.Modules), mi.Slots)));
    }
    private static bool IsSubmodule(PELTELOR.ElreVia.Composer.IModuleConnection cm)
    {
        return cm.Ownership == PELTELOR.ElreVia.Composer.ESlotOwnership.Owned;
    }
    /// <summary>
    /// Returns a function that joins two strings with st between them. For example, Intersperse(",
    /// ") applied to "A" and "B" gives "A, B".
    /// </summary>
    public static PELTELOR.ElreVia.Utilities.Fun2<string, string, string> Intersperse(string st)
    {
        return (string st1, string st2) => st1 + st + st2;
    }
    /// <summary>
    /// Sorts the top-level instances of project nProj by instance name with StrCmpCI, so "belt" and
    /// "Belt" compare equal.
    /// </summary>
    public static IEnumerable<PELTELOR.ElreVia.Composer.IModuleInstance> GetToplevel(int nProj)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Sorted<PELTELOR.ElreVia.Composer.IModuleInstance>(CmpInstName, GetToplevelU(nProj));
    }
    /// <summary>
    /// Resolves each root module instance object of project nProj to its IModuleInstance, without
    /// sorting; GetToplevel adds the sort by name.
    /// </summary>
    public static IEnumerable<PELTELOR.ElreVia.Composer.IModuleInstance> GetToplevelU(int nProj)
    {
        return PELTELOR.ElreVia.Utilities.Fun.Map(OH.Resolve<PELTELOR.ElreVia.Composer.IModuleInstance>, OH.EnumRoots<PELTELOR.ElreVia.Composer.IModuleInstanceObject>(nProj));
    }
    private static int CmpInstName(PELTELOR.ElreVia.Composer.IModuleInstance mi1, PELTELOR.ElreVia.Composer.IModuleInstance mi2)
    {
        return StrCmpCI(mi1.InstanceName, mi2.InstanceName);
    }
}

// == MSECellConstants.cs ==
public static class MSECellConstants
{
    /// <summary>
    /// Each option getter reads the user option store and may write a default to it. The comment,
    /// parameter, reference and IO-mapping fonts all share the single Font object returned by
    /// FontComment, and ColorComment is a copy of ColorText rather than a setting of its own.
    /// </summary>
    public static void ReLoadCellConstants()
    {
        iTilesWidth = MSEConstantOptions.TileWidth;
        iTileVSpace = MSEConstantOptions.TileVSpace;
        bShowReferences = MSEConstantOptions.ShowReferences;
        bShowParameters = MSEConstantOptions.ShowParameters;
        bShowIOMapping = MSEConstantOptions.ShowIOMapping;
        bShowComment = MSEConstantOptions.ShowComment;
        bShowInstName = MSEConstantOptions.ShowInstanceName;
        bShowOnlineWatchVars = MSEConstantOptions.ShowOnlineWatchVars;
        ColorConnectionLine = MSEConstantOptions.ColorConnectionLine;
        ColorAConnectionLine = MSEConstantOptions.ColorAConnectionLine;
        ColorBConnectionLine = MSEConstantOptions.ColorBConnectionLine;
        ColorText = MSEConstantOptions.ColorText;
        ColorComment = ColorText;
        ColorParameter = MSEConstantOptions.ColorParameter;
        ColorReference = MSEConstantOptions.ColorReference;
        ColorIOMapping = MSEConstantOptions.ColorIOMapping;
        FontText = MSEConstantOptions.FontText;
        FontComment = MSEConstantOptions.FontComment;
        FontParameter = FontComment;
        FontReference = FontComment;
        FontIOMapping = FontComment;
        // The vertical font is the text font made 4 points smaller, in the same family and style.
        // The default 14 pt bold text font gives 10 pt bold. A text font of 4 points or less keeps
        // its own size.
        FontVerticalText = new Font(FontText.Name, (FontText.Size > 4) ? FontText.Size - 4 : FontText.Size, FontText.Style);
    }
    /// <summary>
    /// After reload, FontParameter, FontReference, FontIOMapping and FontComment all refer to one
    /// Font, so that object gets Dispose several times. The fields are not set back to null and
    /// still point at disposed fonts until the next reload; with disposing false nothing happens.
    /// </summary>
    public static void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (FontText != null) { FontText.Dispose(); }
            if (FontParameter != null) { FontParameter.Dispose(); }
            if (FontReference != null) { FontReference.Dispose(); }
            if (FontIOMapping != null) { FontIOMapping.Dispose(); }
            if (FontComment != null) { FontComment.Dispose(); }
            if (FontVerticalText != null) { FontVerticalText.Dispose(); }
        }
    }
    /// <summary>
    /// tiles width
    /// </summary>
    public static int iTilesWidth = 0;
    /// <summary>
    /// tiles space vertical
    /// </summary>
    public static int iTileVSpace = 0;
    /// <summary>
    /// These flags mirror the Show options and stay false until ReLoadCellConstants copies the
    /// stored values.
    /// </summary>
    public static bool bShowReferences = false;
    public static bool bShowParameters = false;
    public static bool bShowIOMapping = false;
    public static bool bShowComment = false;
    public static bool bShowInstName = false;
    public static bool bShowOnlineWatchVars = false;
    /// <summary>
    /// color for connection line
    /// </summary>
    public static Color ColorConnectionLine = Color.Empty;
    public static Color ColorAConnectionLine = Color.Empty;
    public static Color ColorBConnectionLine = Color.Empty;
    public static Color ColorText = Color.Empty, ColorParameter = Color.Empty, ColorReference = Color.Empty, ColorIOMapping = Color.Empty, ColorComment = Color.Empty;
    /// <summary>
    /// font to draw text
    /// </summary>
    public static Font FontText = null, FontParameter = null, FontReference = null, FontIOMapping = null, FontComment = null;
    public static Font FontVerticalText = null;
    /// <summary>
    /// In the four-argument FromArgb the first value is alpha, so 50 out of 255 makes this
    /// highlight mostly transparent. The three-argument colors below are fully opaque.
    /// </summary>
    public static Color ColorSelect = Color.FromArgb(50, 247, 126, 134);
    public static Color ColorHover = Color.FromArgb(50, 150, 150, 150);
    public static Color ColorFace = Color.FromArgb(226, 234, 247);
    public static Color ColorShadow = Color.FromArgb(150, 150, 150);
    public static Color ColorFore = Color.Black, ColorBack = Color.Transparent;
    public static Color ColorDashedLine = Color.DarkRed;
    public static Color ColorTextHover = Color.FromArgb(50, 150, 150, 150);
    /// <summary>
    /// Both online highlights use alpha 120, so they tint what is under them rather than hiding it.
    /// </summary>
    public static Color ColorOnlineActive = Color.FromArgb(120, 240, 240, 0);
    public static Color ColorOnlineBreakpointActive = Color.FromArgb(120, 240, 0, 0);
    public static Color ColorOnlineBreakpoint = Color.FromArgb(240, 0, 0);
    /// <summary>
    /// Unlike the fields above, these layout values are compile-time constants and cannot be
    /// changed through the user options.
    /// </summary>
    public const int iMinimumTileHeight = 20;
    public const int iTileHSpace = 5;
    public const int iColorGradient = 30;
    public const int iShadowGradient = 5;
    public const int iShadowGradientStep = 20;
    public const int iConnectionLineWidth = 3;
    public const int iDashedLineWidth = 3;
    public const int iForeLineWidth = 1;
}

// == MSEConstantOptionsEditor.cs ==
[TypeGuid("{76C7ED5B-47D6-4E73-991F-4E07FF8E0D08}")]
public class MSEConstantOptionsEditor : IOptionEditor
{
    /// <summary>
    /// Places this editor's settings in the user root, which matches the root that
    /// MSEConstantOptions reads from.
    /// </summary>
    public OptionRoot OptionRoot
    {
        get { return OptionRoot.User; }
    }
    public string Name
    {
        get { return MSEStrings.OptEd_Name; }
    }
    public string Description
    {
        get { return MSEStrings.OptEd_Name_Desc; }
    }
    /// <summary>
    /// Loads the icon again on every read; nothing is cached.
    /// </summary>
    public Icon SmallIcon
    {
        get { return MiscHelpers.LoadIcon("OptionsEditorSmall.ico"); }
    }
    public Icon LargeIcon
    {
        get { return MiscHelpers.LoadIcon("OptionsEditorLarge.ico"); }
    }
    /// <summary>
    /// Returns a new options control on every call.
    /// </summary>
    public Control CreateControl()
    {
        return new MSEOptionsEditorControl();
    }
    /// <summary>
    /// Returns true without reading the control, and leaves stMessage and failedControl as they
    /// were.
    /// </summary>
    public bool Save(Control control, ref string stMessage, ref Control failedControl)
    {
        return true;
    }
}

/// <summary>
/// Each getter looks for a stored value of the expected type. If none is found, it stores the
/// default and returns it, so the first read writes the default into the user options. A value
/// stored with a different type counts as missing and is overwritten.
/// </summary>
internal static class MSEConstantOptions
{
    /// <summary>
    /// Every setting below is stored under this subkey of the user option root.
    /// </summary>
    private static readonly string SUB_KEY = "{8C97A723-1CD9-4961-95EF-05D77A068C59}";
    private static readonly string SHOW_REF = "MSEShowReferences";
    private static readonly string SHOW_PAR = "MSEShowParameters";
    private static readonly string SHOW_IO = "MSEShowIOMapping";
    private static readonly string SHOW_COM = "MSEShowComment";
    private static readonly string SHOW_INSTNAME = "MSEShowInstanceName";
    private static readonly string SHOW_ONLVARS = "MSEShowOnlineWatchVars";
    private static readonly string TILE_WIDTH = "MSEStepTileWidth";
    private static readonly string TILE_SPACE_V = "MSEStepSpaceVertical";
    private static readonly string CONNECTION_STD_COLOR = "MSEColorStdConnection";
    private static readonly string CONNECTION_A_COLOR = "MSEColorAConnection";
    private static readonly string CONNECTION_B_COLOR = "MSEColorBConnection";
    private static readonly string TEXT_COLOR = "MSEColorText";
    private static readonly string TEXT_PARAMS_COLOR = "MSEColorParamsText";
    private static readonly string TEXT_REFS_COLOR = "MSEColorRefsText";
    private static readonly string TEXT_IOS_COLOR = "MSEColorIOsText";
    private static readonly string TEXT_FONT = "MSEFontText";
    private static readonly string TEXT_COMMENT_FONT = "MSEFontVertText";
    /// <summary>
    /// Turns a Font into its string form and back, because fonts are stored as strings.
    /// </summary>
    private static readonly TypeConverter FONT_CONVERTER = TypeDescriptor.GetConverter(typeof(Font));
    public static bool ShowReferences
    {
        get
        {
            if (UserOptions.HasValue(SHOW_REF, typeof(bool))) { return (bool)(UserOptions[SHOW_REF]); }
            UserOptions[SHOW_REF] = true;
            return true;
        }
        set { UserOptions[SHOW_REF] = value; }
    }
    public static bool ShowParameters
    {
        get
        {
            if (UserOptions.HasValue(SHOW_PAR, typeof(bool))) { return (bool)(UserOptions[SHOW_PAR]); }
            UserOptions[SHOW_PAR] = true;
            return true;
        }
        set { UserOptions[SHOW_PAR] = value; }
    }
    public static bool ShowIOMapping
    {
        get
        {
            if (UserOptions.HasValue(SHOW_IO, typeof(bool))) { return (bool)(UserOptions[SHOW_IO]); }
            UserOptions[SHOW_IO] = true;
            return true;
        }
        set { UserOptions[SHOW_IO] = value; }
    }
    public static bool ShowComment
    {
        get
        {
            if (UserOptions.HasValue(SHOW_COM, typeof(bool))) { return (bool)(UserOptions[SHOW_COM]); }
            UserOptions[SHOW_COM] = true;
            return true;
        }
        set { UserOptions[SHOW_COM] = value; }
    }
    /// <summary>
    /// This is the only Show option whose default is false.
    /// </summary>
    public static bool ShowInstanceName
    {
        get
        {
            if (UserOptions.HasValue(SHOW_INSTNAME, typeof(bool))) { return (bool)(UserOptions[SHOW_INSTNAME]); }
            UserOptions[SHOW_INSTNAME] = false;
            return false;
        }
        set { UserOptions[SHOW_INSTNAME] = value; }
    }
    public static bool ShowOnlineWatchVars
    {
        get
        {
            if (UserOptions.HasValue(SHOW_ONLVARS, typeof(bool))) { return (bool)(UserOptions[SHOW_ONLVARS]); }
            UserOptions[SHOW_ONLVARS] = true;
            return true;
        }
        set { UserOptions[SHOW_ONLVARS] = value; }
    }
    /// <summary>
    /// The default width is 150, and the first read stores it.
    /// </summary>
    public static int TileWidth
    {
        get
        {
            if (UserOptions.HasValue(TILE_WIDTH, typeof(int))) { return (int)(UserOptions[TILE_WIDTH]); }
            UserOptions[TILE_WIDTH] = 150;
            return 150;
        }
        set { UserOptions[TILE_WIDTH] = value; }
    }
    /// <summary>
    /// The default vertical space is 20.
    /// </summary>
    public static int TileVSpace
    {
        get
        {
            if (UserOptions.HasValue(TILE_SPACE_V, typeof(int))) { return (int)(UserOptions[TILE_SPACE_V]); }
            UserOptions[TILE_SPACE_V] = 20;
            return 20;
        }
        set { UserOptions[TILE_SPACE_V] = value; }
    }
    /// <summary>
    /// Colors are stored as ARGB integers; Color.Black.ToArgb() is stored as -16777216. A color
    /// rebuilt with FromArgb is not a named color, so from the second read on the result no longer
    /// compares equal to Color.Black with ==, although its ARGB value is the same.
    /// </summary>
    public static Color ColorConnectionLine
    {
        get
        {
            if (UserOptions.HasValue(CONNECTION_STD_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[CONNECTION_STD_COLOR])); }
            UserOptions[CONNECTION_STD_COLOR] = Color.Black.ToArgb();
            return Color.Black;
        }
        set { UserOptions[CONNECTION_STD_COLOR] = value.ToArgb(); }
    }
    public static Color ColorAConnectionLine
    {
        get
        {
            if (UserOptions.HasValue(CONNECTION_A_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[CONNECTION_A_COLOR])); }
            UserOptions[CONNECTION_A_COLOR] = Color.IndianRed.ToArgb();
            return Color.IndianRed;
        }
        set { UserOptions[CONNECTION_A_COLOR] = value.ToArgb(); }
    }
    public static Color ColorBConnectionLine
    {
        get
        {
            if (UserOptions.HasValue(CONNECTION_B_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[CONNECTION_B_COLOR])); }
            UserOptions[CONNECTION_B_COLOR] = Color.RoyalBlue.ToArgb();
            return Color.RoyalBlue;
        }
        set { UserOptions[CONNECTION_B_COLOR] = value.ToArgb(); }
    }
    public static Color ColorText
    {
        get
        {
            if (UserOptions.HasValue(TEXT_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[TEXT_COLOR])); }
            UserOptions[TEXT_COLOR] = Color.Black.ToArgb();
            return Color.Black;
        }
        set { UserOptions[TEXT_COLOR] = value.ToArgb(); }
    }
    public static Color ColorParameter
    {
        get
        {
            if (UserOptions.HasValue(TEXT_PARAMS_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[TEXT_PARAMS_COLOR])); }
            UserOptions[TEXT_PARAMS_COLOR] = Color.DarkGreen.ToArgb();
            return Color.DarkGreen;
        }
        set { UserOptions[TEXT_PARAMS_COLOR] = value.ToArgb(); }
    }
    public static Color ColorReference
    {
        get
        {
            if (UserOptions.HasValue(TEXT_REFS_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[TEXT_REFS_COLOR])); }
            UserOptions[TEXT_REFS_COLOR] = Color.DarkRed.ToArgb();
            return Color.DarkRed;
        }
        set { UserOptions[TEXT_REFS_COLOR] = value.ToArgb(); }
    }
    public static Color ColorIOMapping
    {
        get
        {
            if (UserOptions.HasValue(TEXT_IOS_COLOR, typeof(int))) { return Color.FromArgb((int)(UserOptions[TEXT_IOS_COLOR])); }
            UserOptions[TEXT_IOS_COLOR] = Color.DarkBlue.ToArgb();
            return Color.DarkBlue;
        }
        set { UserOptions[TEXT_IOS_COLOR] = value.ToArgb(); }
    }
    /// <summary>
    /// Each read builds a new Font, either parsed from the stored string or the default 14-point
    /// bold in the generic monospace family, so the caller owns the object it gets and should
    /// dispose it.
    /// </summary>
    public static Font FontText
    {
        get
        {
            if (UserOptions.HasValue(TEXT_FONT, typeof(string))) { return (Font)FONT_CONVERTER.ConvertFromString((string)(UserOptions[TEXT_FONT])); }
            Font fontDefault = new Font(FontFamily.GenericMonospace.Name, 14, FontStyle.Bold);
            UserOptions[TEXT_FONT] = FONT_CONVERTER.ConvertToString(fontDefault);
            return fontDefault;
        }
        set { UserOptions[TEXT_FONT] = FONT_CONVERTER.ConvertToString(value); }
    }
    /// <summary>
    /// The default is the generic monospace family at 12 points with regular style.
    /// MSECellConstants also uses this font for parameters, references and IO mapping.
    /// </summary>
    public static Font FontComment
    {
        get
        {
            if (UserOptions.HasValue(TEXT_COMMENT_FONT, typeof(string))) { return (Font)FONT_CONVERTER.ConvertFromString((string)(UserOptions[TEXT_COMMENT_FONT])); }
            Font fontDefault = new Font(FontFamily.GenericMonospace.Name, 12);
            UserOptions[TEXT_COMMENT_FONT] = FONT_CONVERTER.ConvertToString(fontDefault);
            return fontDefault;
        }
        set { UserOptions[TEXT_COMMENT_FONT] = FONT_CONVERTER.ConvertToString(value); }
    }
    /// <summary>
    /// Fetches the user root and the subkey again on every access, so a single getter goes through
    /// this path once for HasValue and again for each read or write.
    /// </summary>
    public static IOptionKey UserOptions
    {
        get
        {
            IOptionStorage os = SystemInstances.OptionStorage;
            return os.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
        }
    }
}
}
