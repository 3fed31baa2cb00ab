using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.VisuGenerated.VisualElement;

namespace PELTELOR.ElreVia.VisuGenerated
{
	/// <summary>
	/// Common helper methods for the Visu Generated package
	/// </summary>
	public static class Utilities
	{
    public const string ImageWithDefaultValue = "ImageWithDefaultValue";

		#region Common Tasks
		
		/// <summary>
		/// Finds out the id of the application the object is contained in.
		/// </summary>
		/// <param name="mosAppChild">The Meta-Object-Stub of the object that is supposed to be a child of an application.</param>
		public static Guid GetApplicationGuid(IMetaObjectStub mosAppChild)
		{
			if (mosAppChild == null)
			{
				throw new ArgumentNullException("mosAppChild");
			}
			// Walks up the parent chain until an object whose type implements IApplicationObject
			// is found; the starting object counts too, so an application returns its own guid.
			IMetaObjectStub mos = mosAppChild;
			while (mos != null
				&& !typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
			{
				// An empty parent guid marks the top of the tree, so the walk stops there instead
				// of asking the object manager for it.
				if (mos.ParentObjectGuid != Guid.Empty)
				{
					mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
				}
				else
				{
					mos = null;
				}
			}
			// Reached when no ancestor is an application or the object manager returns null for a
			// parent; callers get Guid.Empty instead of an exception.
			if (mos == null)
			{
				return Guid.Empty;
			}
			return mos.ObjectGuid;
		}
		
		/// <summary>
		/// The common-attribute lookup decides only when the node's attributes implement
		/// ITypeNodeAttributes3 and its out flag comes back false; in every other case the answer
		/// comes from the lookup by the name stAttr.
		/// </summary>
		public static bool NodeHasAttribute(ITypeNode node, CommonAttributes ca, uint currentLmVersion, string stAttr)
		{
			TypeNodeAttributes2 attributes3 = node.Attributes as TypeNodeAttributes2;
			if (attributes3 != null)
			{
				bool bHasAttrFound;
				bool bRetVal = attributes3.HasAttribute(ca, currentLmVersion, out bHasAttrFound);
				if ( !bHasAttrFound )
					return bRetVal;
			}
			
			return node.Attributes.HasAttribute(stAttr);
		}

		/// <summary>
		/// Convenience function to check whether two strings are equal regardless of casing.
		/// </summary>
		public static bool EqualsIgnoreCase(string stString1, string stString2)
		{
			// Throws NullReferenceException when stString1 is null; a null stString2 just yields
			// false.
			return stString1.Equals(stString2, StringComparison.OrdinalIgnoreCase);
		}
		
		public static double ConvertToDouble(object obj)
		{
			return Convert.ToDouble(obj);
		}
		
		/// <summary>
		/// Parses with the current culture, so the decimal separator depends on machine settings;
		/// on failure dDouble is 0.
		/// </summary>
		public static bool TryParseDouble(string stString, out double dDouble)
		{
			return Double.TryParse(stString, out dDouble);
		}
		
		public static bool TryParseLong(string stString, out long lLong)
		{
			return Int64.TryParse(stString, out lLong);
		}

		public static void Assert(bool bCondition, string stMessage)
		{
			Debug.Assert(bCondition, stMessage);
		}
		
		/// <summary>
		/// Converts the specified object to the requested type.
		/// </summary>
		public static object ChangeType(object value, Type conversionType)
		{
			// Throws InvalidCastException when value does not implement IConvertible or cannot be
			// converted.
			return Convert.ChangeType(value, conversionType);
		}
		
		/// <summary>
		/// Only operator, call, conversion and assignment expressions count as complex; plain
		/// references and literals do not, and a null parse gives false with exp null.
		/// </summary>
		public static bool IsComplexExpression(IOnlineVarRefCreateArguments expression, out IExpression exp)
		{
			bool bComplex = false;
			exp = expression.ParseExpression();
			if (exp != null)
			{
				bComplex = exp is IOperatorExpression || exp is ICallExpression || exp is IConversionExpression || exp is IAssignmentExpression;
			}
			return bComplex;
		}
		
		
		/// <summary>
		/// Invalid array access gets both the index text and the unsupported-feature text appended;
		/// any other exception type reports stErrMsg unchanged.
		/// </summary>
		public static void AddOnlineExpressionExceptionError(OnlineExpressionException oee, IVisuMessageManager messageManager, string stErrMsg, long lSourcePosition)
		{
			if (oee.Type == OnlineExpressionExceptionType.RunTimeFeatureNotPresent)
				messageManager.AddError(stErrMsg + " " + StringsVisuGenerated.UnsupportedTargetVisuFeature_Error, lSourcePosition);
			else if (oee.Type == OnlineExpressionExceptionType.InvalidArrayAccess)
				messageManager.AddError(stErrMsg + " " + StringsVisuGenerated.InvalidIndexAcces_Error + " " + StringsVisuGenerated.UnsupportedTargetVisuFeature_Error, lSourcePosition);
			else
				messageManager.AddError(stErrMsg, lSourcePosition);
		}

    /// <summary>
    /// Parses against TypeClass.Any so no type is rejected up front; the ref results are written
    /// only on success, so the caller's values survive a false return.
    /// </summary>
    internal static bool TryToDetermineExpressionType(IOnlineVarRefCreateArguments exprArgs, IOnlineVarRefProvider2 varRefProvider, ref ICompiledType resultingType, ref TypeClass resultingTypeClass)
    {
      if (exprArgs == null)
      {
        throw new ArgumentNullException("exprArgs");
      }
      OnlineExpressionException oee;
      IOnlineExpression oe = OnlineExpressionInterpreterAccess.Parse(
        exprArgs, TypeClass.Any, varRefProvider, out oee);
      if (oee == null)
      {
        PrereleaseChecks.Assert(
          oe != null, "No online expression returned");
        if (oe.Expression != null && oe.Expression.Type != null)
        {
          resultingTypeClass = oe.ResultingType;
          resultingType = oe.Expression.Type;
          return true;
        }
      }
      return false;
    }

		#endregion

		#region IBasicTypeNode related
		/// <summary>
		/// Nodes with IBasicTypeNode3 are judged only by EnumInfo; other nodes only by whether
		/// EnumValues has entries.
		/// </summary>
		public static bool IsEnumBasicTypeNode(IBasicTypeNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			IBasicTypeNode3 node3 = node as IBasicTypeNode3;
			if (node3 != null)
			{
				return (node3.EnumInfo != null);
			}

			return (node.EnumValues.Length > 0);
		}
		#endregion

		#region FontStyle
		/// <summary>
		/// Maps each FontStyle bit to its FontStyleFlags counterpart; FontStyle.Regular (0) gives
		/// no flags.
		/// </summary>
		internal static FontStyleFlags FontStyleFlagsFromFontStyle(FontStyle style)
		{
			FontStyleFlags fsf = (FontStyleFlags)0;
			
			if ((style & FontStyle.Bold) != 0)
			{
				fsf |= FontStyleFlags.Bold;
			}
			
			if ((style & FontStyle.Italic) != 0)
			{
				fsf |= FontStyleFlags.Italic;
			}
			
			if ((style & FontStyle.Strikeout) != 0)
			{
				fsf |= FontStyleFlags.StrikeOut;
			}
			
			if ((style & FontStyle.Underline) != 0)
			{
				fsf |= FontStyleFlags.Underline;
			}
			
			return fsf;
		}
		#endregion
		#region Style help functions
    /// <summary>
    /// Retrieves the style object. The style object may be null.
    /// </summary>
    /// <param name="createArgs">The create arguments used in all visu factory methods.</param>
    /// <returns>The style object or null.</returns>
    /// 
    internal static IVisualizationStyle GetStyleIfAvailable(IVisualisationFactoryCreateArguments createArgs)
    {
      Debug.Assert(createArgs != null, "createArgs != null");
      IVisualizationData4 visuData4 = createArgs.VisualizationInstance.VisualizationData as IVisualizationData4;
      if (visuData4 != null)
      {
        return visuData4.VisualizationStyle;
      }
      return null;
    }

		/// <summary>
		/// Determines the value of the specified named color that shoud be treated as unchangeable
		/// assignment value. That is, if there is a style object, we get the color from the style
		/// object and treat it as constant (changing the style remotely will not have any effect).
		/// Otherwise, the fallback value must be used.
		/// </summary>
		/// <param name="namedColor">The named color object the value is requested for.</param>
		/// <param name="createArgs">The create arguments to use.</param>
		/// <returns>The color value the named color has to be treated.</returns>
		/// <remarks>Depending on the style is the reason why a named color (as a type) is not allowed as online expression.</remarks>
    internal static object DetermineNamedColorAssignmentValue(INamedStyleColor namedColor, IVisualisationFactoryCreateArguments createArgs, out string stMessage)
    {
      Debug.Assert(namedColor != null, "namedColor != null");
      Debug.Assert(createArgs != null, "createArgs != null");
      IVisualizationStyle style = GetStyleIfAvailable(createArgs);
      stMessage = null;
      object retVal;
      if (style != null)
      {
        LongWrapper notAvailable = new LongWrapper();
        // The fallback goes through uint before long so a color with the high bit set stays
        // positive: 0xFF000000 becomes 4278190080, not -16777216.
        retVal = style.GetColor(namedColor.CanonicalName, (long)(uint)namedColor.FallbackValue, notAvailable, createArgs.GlobalContext);
        // A non-zero notAvailable means the style lacks this name; the value from GetColor is
        // still returned and only a message is set.
        if (notAvailable.value != 0)
          stMessage = string.Format(StringsVisuGenerated.StyleColorNotFound, namedColor.CanonicalName);
      }
      else
      {
        // Without a style the fallback is used and a message is always produced, so stMessage is
        // null only when the style supplied the color.
        stMessage = string.Format(StringsVisuGenerated.StyleColorNotFoundNoStyleActive, namedColor.CanonicalName);
        retVal = namedColor.FallbackValue;
      }
      return retVal;
    }
    #endregion

    public static IVisualElementRepository VisualElementRepository
    {
      get
      {
        // Looked up from the component manager on every access; nothing is cached here.
        return (IVisualElementRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName);
      }
    }
    public static PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager VisualProfileManager
    {
      get
      {
        return (PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfileManager).FullName);
      }
    }
	}
}
