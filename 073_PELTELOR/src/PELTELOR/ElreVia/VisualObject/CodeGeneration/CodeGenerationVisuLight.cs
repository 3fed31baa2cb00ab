using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// Creation of the code for the caching instead of drawing on-the-fly.
	/// </summary>
	/// <remarks>
	/// Creates the code for the function block for the cached target visu.<br/>
	/// Generates the implementation of the methods Paint()
	/// (the paint commands from the visu) and Initialize() (assignment of the name of the visu to a variable
	/// and the error messages).
	/// </remarks>
	internal class CodeGenerationVisuLight
	{

		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="context">Common data of a visu that is used for generation.</param>
		/// <param name="globalErrorChecks">Helper with global compiler checks.</param>
		internal CodeGenerationVisuLight(CodeGenContext context, GlobalErrorChecks globalErrorChecks)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			_context = context;
			_iMaxNumOfPolygonPoints = 0;
			_iMaxNumOfPolylinePoints = 0;

			VisualObject visu = _context.VisualObject;
			_usage = Utilities.DeriveUsageType(visu.MetaObject);

			// Any usage other than Unknown records a compile error. It reaches the generated code
			// only through Initialize, and only when there are no global errors.
			if (_usage != VisualUsageType.Unknown)
			{
				string s = Strings.VisuLightNoVisu_Error;
				_sbErrors.AppendLine(String.Format("{{error '{0}' show_compile}}", s));
			}

			string strVisuBaseName = Common.GetVisuTypename(visu.MetaObject.Name);
			_visuFb = FunctionBlockTemplates.CreateVisuFb(
				context.LMHelp.Builder,
				strVisuBaseName,
				visu.LanguageModelEntries.VisuFbDescription,
				visu.MetaObject.ObjectGuid,
				_context.MajorLanguageModelVersion
				, true
				);

			// The hide attribute is copied from the interface info only when that info exists.
			if ((_visuFb != null) && (context.InterfaceInfo != null) && (context.InterfaceInfo.HasAttributeHide))
			{
				_visuFb.AddAttribute(CompileAttributes.ATTRIBUTE_HIDE);
			}
			_visuFb.DeclareVariable(VarInfo.Create("_stVisuName", "STRING(30)"));
		}

		/// <summary>
		/// Creates code for the visu and saves the code to the object.
		/// </summary>
		/// <param name="globalErrorChecks">Helper with global compiler checks.
		/// If there are compile errors, only code indicating the errors is generated.</param>
		internal void Generate(GlobalErrorChecks globalErrorChecks)
		{
			Debug.Assert(globalErrorChecks != null, "globalErrorChecks != null");

			// With global errors, only Initialize gets statements, and errors collected in this
			// object are not emitted.
			if (globalErrorChecks.NoErrors)
			{
				// generates the real code only if there are no global errors
				GenerateCode();
			}
			else
			{
				// generates code that indicates errors if there are errors
				GenerateErrorCode(globalErrorChecks);
			}
			// The function block is added to the language model on both paths, so the error-only
			// version replaces the generated code as well.
			_visuFb.AddToLanguageModel(LMBuilder, LMHelp.LanguageModel, _context.OmitUpToDateCheck);
		}

		/// <summary>
		/// Generates the implementation of the methods Paint() and Initialize().
		/// </summary>
		private void GenerateCode()
		{
			// Paint must be generated first, because it raises the polygon and polyline point
			// maxima that Initialize then checks against the target limits.
			GeneratePaint();

			GenerateInit();
		}

		/// <summary>
		/// Generates the initialization.
		/// </summary>
		private void GenerateInit()
		{
			Method initMethod = _visuFb.GetMethod("Initialize");
			Debug.Assert(initMethod != null, "initMethod != null");
			ISequenceStatement2 initStst = initMethod.AssureImplementation(LMBuilder);

			StringBuilder sbMethodBody = new StringBuilder(2000);
			sbMethodBody.AppendLine("{ST_IMPLEMENTATION}");
			// The visu name is written as a literal into the STRING(30) variable declared in the
			// constructor.
			sbMethodBody.AppendLine(String.Format("_stVisuName := '{0}';", _context.VisualObject.MetaObject.Name));

			// Add declaration for the points array used as a shared temporary buffer
			_visuFb.DeclareVariable(VarInfo.Create("_pPointArr", "POINTER TO ARRAY[0..0] OF TVL.Point"));

			// These limits start at -1 and keep that value if the target leaves them unchanged.
			int iMaxNumOfPoints = -1;
			int iMaxNumOfPolylinePoints = -1;
			// get protocol setting
			VisualObject visu = _context.VisualObject;
			TargetVisuLight lightTarget = new TargetVisuLight(visu.MetaObject.ProjectHandle,
				visu.MetaObject.ObjectGuid);
			lightTarget.MaxNumOfPolygonPolylinePoints(ref iMaxNumOfPoints, ref iMaxNumOfPolylinePoints);

			if (iMaxNumOfPoints != -1 && _iMaxNumOfPolygonPoints > iMaxNumOfPoints)
			{
				string s = Strings.VisuLightMaxPolygonPoints_Error;
				_sbErrors.AppendLine(String.Format("{{error '{0}' show_compile}}", s));
			}
			if (iMaxNumOfPolylinePoints != -1 && _iMaxNumOfPolylinePoints > iMaxNumOfPolylinePoints)
			{
				string s = Strings.VisuLightMaxPolylinePoints_Error;
				_sbErrors.AppendLine(String.Format("{{error '{0}' show_compile}}", s));
			}

			// This buffer gathers errors from the constructor, from each element's code generation
			// and from the point limits above, and they are emitted only here, in Initialize.
			if (_sbErrors.ToString().Length > 0)
			{
				sbMethodBody.AppendLine(_sbErrors.ToString());
			}
			
			// The snippet starts with the {ST_IMPLEMENTATION} marker and is parsed as a whole.
			ISequenceStatement exprST = LMHelp.Builder.ParseSTSnippet(sbMethodBody.ToString(), true);
			initStst.AddStatement(exprST);
		}

		/// <summary>
		/// Generates the paint.
		/// </summary>
		private void GeneratePaint()
		{
			// generates the paint method
			Method paintMethod = _visuFb.GetMethod("Paint");
			Debug.Assert(paintMethod != null, "paintMethod != null");
			ISequenceStatement2 paintStst = paintMethod.AssureImplementation(LMBuilder);

			StringBuilder sbMethodBody = new StringBuilder(2000);
			sbMethodBody.AppendLine("{ST_IMPLEMENTATION}");
			// Begin paint and the background are skipped when painting from a frame. The elements
			// below are emitted in both cases.
			sbMethodBody.AppendLine("IF (dwFlags AND TVL.PF_FROMFRAME) = 0 THEN");
			sbMethodBody.AppendLine("TVL.SysGraphicLightBeginPaint(hDisplayContext, _stVisuName, 0);");

			// reset parameter state
			TargetVisuLightHelper.ResetStaticState();

			VisualObject visu = _context.VisualObject;
			int maxNumOfPolygonPoints = -1;
			int maxNumOfPolylinePoints = -1;
			TargetVisuLight lightTarget = new TargetVisuLight(visu.MetaObject.ProjectHandle,
				visu.MetaObject.ObjectGuid);
			lightTarget.MaxNumOfPolygonPolylinePoints(ref maxNumOfPolygonPoints,
				ref maxNumOfPolylinePoints);

			// If only one limit is configured, the larger value is the configured one. For
			// example, polygon 100 and polyline -1 give 100. The value is passed by ref, so
			// element generation may change it.
			int sharedBufElems = 256; // Use this number if not configured.
			if (maxNumOfPolygonPoints != -1 || maxNumOfPolylinePoints != -1)
			{
				sharedBufElems = Math.Max(maxNumOfPolygonPoints, maxNumOfPolylinePoints); // use max of both!
			}

			string strVisuBackgroundColor = string.Empty;
			IVisualizationStyle visStyle = Common.StyleUtilities.DeriveStyle(visu.MetaObject.ProjectHandle, visu.MetaObject.ObjectGuid, out strVisuBackgroundColor);
			IVisualizationStyleEntry backColor = null;
			if (visStyle != null)
			{
				visStyle.TryGetEntry("Visualization-Background-Color", out backColor);
			}
			IVisualElemList3 list = visu.VisualElemList as IVisualElemList3;
			IBackgroundSettings backgroundSettings = (list == null) ? null : list.Background;
			Size visuCanvasSize = lightTarget.GetDisplaySize();
			// If the display size is empty, a 2000 x 2000 area is filled instead.
			if (visuCanvasSize == Size.Empty)
			{
				visuCanvasSize = new Size(2000, 2000);
			}
			if (((backColor != null) &&
				(backColor.Type == VisualizationStyleEntryType.Color))
				|| backgroundSettings.UseBackgroundColor)
			{
				Color bkColor = Color.Empty;
				uint uBkColor = 0;
				// The background setting of the element list takes precedence over the style
				// colour.
				if (backgroundSettings.UseBackgroundColor)
				{
					uBkColor = (uint)backgroundSettings.BackgroundColor;
				}
				else
				{
					bkColor = (Color)backColor.Value;
					uBkColor = (uint)bkColor.ToArgb();
				}
				// Force a fully opaque color
				uBkColor |= 0xFF000000;
				string strFillColor = String.Format("16#{0:X2}", uBkColor);

				// Use the background fill color as the outline color.
				string strFillFlags = "DINT_TO_UDINT(TVL.BrushStyle.BS_SOLID)";
				string strLineFlags = "DINT_TO_UDINT(TVL.PenStyle.PS_SOLID)";
				string strRectType = "TVL.RectangleType.RT_RECTANGLE";

				sbMethodBody.AppendLine(String.Format("TVL.SysGraphicLightSetFill(hDisplayContext := hDisplayContext, udiFillColor := {0}, udiFillFlags := {1});",
					strFillColor, strFillFlags));
				sbMethodBody.AppendLine(String.Format("TVL.SysGraphicLightSetLine(hDisplayContext := hDisplayContext, iLineWidth := {0}, udiLineColor := {1}, udiLineFlags := {2});",
					1, strFillColor, strLineFlags));
				sbMethodBody.AppendLine(String.Format("TVL.DrawRect(hDisplayContext := hDisplayContext, iX := {0}, iY := {1}, iWidth := {2}, iHeight := {3}, eRectType := {4});",
					0, 0, visuCanvasSize.Width, visuCanvasSize.Height, strRectType));
			}
			if (backgroundSettings.UseBackgroundBitmap
				&& !String.IsNullOrEmpty(backgroundSettings.BackgroundBitmapId))
			{
				// Extract the ImageID portion from the descriptior, without the POU name
				string[] strSplit = backgroundSettings.BackgroundBitmapId.Split('.');
				sbMethodBody.AppendLine(String.Format("TVL.DrawBitmapByID(hDisplayContext := hDisplayContext, iX := {0}, iY := {1}, iWidth := {2}, iHeight := {3}, psBitmapID := ADR('{4}'), udiTransparentColor := 0, udiFlags := TVL.BMPF_FIXED);",
					0, 0, visuCanvasSize.Width, visuCanvasSize.Height, strSplit[strSplit.Length - 1]));
			}

			sbMethodBody.AppendLine("END_IF");

			foreach(FlatVisualElementEntry entry in _context.AllElementsFlat)
			{
				IVisualElem element = entry.Element;
				ITypeNodeTree typeNodeTree = _context.DescriptionTrees.GetTypeNodeTree(element.Identification);

				// Elements that this target does not support produce no code and no error here.
				if (TargetVisuLightHelper.IsSupportedTargetVisuLightElement(element.ElementName))
				{
					TargetVisuLightHelper.GenerateCode(sbMethodBody, _sbErrors, element, 
						entry.ElementIndexOrID, typeNodeTree, visu.MetaObject, 
						visStyle, ref _iMaxNumOfPolygonPoints, ref _iMaxNumOfPolylinePoints,
						ref sharedBufElems);
				}
			}

			// This closes the begin-paint block above, so the same flag test guards both calls.
			sbMethodBody.AppendLine("IF (dwFlags AND TVL.PF_FROMFRAME) = 0 THEN");
			sbMethodBody.AppendLine("TVL.SysGraphicLightEndPaint(hDisplayContext, _stVisuName, 0);");
			sbMethodBody.AppendLine("END_IF");

			ISequenceStatement exprST = LMHelp.Builder.ParseSTSnippet(sbMethodBody.ToString(), true);
			paintStst.AddStatement(exprST);
		}

		/// <summary>
		/// Generates error indicating code.
		/// </summary>
		/// <param name="globalErrorChecks">Global error checks.</param>
		private void GenerateErrorCode(GlobalErrorChecks globalErrorChecks)
		{
			Debug.Assert(globalErrorChecks != null, "globalErrorChecks != null");

			Method initMethod = _visuFb.GetMethod("Initialize");
			initMethod.AssureImplementation(LMBuilder);
			initMethod.Implementation.AddStatement(globalErrorChecks.ErrorStatements(LMHelp));
		}

		/// <summary>
		/// Gets the language model builder from the context.
		/// </summary>
		private ILanguageModelBuilder3 LMBuilder
		{
			get
			{
				return _context.LMHelp.Builder;
			}
		}

		/// <summary>
		/// Gets the language model helper from the context.
		/// </summary>
		private LanguageModelHelper LMHelp
		{
			get
			{
				return _context.LMHelp;
			}
		}

		#region private Fields

		/// <summary>Context of the code generation.</summary>
		readonly CodeGenContext _context;

		/// <summary>The visu function block.</summary>
		readonly FunctionBlock _visuFb;

		/// <summary>Kind of interpretation of the visualization.</summary>
		readonly VisualUsageType _usage;

		/// <summary>Maximum number of points for polygons.</summary>
		int _iMaxNumOfPolygonPoints;
		/// <summary>Maximum number of points for polyline.</summary>
		int _iMaxNumOfPolylinePoints;

		/// <summary>Buffer for error messages.</summary>
		StringBuilder _sbErrors = new StringBuilder(2000);

		#endregion
	}
}
