using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// A class to check the visualization's constraints.
	/// </summary>
	internal class VisualConstraintChecker
	{
		/// <summary>
		/// Single shared instance. The same checker objects are reused for every visualization, so
		/// their state always comes from the most recent Init.
		/// </summary>
		private static VisualConstraintChecker _checker = null;
		private IList<IVisualConstraintChecker> _checkerList = new List<IVisualConstraintChecker>();

		/// <summary>
		/// This order is the order in which checkers run for each element and type node, and so the
		/// order in which errors are reported.
		/// </summary>
		private VisualConstraintChecker()
		{
			_checkerList.Add(new VisualElementTypeChecker());
			_checkerList.Add(new FontConstraintChecker());
			_checkerList.Add(new ColorConstraintChecker());
			_checkerList.Add(new ImageRefCountChecker());
			_checkerList.Add(new StyleImageRefCountChecker());
			_checkerList.Add(new GradientConstraintChecker());
			_checkerList.Add(new ButtonImagePositionChecker());
		}

		public static void AddConstraintChecker()
		{
		}

		/// <summary>
		/// Gets the one and only instance the class.
		/// </summary>
		public static VisualConstraintChecker Checker
		{
			get
			{
				if (_checker == null)
				{
					_checker = new VisualConstraintChecker();
				}
				return _checker;
			}
		}

		/// <summary>
		/// Checks the constraints of the visualization object.
		/// </summary>
		/// <param name="vo">The visualization object</param>
		/// <param name="targetProviders">A list of constraints provided by the active compiler</param>
		/// <param name="errorHandler">The interface to report errors</param>
		/// <param name="constraintCheckerCache">The cache that was created by previously checked containers</param>
		public void CheckVisualization(IVisualObject vo, IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler, IVisualConstraintCheckerCache constraintCheckerCache, PELTELOR.ElreVia.VisualStyles.IVisualizationStyle activeStyle)
		{
			System.Diagnostics.Debug.Assert(vo != null, "vo != null");
			System.Diagnostics.Debug.Assert(errorHandler != null, "errorHandler != null");

			FlatVisualElementList elementList = new FlatVisualElementList(vo.VisualElemList);

			// set the target constraints provider to all checkers
			foreach (IVisualConstraintChecker visuChecker in _checkerList)
			{
				// Checkers implementing IVisualConstraintChecker2 also get the cache, the meta
				// object and the active style. Their extended Init calls the basic Init itself, so
				// only one of the two runs here.
				IVisualConstraintChecker2 visuChecker2 = visuChecker as IVisualConstraintChecker2;
				if (visuChecker2 != null)
				{
					visuChecker2.Init(targetProviders, errorHandler, constraintCheckerCache, ((IObject)vo).MetaObject, activeStyle);
				}
				else
				{
					visuChecker.Init(targetProviders, errorHandler);
				}
			}

			// check each visual element
			foreach (FlatVisualElementEntry element in elementList)
			{
				// type specific attributes
				CheckTypeNodeTree(((IVisualElem9)element.Element).GetDescriptionTree(PELTELOR.ElreVia.VisualElem.VisualTargetType.GENERATE_CODE), element.Element, element.ElementIndexOrID._iElemIndexOrID);

				// update element
				element.Element.Update(VisualUpdateFlags.VU_IGNOREATTRIBUTES);
			}
		}

		// check typenode tree of visu element
		private void CheckTypeNodeTree(ITypeNodeTree tntree, IVisualElem elem, int iElemIndexOrID)
		{

			// check element 
			foreach (IVisualConstraintChecker checker in _checkerList)
			{
				// check element
				if (checker.CheckOnlyElement())
				{
					// Element-level checkers get a null node, so their errors are reported at the
					// element position without a type node id.
					checker.Check(null, elem, iElemIndexOrID);
				}
			}

			// Checkers that return false from CheckOnlyElement run once per type node of the tree
			// and never with a null node.
			foreach (ITypeNode tn in tntree.TypeNodes)
			{
				// check element typenodes
				CheckTypeNode(tn, elem, iElemIndexOrID);
			}
		}

		// check typenode tree of visu element
		private void CheckTypeNode(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
		{
			foreach (IVisualConstraintChecker checker in _checkerList)
			{
				// check typenode
				if (!checker.CheckOnlyElement())
				{
					checker.Check(node, elem, iElemIndexOrID);
				}
			}

			// Depth-first: each node is checked before its children.
			foreach (ITypeNode tn in (IEnumerable)node)
			{
				// check typenode childs
				CheckTypeNode(tn, elem, iElemIndexOrID);
			}
		}

	}

	/// <summary>
	/// All checkers derive from this class.
	/// </summary>
	internal abstract class BaseConstraintChecker : IVisualConstraintChecker
	{
	
		/// <summary>
		/// Initializes the checker with the current target's constraints
		/// </summary>
		/// <param name="targetProviders">List of target constraint providers, a provider is given for constraint types of set of instructions</param>
		/// <param name="errorHandler">Interface to report error</param>
		public abstract void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler);

		/// <summary>
		/// Checks whether only elements will be checked.
		/// </summary>
		/// <returns>true if onlye visu elements will be checked</returns>
		public abstract bool CheckOnlyElement();

		/// <summary>
		/// The checking method. If node is null then the method is called our element and not typenode.
		/// </summary>
		/// <param name="node">The visu element's typenode</param>
		/// <param name="elem">The visu element</param>
		/// <param name="iElemIndexOrID">The element index or ID</param>
		public abstract void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID);

		/// <summary>
		/// Finds the target constraints provider in the list of target providers.
		/// </summary>
		public static IAvailableTargetConstraintsProvider5 FindTargetConstraintProvider(IAvailableTargetProvider[] targetProviders)
		{
			// Returns the first provider that implements IAvailableTargetConstraintsProvider5, or
			// null when there is none. targetProviders must not be null.
			foreach (IAvailableTargetProvider targetProvider in targetProviders)
			{
				if (targetProvider is IAvailableTargetConstraintsProvider5)
				{
					return (IAvailableTargetConstraintsProvider5)targetProvider;
				}
			}
			return null;
		}


		/// <summary>
		/// Gets the position of a visual element to report errors.
		/// </summary>
		/// <param name = "iElemIndexOrID">The element index or id</param>
		/// <param name = "node">The visual element's typenode. Used for extracting the typenode's inherit path</param>
		protected long GetSourcePosition(int iElemIndexOrID, ITypeNode node)
		{
			VisualElemIndexOrID oidx = new VisualElemIndexOrID();
			oidx._iElemIndexOrID = iElemIndexOrID;

			VisualSourcePosition sp = VisualSourcePosition.GetCompilePositionForElement(oidx);
			// Without a node, only the element index or ID goes into the position.
			if (node != null)
				sp.TypeNodeId = node.IdNumber;

			sp.VisuInitMethod = true;

			return sp.Position;
		}
	}

	internal abstract class StlyeBaseConstraintChecker : BaseConstraintChecker, IVisualConstraintChecker2
	{
		protected IVisualizationStyle _style;
		protected IMetaObject _metaObject;
		protected IVisualConstraintCheckerCache _constraintCheckerCache;

		public void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler, IVisualConstraintCheckerCache constraintCheckerCache, IMetaObject metaObject, PELTELOR.ElreVia.VisualStyles.IVisualizationStyle activeStyle)
		{
			// Style, meta object and cache are stored before the basic Init runs, so Init
			// overrides and later checks can use them.
			_style = activeStyle;
			_metaObject = metaObject;
			_constraintCheckerCache = constraintCheckerCache;
			Init(targetProviders, errorHandler);
		}


	}

	/// <summary>
	/// Checks if the type name of visualization elements are supported by the target.
	/// </summary>
	internal class VisualElementTypeChecker : BaseConstraintChecker, IVisualConstraintChecker2
	{

		/// <summary>
		/// Only the keys are used; all values are null. The tables are filled from '|'-separated
		/// name lists supplied by the target constraints provider.
		/// </summary>
		private Hashtable _htAvailableElements;
		private Hashtable _htNotAvailableElements;
		private Hashtable _htInverseAvailableElements;
		private IVisualErrorHandler _errorHandler;
		private IMetaObject _metaObject;

		private bool _bTargetVisuLight;

		public VisualElementTypeChecker()
		{
		}

		/// <summary>
		/// Initializes the checker with the current target's constraints
		/// </summary>
		/// <param name="targetProviders">List of target constraint providers, a provider is given for constraint types of set of instructions</param>
		/// <param name="errorHandler">Interface to report error</param>
		public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
		{
			IAvailableTargetConstraintsProvider2 targetConstraintProvider = FindTargetConstraintProvider(targetProviders);
			// Without a constraints provider all three tables end up null, and Check reports
			// nothing.
			if (targetConstraintProvider != null)
			{
				string stNoneAvailableElements = targetConstraintProvider.NotAvailableTargetVisualElements;
				string stAvailableElements = targetConstraintProvider.AvailableTargetVisualElements;
				string stAvailableInverseElements = String.Empty;
				if (targetConstraintProvider is IAvailableTargetConstraintsProvider3)
				{
					stAvailableInverseElements = ((IAvailableTargetConstraintsProvider3)targetConstraintProvider).InverseAvailableTargetVisualElements;
				}

				_htAvailableElements = new Hashtable();
				_htNotAvailableElements = new Hashtable();
				_htInverseAvailableElements = new Hashtable();

				// Hashtable.Add throws ArgumentException on a duplicate key, so a name must not
				// repeat within one list. For example, "Line|Polygon" yields the keys Line and
				// Polygon.
				if (!String.IsNullOrEmpty(stNoneAvailableElements))
				{
					string[] strList = stNoneAvailableElements.Split('|');
					foreach (string st in strList)
					{
						_htNotAvailableElements.Add(st, null);
					}
				}
				if (!String.IsNullOrEmpty(stAvailableElements))
				{
					string[] strList = stAvailableElements.Split('|');
					foreach (string st in strList)
					{
						_htAvailableElements.Add(st, null);
					}
				}
				if (!String.IsNullOrEmpty(stAvailableInverseElements))
				{
					string[] strList = stAvailableInverseElements.Split('|');
					foreach (string st in strList)
					{
						_htInverseAvailableElements.Add(st, null);
					}
				}
			}
			else
			{
				_htAvailableElements = null;
				_htNotAvailableElements = null;
				_htInverseAvailableElements = null;
			}
			_errorHandler = errorHandler;
		}


		/// <summary>
		/// Checks whether only elements will be checked.
		/// </summary>
		/// <returns>true if only visu elements will be checked</returns>
		public override bool CheckOnlyElement()
		{
			return true;
		}

		private bool HasOnlyInverseElements()
		{
			// Also true when the available list is empty.
			foreach (string key in _htAvailableElements.Keys)
			{
				if (!_htInverseAvailableElements.ContainsKey(key))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The checking method. If node is null then the method is called our element and not typenode.
		/// </summary>
		/// <param name="node">The visu element's typenode</param>
		/// <param name="elem">The visu element</param>
		/// <param name="iElemIndexOrID">The element index or ID</param>
		public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
		{
			// The inverse table is null only together with the other two, because all three are
			// set in the same branch.
			if (_htAvailableElements != null &&
				_htNotAvailableElements != null)
			{
				bool bErrorHappened = false;

				bool bPropertyErrorHappened = false;

				string stName = String.Empty;

				// When m_StaticType has a value, the name used by the inverse and light checks
				// comes from it, e.g. VISU_ST_CIRCLE gives "Ellipse". Otherwise ElementName is
				// used.
				IVisualElemMember staticTypeMember = elem.GetVisualElemMember("m_StaticType");

				// fix element type names for rectangle specific types
				if (staticTypeMember != null && staticTypeMember.Value != null)
				{
					string stElemType = staticTypeMember.Value.ToString();
					if (stElemType == "VISU_ST_RECTANGLE") 
					{
						stName = "Rectangle";
					}
					if (stElemType == "VISU_ST_ROUNDRECT") 
					{
						stName = "Rounded Rectangle";
					}
					else if (stElemType == "VISU_ST_CIRCLE")
					{
						stName = "Ellipse";
					}
					else if (stElemType == "VISU_ST_LINE")
					{
						stName = "Line";
					}
					else if (stElemType == "VISU_PT_POLYGON")
					{
						stName = "Polygon";
					}
					else if (stElemType == "VISU_PT_POLYLINE")
					{
						stName = "Polyline";
					}
					else if (stElemType == "VISU_PT_POLYBEZIERS")
					{
						stName = "Curve";
					}
				}
				else
				{
					stName = elem.ElementName;
				}

				// behavior 
				// if no accepted element is in the list 
				// check against inverse list

				if (_htInverseAvailableElements.ContainsKey(stName) &&
					!_htAvailableElements.ContainsKey(stName))
				{
					// A name on the inverse list is rejected unless the available list names it
					// too.
					bErrorHappened = true;
				}
				
			
				// Unlisted ElementNames are rejected only when the available list holds at least
				// one name outside the inverse list. If every available name is an inverse name,
				// only the inverse test applies.
				if (_htAvailableElements.Count > 0 &&
					!HasOnlyInverseElements() &&
					!_htAvailableElements.ContainsKey(elem.ElementName))
				{
					bErrorHappened = true;
				}
				// The not-available list rejects an element even if another list accepts it.
				// Several failed tests still produce a single message.
				if (_htNotAvailableElements.Count > 0 &&
					_htNotAvailableElements.ContainsKey(elem.ElementName))
				{
					bErrorHappened = true;
				}

				// The light checks run only when no error was found yet, so this method reports at
				// most one unsupported-element message per element.
				if (!bErrorHappened && _bTargetVisuLight)
				{
					// we only have to do the following checks if the element is supported by visu light in general
					if (!TargetVisuLightHelper.IsSupportedTargetVisuLightElement(stName)) 
					{
						bErrorHappened = true;
					}
					else
					{
						if (elem is IVisualElem5)
						{
							// check whether there is some property not supported by visu light
							IVisualElemMemberList visuElemMemberList = ((IVisualElem5)elem).MemberList;
							TargetVisuLight visuLight = new TargetVisuLight(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
							// The loop does not stop at the first unsupported member. Any number
							// of them gives one property message.
							for (int i = 0; i < visuElemMemberList.Count; i++)
							{
								IVisualElemMember visuElemMember = visuElemMemberList[i];
								if (!visuLight.IsSupportedElementMember(elem, visuElemMember.Id, false))
								{
									// element member not supported by target
									bPropertyErrorHappened = true;
								}
							}
						}
					}
				}

				// An element can get both messages. Both use AUTOMATIC severity, so terminal
				// targets see warnings and all others see errors.
				if (bErrorHappened)
				{
					string stError = String.Format(Strings.UnsupportedElementType_Error, stName);
					_errorHandler.AddError(VisualErrorSeverity.AUTOMATIC, stError, GetSourcePosition(iElemIndexOrID, node));
				}

				if (bPropertyErrorHappened)
				{
					string stError = Strings.VisuLightNotSupportedProperty_Error;
					_errorHandler.AddError(VisualErrorSeverity.AUTOMATIC, stError, GetSourcePosition(iElemIndexOrID, node));
				}
			}
		}
				
		public void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler, IVisualConstraintCheckerCache constraintCheckerCache, IMetaObject metaObject, PELTELOR.ElreVia.VisualStyles.IVisualizationStyle activeStyle)
		{
			// _metaObject must be set before TargetVisuLight is built. The light flag is only
			// updated through this overload.
			_metaObject = metaObject;
			TargetVisuLight visuLight = new TargetVisuLight(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
			_bTargetVisuLight = visuLight.IsTargetVisuLight();
			Init(targetProviders, errorHandler);
		}
	}

	/// <summary>
	/// Base class for checkers that count the references to images of the image pool.
	/// </summary>
	internal class ImageRefCountCheckerBase : StlyeBaseConstraintChecker
	{
		protected IVisualErrorHandler _errorHandler;

		public ImageRefCountCheckerBase()
		{
		}

		public override void Init(IAvailableTargetProvider[] targetProviders, IVisualErrorHandler errorHandler)
		{
			_errorHandler = errorHandler;
		}

		public override bool CheckOnlyElement()
		{
			return false;
		}

		public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
		{
		}

		/// <summary>
		/// Adds a reference to an image pool item if the image can be found.
		/// </summary>
		/// <param name="stImageId">The id of the image</param>
		/// <param name="fromStyle">true if the image is searched for a style entry</param>
		/// <param name="referencingElem">The visu element that references the image</param>
		/// <returns>true if the image was found</returns>
		protected bool AddImagePoolItem(string stImageId, bool fromStyle, IVisualElem referencingElem)
		{
			Debug.Assert(referencingElem != null, "referencingElem != null");

			IImagePoolSearcher ips = (IImagePoolSearcher)ComponentManager.Singleton.CreateInstance(Guids.ImagePoolSearcher);
			IVisualConstraintCheckerCache2 cache = _constraintCheckerCache as IVisualConstraintCheckerCache2;

			// Style images are searched against the cache's project and application when the cache
			// implements IVisualConstraintCheckerCache2. Otherwise they are searched against the
			// checked object, with the style flag passed as false.
			if (fromStyle && cache != null)
			{
				ips.Initialize(cache.ProjectHandle, cache.ApplicationGuid, true);
			}
			else
			{
				ips.Initialize(_metaObject.ProjectHandle, _metaObject.ObjectGuid, false);
			}
			IImagePoolObject ipo = ips.SearchForImagePool(stImageId);
			if (ipo != null)
			{
				// Only the last dot-separated part is kept, in lowercase. For example, "A.B.Valve"
				// becomes "valve", so names that differ in prefix or case count as the same item
				// of that pool.
				string[] stParts = stImageId.Split('.');

				ItemObjectInfo imageItemInfo = new ItemObjectInfo(((IObject)ipo).MetaObject, stParts[stParts.Length - 1].ToLowerInvariant());
				// The reference records the referencing object together with the element's current
				// size and scale type.
				ObjectInfo referencedObjectInfo = new ObjectInfoWithImageSize(_metaObject, GetElementSize(referencingElem), GetScaleType(referencingElem));
				_constraintCheckerCache.AddToRefCounter(imageItemInfo, referencedObjectInfo);

				return true;
			}
			return false;
		}

		private static Size GetElementSize(IVisualElem elem)
		{
			Debug.Assert(elem != null, "elem != null");
			Rectangle rect = Rectangle.Empty;
			elem.GetRect(ref rect, true, true);
			return rect.Size;
		}

		private static ScaleType GetScaleType(IVisualElem elem)
		{
			// An attribute on the installed element takes precedence, then the first type node
			// with the attribute, then Unlimited.
			IVisualElementIdentification ident = Common.VisualElementRepository.FindInstalledElement(elem.TypeName);
			Debug.Assert(ident != null, "ident != null");
			if (ident is IVisualElementIdentification5)
			{
				// The target specifies the scale type explicitly
				IVisualElementIdentification5 ident5 = ident as IVisualElementIdentification5;
				if (ident5 != null && ident5.HasAttribute("ReferencedImageScaleType"))
				{
					return ParseScaleType(ident5.GetAttributeValue("ReferencedImageScaleType"));
				}
			}
			ITypeNode[] typeNodes = Utilities.FindTypeNodesByAttribute(elem.DescriptionTree, "ReferencedImageScaleType");
			// The target specifies the scale type implicitly, for example: 
			// <inherit name="RectElementConstraintList.xml" />
			if (typeNodes != null && typeNodes.Length > 0 && typeNodes[0] is IBasicTypeNode)
			{
				IBasicTypeNode bn = typeNodes[0] as IBasicTypeNode;
				// Only a string value on the first matching node is used. Any other value falls
				// through to Unlimited.
				if (bn.Value is string)
				{
					return ParseScaleType((string)bn.Value);
				}
			}
			// By default: unlimited
			return ScaleType.Unlimited;
		}

		private static ScaleType ParseScaleType(string value)
		{
			// Matching ignores case, so "fixed" gives Fixed. Any other text gives Unlimited. value
			// must not be null.
			if (value.Equals("ANISOTROPIC", StringComparison.OrdinalIgnoreCase))
				return ScaleType.Anisotropic;
			if (value.Equals("FIXED", StringComparison.OrdinalIgnoreCase))
				return ScaleType.Fixed;
			return ScaleType.Unlimited;
		}
	}

	/// <summary>
	/// Counts the references to images that are required by the style entries of a visu element.
	/// </summary>
	internal class StyleImageRefCountChecker : ImageRefCountCheckerBase
	{
		public StyleImageRefCountChecker()
		{
		}

		public override bool CheckOnlyElement()
		{
			// Runs once per element, unlike the base class, which runs for every type node.
			return true;
		}

		public override void Check(ITypeNode node, IVisualElem elem, int iElemIndexOrID)
		{
			IStyleEntriesVisualElementAttributesEvaluator preEvaluator = (IStyleEntriesVisualElementAttributesEvaluator)ComponentManager.Singleton.CreateInstance(Guids.StyleElementAttributesEvaluator);
			preEvaluator.Intialize(elem.TypeName);

			foreach (IReferencedStyleEntry entry in preEvaluator.AllRequiredStyleEntries())
			{
                if (entry.Type == VisualizationStyleEntryType.Image)
				{
					string stItem = entry.StyleEntryName;
					// Found images are counted in the cache as a side effect. Each required image
					// that is not found produces one error.
					if (!AddImagePoolItem(stItem, true, elem))
					{
						string stError = String.Empty;
						// The message names the active style when there is one, and uses a variant
						// without a style name otherwise.
						if (_style != null)
						{
							string stStyleName = _style.Identification.LocalizedDisplayName;
							stError = String.Format(Strings.RequiredStyleImage_Error, stItem, stStyleName, elem.ElementName);
						}
						else
						{
							stError = String.Format(Strings.RequiredNoneStyleImage_Error, stItem, elem.ElementName);
						}
						_errorHandler.AddError(VisualErrorSeverity.AUTOMATIC, stError, GetSourcePosition(iElemIndexOrID, node));
					}
				}
			}
		}
	}	

}
