/*
 * Supplies three input assistant categories for SFC editing. The first collects jump labels from
 * an object's SFC implementation, the second lists action qualifiers taken from the Boolean inputs
 * of the SFCActionControl signature, and the third lists the sub-objects of the current object.
 * Each category builds its items again from the project handle and object GUID on every GetItems
 * call and caches no items. IsEmpty calls GetItems, so it costs a full build. The qualifier and
 * sub-object categories return null rather than an empty array when nothing is found.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Components;
using System.Diagnostics;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.SFCObject
{
	/// <summary>
	/// Jump-label category; its display name comes from resources, and the setter can replace it.
	/// </summary>
	[TypeGuidAttribute("{7D940416-942F-460e-AABC-086AC7347B38}")]
	public class SFCJumpLabelsInputAssistantCategory : PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory
	{
		string _stName;

		public SFCJumpLabelsInputAssistantCategory()
		{
			_stName = Strings.GetString("InputAssistantCategory.Labels.Name");
		}

		#region IInputAssistantCategory Members

		public string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				_stName = value;
			}
		}

		public bool EnableStructuredView
		{
			get { return false; }
		}

		public bool Sorted
		{
			get { return false; }
		}

		/// <summary>
		/// Builds the whole label list only to test whether it has entries.
		/// </summary>
		public bool IsEmpty(int nProjectHandle, System.Guid objectGuid)
		{
			PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
			return items == null || items.Length == 0;
		}

		public PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, System.Guid objectGuid)
		{
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
			System.Type[] embeddedTypes = stub.EmbeddedObjectTypes;
			// The index i selects both the type and the embedded object, so this relies on
			// EmbeddedObjects having the same order as EmbeddedObjectTypes.
			for (int i = 0; i < embeddedTypes.Length; i++)
			{
				if (typeof(ISFCImplementationObject).IsAssignableFrom(embeddedTypes[i]))
				{
					// The object is read only after an SFC implementation type is found, and only
					// the first match is used. Without one, the method returns null.
					IObject obj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object;
					ISFCImplementationObject sfcImplObj = obj.EmbeddedObjects[i] as ISFCImplementationObject;
                    // The collector visits the element tree from the root and gathers its label
                    // items.
                    SFCLabelItemCollector visitor = new SFCLabelItemCollector();
                    ((ISFCElement)sfcImplObj.Root).Accept(visitor);
                    return visitor.Items;
				}
			}
			return null;
		}

		#endregion
	}
	
	/// <summary>
	/// Qualifier category; its flags are fixed and it has no structured view, no arguments and no
	/// sorting.
	/// </summary>
	[TypeGuidAttribute("{34EC8F59-E7F5-49ca-9CB3-12A62137035F}")]
	public class QualifierInputAssistantCategory : PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory2
	{
		string _stName;

		public QualifierInputAssistantCategory()
		{
			_stName = Strings.GetString("InputAssistantCategory.Qualifiers.Name");
		}

		#region IInputAssistantCategory Members

		public string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				_stName = value;
			}
		}

		#endregion

		#region IInputAssistantCategory2 Members

		public bool GetFlag(PELTELOR.ElreVia.InputAssistant.CategoryFlags cfFlag)
		{
			return false;
		}

		/// <summary>
		/// Flags cannot be set; the request is ignored.
		/// </summary>
		public void SetFlag(PELTELOR.ElreVia.InputAssistant.CategoryFlags cfFlag, bool bSetTrue)
		{

		}

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
			if (items == null || items.Length == 0)
				return true;
			return false;
		}

		public bool EnableWithArguments
		{
			get { return false; }
		}

		public bool Sorted
		{
			get { return false; }
		}

		#endregion

		#region IInputAssistantCategory Members

		public bool EnableStructuredView
		{
			get { return false; }
		}

		public PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, System.Guid objectGuid)
		{
			LList<PELTELOR.ElreVia.InputAssistant.IInputAssistantItem> aaiList = new LList<PELTELOR.ElreVia.InputAssistant.IInputAssistantItem>();

			IPreCompileContext context = null;
			SystemInstances.LanguageModelMgr.FindSignature(objectGuid, out context);
			IPrecompileScope2 scope = context.CreatePrecompileScope(objectGuid) as IPrecompileScope2;
			// The default signature name is used unless advanced library handling is active and
			// the object's SFC property gives a namespace. A namespace NS, for example, turns the
			// name into NS.SFCActionControl.
			string stSignature = "SFCActionControl";
			if (scope != null && !Common.UseSimpleLibraryHandling)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
				SFCProperty sfcProp = stub.GetProperty(SFCProperty.Guid) as SFCProperty;
				if (sfcProp != null && !string.IsNullOrEmpty(sfcProp.LibNamespace))
					stSignature = sfcProp.LibNamespace + ".SFCActionControl";
			}
			IExpression expr = null;
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stSignature, false, false, false, false);
			IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
			Debug.Assert(parser != null);

		    // Parsed as a full expression so that a dotted, namespaced name becomes a qualified
		    // name for FindSignatureGlobal.
		    expr = (parser as IParser2).ParseExpression();
			if (expr != null && scope != null)
			{
				ISignature sig = scope.FindSignatureGlobal(expr);
				
				if (sig != null)
				{
					// Only Boolean inputs that are not hidden from Intellisense become items,
					// listed by original name, without an icon, and in signature order.
					foreach (IVariable varInput in sig.AllInputs)
					{
						if (varInput.Type.Class == TypeClass.Bool
						    && !VisibilityUtil.IsHiddenVariable(varInput, GUIHidingFlags.Intellisense)
							)
							aaiList.Add(new SimpleInputAssistantItem(varInput.OrgName, null));
					}
				}
			}

			// Null rather than an empty array signals that no qualifiers were found.
			PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] aaiArray = null;
			if (aaiList.Count > 0)
				aaiArray = aaiList.ToArray();

			return aaiArray;
		}

		#endregion
	}

    /// <summary>
    /// Sub-object category; an optional predicate decides which sub-objects appear.
    /// </summary>
    public class LocalObjectsInputAssistantCategory : PELTELOR.ElreVia.InputAssistant.IInputAssistantCategory2
	{
		/// <summary>
		/// Receives the project handle and a sub-object GUID and returns whether that sub-object is
		/// listed.
		/// </summary>
		public delegate bool ValidObjectDelegate(int nProjectHandle, Guid objectGuid);

		string _stName;
		ValidObjectDelegate _filter;

        /// <summary>
        /// A null filter admits every sub-object.
        /// </summary>
        public LocalObjectsInputAssistantCategory(ValidObjectDelegate filter)
		{
			_stName = Strings.GetString("InputAssistantCategory.Subobjects.Name");
			_filter = filter;
		}

		#region IInputAssistantCategory Members

		public string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				_stName = value;
			}
		}

		#endregion

		#region IInputAssistantCategory2 Members

		public bool GetFlag(PELTELOR.ElreVia.InputAssistant.CategoryFlags cfFlag)
		{
			return false;
		}

		public void SetFlag(PELTELOR.ElreVia.InputAssistant.CategoryFlags cfFlag, bool bSetTrue)
		{

		}

		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
			PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
			if (items == null || items.Length == 0)
				return true;
			return false;
		}

		public bool EnableWithArguments
		{
			get { return false; }
		}

		public bool Sorted
		{
			get { return false; }
		}

		#endregion

		#region IInputAssistantCategory Members

		public bool EnableStructuredView
		{
			get { return false; }
		}

		public PELTELOR.ElreVia.InputAssistant.IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, System.Guid objectGuid)
		{
            LList<PELTELOR.ElreVia.InputAssistant.IInputAssistantItem> aaiList = new LList<PELTELOR.ElreVia.InputAssistant.IInputAssistantItem>();

			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

            System.Guid[] guidArray = stub.SubObjectGuids;
            // Items follow the order of SubObjectGuids; each admitted sub-object's stub supplies
            // its name and frame icon.
            foreach (System.Guid guid in guidArray)
			{
				if (_filter == null || _filter(nProjectHandle, guid))
				{
					IMetaObjectStub subStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				    aaiList.Add(new SimpleInputAssistantItem(subStub.Name, SystemInstances.Engine.Frame.GetIconForObject(subStub, false)));
				}
			}

			return aaiList.Count > 0 ? aaiList.ToArray() : null;
		}

		#endregion
	}
}
