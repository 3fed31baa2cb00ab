/*
 * Wraps a visual object so callers can read the variables, declaration text and error messages of
 * its interface, each obtained by parsing the object's interface text on every call. Initialize
 * must run before any other method of VisualInterfaceService, which otherwise throws. The file
 * also holds small value types: an error message with position and severity, a visualization
 * reference keyed by object guid and project handle, a reference error record, and a library
 * inserter that only forwards to a helper.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;


namespace PELTELOR.ElreVia.VisualObject
{
	[TypeGuid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}")]
	public class VisualInterfaceService : IVisualInterfaceService3
	{
		/// <summary>
		/// Set only by Initialize; every public method checks it for null and throws before use.
		/// </summary>
		IVisualObject _vo;

		#region public

		public void Initialize(IVisualObject vo)
		{
			if (vo == null)
			{
				throw new ArgumentNullException("vo");
			}

			this._vo = vo;
		}

		public IVisualInterfaceVariable[] GetVariables(GetVariablesRequest req)
		{
			if (this._vo == null)
			{
				throw new Exception("The instance is not initialized correctly");
			}

			// Only these four request kinds are accepted; any other enum value is rejected before
			// any parsing happens.
			if (req != GetVariablesRequest.All &&
				req != GetVariablesRequest.All2 &&
				req != GetVariablesRequest.Inputs &&
				req != GetVariablesRequest.InputsOutputs)
			{
				throw new ArgumentOutOfRangeException("req");
			}

			VisualizationInterfaceInfo vii = VisualizationInterfaceInfo.CreateIfNeeded(this._vo.Interface.Text, req);
			// An interface that cannot be built gives an empty array, not null, so callers never
			// need a null check.
			if (vii == null)
			{
				return new IVisualInterfaceVariable[0];
			}

			VarInfo[] vis = vii.Variables;
			if (vis == null)
			{
				return new IVisualInterfaceVariable[0];
			}

			// Inputs filters by vartype alone and skips the redirect check that the other requests
			// go through.
			if (req == GetVariablesRequest.Inputs)
			{
				return GetOnlyInputs(vis);
			}

			// For All, All2 and InputsOutputs, only variables that IsRedirectedVariable accepts
			// for the same request are kept.
			LList<VarInfo> vilDirect = new LList<VarInfo>();
			foreach (VarInfo vi in vis)
			{
				if (vii.IsRedirectedVariable(vi, req))
				{
					vilDirect.Add(vi);
				}
			}

			// Passing true for All2 marks every returned variable as an input, whatever its own
			// vartype.
			return ConvertVarInfosToVisualInterfaceVariables(vilDirect.ToArray(), req == GetVariablesRequest.All2);
		}

		private IVisualInterfaceVariable[] GetOnlyInputs(VarInfo[] vis)
		{
			LList<VarInfo> vilInputs = new LList<VarInfo>();
			foreach (VarInfo vi in vis)
			{
				if (vi.vartype == Operator.Input)
				{
					vilInputs.Add(vi);
				}
			}

			return ConvertVarInfosToVisualInterfaceVariablesSimple(vilInputs.ToArray());
		}

		private static VisualInterfaceVariable[] ConvertVarInfosToVisualInterfaceVariables(VarInfo[] vis, bool bAsInInputFb)
		{
			Debug.Assert(vis != null);

			VisualInterfaceVariable[] ret = new VisualInterfaceVariable[vis.Length];
			for (int i = 0; i < vis.Length; i++)
			{
				VarInfo vi = vis[i];
				// Example: an Output variable gets false under All or InputsOutputs and true under
				// All2, while Input and InOut variables always get true.
				bool bIsIn = bAsInInputFb || vi.vartype == Operator.Input || vi.vartype == Operator.InOut;
				ret[i] = new VisualInterfaceVariable(vis[i], bIsIn);
			}

			return ret;
		}

		private static VisualInterfaceVariable[] ConvertVarInfosToVisualInterfaceVariablesSimple(VarInfo[] vis)
		{
			Debug.Assert(vis != null);

			VisualInterfaceVariable[] ret = new VisualInterfaceVariable[vis.Length];
			for (int i = 0; i < vis.Length; i++)
			{
				// Used only by GetOnlyInputs, so the flag is false here even though each entry has
				// vartype Input.
				ret[i] = new VisualInterfaceVariable(vis[i], false);
			}

			return ret;
		}

		public string GetDeclarationForLanguageModel()
		{
			if (this._vo == null)
			{
				throw new Exception("The instance is not initialized correctly");
			}

			VisualizationInterfaceInfo vii;
			// The dialog flag is taken from the meta object only from this compiler version on;
			// older versions always parse as a non-dialog visualization.
			if (CompilerVersions.GE_V33_2_0)
			{
				vii = VisualizationInterfaceInfo.CreateIfNeeded(_vo.Interface.Text, Utilities.IsDialogVisualization(_vo.MetaObject));
			}
			else
			{
				vii = VisualizationInterfaceInfo.CreateIfNeeded(_vo.Interface.Text, false);
			}

			if(vii == null)
			{
				// An unreadable interface yields an empty declaration rather than null.
				return string.Empty;
			}

			return vii.InterfaceAsReferenceString;
		}

		public IVisualInterfaceErrorMessage[] GetErrorMessages()
		{
			if (this._vo == null)
				throw new Exception("The instance is not initialized correctly");

			bool isDialog = Utilities.IsDialogVisualization(this._vo.MetaObject);
			VarInfoInterfaceHelper helper =
				new VarInfoInterfaceHelper(isDialog ? GetVariablesRequest.InputsOutputs : GetVariablesRequest.All);

			helper.ParseInterface(this._vo.MetaObject.Name, _vo.Interface.Text, false);

			return helper.Messages;
		}
		#endregion
	}

	public class VisualInterfaceErrorMessage : IVisualInterfaceErrorMessage
	{
		private string _stMessage;
		private long _lSourcePosition;
		private Severity _severity;

		public VisualInterfaceErrorMessage(string stMessage, long lSourcePos, Severity severity)
		{
			if (stMessage == null)
			{
				throw new ArgumentNullException("stMessage");
			}

			this._stMessage = stMessage;
			this._lSourcePosition = lSourcePos;
			this._severity = severity;
		}

		public long SourcePosition
		{
			get
			{
				return this._lSourcePosition;
			}
		}

		public string Message
		{
			get
			{
				return this._stMessage;
			}
		}

		public Severity Severity
		{
			get
			{
				return this._severity;
			}
		}
	}


	/// <summary>
	/// Identifies a visualization by object guid and project handle; the name and usage type are
	/// read from the object manager once, at construction, while the flags can change afterwards
	/// through their setters.
	/// </summary>
	public class VisualizationReference : IVisualObjectId
	{
		private bool _bDirectRef;
		private Guid _gdVis;
		private int _nProjectHandleVis;
		private string _stName;
		private bool _bRefByInstance;
		private VisualUsageType _usageType;
		private bool _bRefByFrame;
		private Guid _gdApp;

		/// <summary>
		/// Has no constructor argument; it stays false until the setter is used.
		/// </summary>
		private bool _referencesStandardDialogs;

		public VisualizationReference(Guid gdVisu, int nProjectHandle, bool bDirect, bool bFrameReferenced, Guid gdApp)
		{
			this._gdVis = gdVisu;
			this._nProjectHandleVis = nProjectHandle;
			this._bDirectRef = bDirect;
			this._bRefByInstance = false;

			// name
			PELTELOR.ElreVia.Core.Objects.IMetaObjectStub vis = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdVisu);
			// Stored here, so VisualizationName keeps the name read at construction and does not
			// look it up again.
			this._stName = vis.Name;

			// getting the usage type
			VisualProperty prop = vis.GetProperty(VisualProperty.Guid) as VisualProperty;
			// Screen is the fallback when the object has no VisualProperty.
			VisualUsageType usageType = VisualUsageType.Screen;
			if (prop != null)
			{
				usageType = prop.UsageType;
			}

			this._usageType = usageType;
			this._bRefByFrame = bFrameReferenced;
			this._gdApp = gdApp;
		}

		/// <summary>
		/// References built this way always count as neither direct nor frame-only.
		/// </summary>
		public VisualizationReference(IVisualObjectId objId, Guid gdApp)
			: this(objId.VisualObject, objId.ProjectHandle, false, false, gdApp)
		{

		}

		public bool DirectlyReferenced
		{
			get
			{
				return this._bDirectRef;
			}
		}

		public bool ReferencedByFrameOnly
		{
			get
			{
				return this._bRefByFrame;
			}
			set
			{
				this._bRefByFrame = value;
			}
		}

		public bool ReferencedByInstance
		{
			get
			{
				return this._bRefByInstance;
			}
			set
			{
				this._bRefByInstance = value;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return this._gdVis;
			}
		}

		public int ProjectHandle
		{
			get
			{
				return this._nProjectHandleVis;
			}
		}

		public string VisualizationName
		{
			get
			{
				return this._stName;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (obj is VisualizationReference == false)
			{
				return false;
			}

			VisualizationReference visRef = (VisualizationReference)obj;
			// Only guid and project handle are compared; name, flags and application guid are
			// ignored, so references from different applications compare equal.
			return visRef._gdVis == this._gdVis && visRef._nProjectHandleVis == this._nProjectHandleVis;
		}
		public override int GetHashCode()
		{
			// Hashes the same two fields Equals compares, which keeps the two consistent for
			// hash-based collections.
			return this._gdVis.GetHashCode() ^ this._nProjectHandleVis.GetHashCode();
		}

		public override string ToString()
		{
			return "VisuRef: " + this._stName;
		}

		public string PouName
		{
			get
			{
				// Unlike VisualizationName, the stub is fetched again on every read.
				PELTELOR.ElreVia.Core.Objects.IMetaObjectStub visMetaObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(this._nProjectHandleVis, this._gdVis);

				if (CompilerVersions.GE_V33)
				{
					// From this compiler version on, the full name also depends on the application
					// guid passed at construction.
					return Common.GetVisuTypename(VisuNameUtils.GetFullVisuname(visMetaObject, _gdApp));
				}

				return Common.GetVisuTypename(PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.VisuNameUtilsBefore33.GetFullVisuname(visMetaObject));
			}
		}

		public VisualUsageType UsageType
		{
			get
			{
				return this._usageType;
			}
		}

		public bool ReferencesStandardInputDialogs
		{
			get
			{
				return this._referencesStandardDialogs;
			}
			set
			{
				this._referencesStandardDialogs = value;
			}
		}

		#region IVisualObjectId Members

		public Guid VisualObject
		{
			get { return this._gdVis; }
		}

		#endregion
	}

	public class VisualizationReferenceError
	{
		private string _stError;
		private long _lPos;

		public VisualizationReferenceError(string stError, long lPos)
		{
			if (stError == null)
			{
				throw new ArgumentNullException("stError");
			}

			this._stError = stError;
			this._lPos = lPos;
		}

		public string Error
		{
			get
			{
				return this._stError;
			}
		}

		public long Position
		{
			get
			{
				return this._lPos;
			}
		}
	}


	[TypeGuid("{202F43F7-A2DC-4203-9B33-6560DEFAFF3C}")]
	public sealed class VisuUserMgmtLibraryInserter : IVisuUserMgmtLibraryInserter
	{
		public void TryToInsertVisuUserMgmtLibrary(int nProjectHandle, Guid visualManagerObjectGuid)
		{
			// Forwards both arguments unchanged; all of the work happens in the utility method.
			VisualModeHelperUtilities.TryToInsertVisuUserMgmtLibrary(nProjectHandle, visualManagerObjectGuid);
		}
	}
}
