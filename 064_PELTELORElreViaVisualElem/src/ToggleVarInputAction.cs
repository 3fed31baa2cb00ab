/*
 * An input action that inverts a boolean variable when a visualization input fires. The variable
 * expression is edited in ToggleVarInputActionControl through Load and Save, and stored with an
 * error text computed at save time. GenerateSTCode turns it into ST code. For the integrated
 * visualization, GetVariables exposes the expression as one writable bool slot, and Execute
 * negates that slot through the online manager. The search-and-replace members, the web XML
 * snippet and the ST snippets all read or rewrite the same stored variable text.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisualElem
{
	[TypeGuid("{9DCC475D-E53E-4DD3-ABD9-995BF52D466F}")]
    [StorageVersionAttribute("3.3.0.0")]
    public class ToggleVarInputAction : GenericObject2, IValidatableInputAction, IIntegratedVisuInputAction, IInputAction2, IInputAction3, IInputAction4
	{
		/// <summary>
		/// Serialized under ToggleVariable and copied on duplication. Null or whitespace means no
		/// variable is configured.
		/// </summary>
		[DefaultSerialization("ToggleVariable")]
        [DefaultDuplication(DuplicationMethod.copy)]
        [StorageVersionAttribute("3.3.0.0")]
        private String _stVariableToToggle;
        [DefaultSerialization("Error")]
        [DefaultDuplication(DuplicationMethod.copy)]
        [StorageVersionAttribute("3.3.0.0")]
        private String _stError;
        /// <summary>
        /// Not serialized and set only by Load. GetInputInterfaceVars uses it to find the owning
        /// visual object, so Save depends on a prior Load.
        /// </summary>
        private Guid _gdOwningObject;

		public override string ToString()
		{
			return _stVariableToToggle;
		}

        public string ToggleVariable
        {
            get { return _stVariableToToggle; }
        }

		#region IValidatableInputAction Members

		public string GenerateSTCode(IInputCodeGenerationData data)
		{
            String stCode;
			if (_stVariableToToggle == null ||  _stVariableToToggle.Trim().Length == 0)
			{
				string stName = String.Format(Strings.NoInputVariableConfigured, Strings.ToggleVarInput_Name);
				return String.Format("{{warning '{0}' show_compile}}", stName);
			}
            // The stored message is inserted between the quotes as is.
            String stError = _stError != null ? String.Format("{{error '{0}' show_compile}}", _stError) : "";
            stCode = String.Format("{{implicit on}}\r\n{0} := NOT {0};\r\n{1}\r\n{{implicit off}}\r\n", ToggleVariable, stError);
            return stCode;
		}

		/// <summary>
		/// Always accepts the control's contents.
		/// </summary>
		public bool Validate(Control control, ref string stMessage, ref Control failedControl)
		{
			return true;
		}

		public void Save(Control control)
		{
			if (control == null)
				throw new ArgumentNullException("control");
			if (!(control is ToggleVarInputActionControl))
				throw new ArgumentException("control");
			ToggleVarInputActionControl c = (ToggleVarInputActionControl)control;
			_stVariableToToggle = c.ToggleVariable;
            // The error text is checked against the input variables of the owning object's
            // interface.
            _stError = InputUtilities.GetOptionalInputVariableErrorMsg(_stVariableToToggle, GetInputInterfaceVars());
		}

		public void Load(Control control, IVisualElem elem)
		{
			if (elem == null)
				throw new ArgumentNullException("elem", "Argument must not be null for a call to Load(Control, IVisualElem)");
			// Resolves against the primary project.
			Load(control, SystemInstances.Engine.Projects.PrimaryProject.Handle, elem.OwningObjectGuid, elem);
		}

        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            // A single block holding the variable text, which Replace edits by offset.
            SearchableTextBlock searchableTextBlock = new SearchableTextBlock();
            searchableTextBlock.Text = _stVariableToToggle;
            searchableTextBlock.PositionIds = new Int64[] { -1, 0 };
            searchableTextBlock.PositionOffsets = new Int32[] { 0, 0 };

            return new SearchableTextBlock[] { searchableTextBlock };
        }

        public void Replace(Int64 nPosition, Int32 nLength, String stReplacement)
        {
            Int64 lId;
            Int16 sOffset;
            // Only the offset is used. With a single block, the id is not needed.
            PositionHelper.SplitPosition(nPosition, out lId, out sOffset);
            String stText = _stVariableToToggle;
            // Example: "xOld" at offset 1, length 3, replacement "New": Remove gives "x" and
            // Insert gives "xNew".
            stText = stText.Remove(sOffset, nLength);
            stText = stText.Insert(sOffset, stReplacement);
            _stVariableToToggle = stText;
        }

        #endregion

        #region additional public Members

        /// <summary>
        /// Returns an empty array when the owning object is not a visual object, and also when any
        /// exception occurs; the exception is written to debug output.
        /// </summary>
        private IVisualInterfaceVariable[] GetInputInterfaceVars()
        {
            try
            {
                IMetaObject metaobject = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, _gdOwningObject);
                IVisualObject vis = metaobject.Object as IVisualObject;
                if (vis == null)
                {
                    return new IVisualInterfaceVariable[0];
                }
                IVisualInterfaceService ifSvc = (IVisualInterfaceService)ComponentManager.Singleton.CreateInstance(Guids.VisualInterfaceService);
                ifSvc.Initialize(vis);
                return ifSvc.GetVariables(GetVariablesRequest.FromInput);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                return new IVisualInterfaceVariable[0];
            }
        }
        #endregion

        #region IIntegratedVisuInputAction Members

        public void Initialize(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
        }

        public IIntegratedVisuInputActionAvailability Available
        {
            get { return IIntegratedVisuInputActionAvailability.Always; }
        }

        public String Message
        {
            get { return String.Empty; }
        }

        public IInputVariable[] GetVariables(IVisualElem visualElem, IVariablePreprocessor variablePreprocessor, Guid guidApplication)
        {
            // One writable bool slot, which Execute reads as variables[0].
            return new IInputVariable[] { new InputVariable(_stVariableToToggle, InputVariableType.BoolType, variablePreprocessor, null, InputVariableFlags.Writable) };
        }

        public bool FinalCheckHasErrors(IInputVariable[] variables, IVariablePreprocessor variablePreprocessor)
        {
            return false;
        }

        public void Execute(IIntegratedVisuInputActionExecuteArguments arguments, IInputVariable[] variables, IVariablePreprocessor variablePreprocessor, IIntegratedVisuOnlineManager onlineManager)
        {
            IOnlineVarRef varRef = variables[0].OnlineVarRef;
            // Negates the value last read online. The cast requires a bool value. The result is
            // set as the prepared value and then written through the online manager.
            varRef.PreparedValue = !(bool)varRef.Value;
            onlineManager.WriteVariable(varRef);
        }

        #endregion

        /// <summary>
        /// Intellisense is initialized before the text is set, so the ToggleVariable setter writes
        /// into the IEC editor rather than the plain text box.
        /// </summary>
        public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
        {
            if (control == null)
                throw new ArgumentNullException("control");
            if (!(control is ToggleVarInputActionControl))
                throw new ArgumentException("control");
            _gdOwningObject = gdOwningObject;
            ToggleVarInputActionControl c = (ToggleVarInputActionControl)control;
            c.InitializeIntellisense(nProjectHandle, _gdOwningObject);
            c.ToggleVariable = _stVariableToToggle;
        }

        #region IInputAction2 Members

        /// <summary>
        /// Gets a value indicating whether an element instance is required for IVF generation
        /// </summary>
        public bool RequiresElementInstance
        {
            get { return false; }
        }

        #endregion

        #region IInputAction3 Members

        /// <summary>
        /// Returns the human-readable name of the object
        /// </summary>
        public string LocalizedName
        {
            get { return Strings.ToggleVarInput_Name; }
        }

        #endregion

        #region IInputAction4 Members

        /// <summary>
        /// When the generator also implements IWebVisualizationXmlGenerator2, the name is
        /// normalized first. The same name is written as the Variable element and returned as the
        /// only collection item.
        /// </summary>
        public System.Collections.Generic.ICollection<String> AppendConfigurationXmlSnippet(
                IVisualElem visualElem, IWebVisualizationXmlGenerator xmlGenerator, XmlTextWriter xmlwriter)
        {
            String pstFullVariableName = _stVariableToToggle;
            var write2 = xmlGenerator as IWebVisualizationXmlGenerator2;
            if (write2 != null)
            {
                pstFullVariableName = write2.AddNormalizedComplexVariable(pstFullVariableName);
            }

            xmlwriter.WriteElementString("Variable", pstFullVariableName);
            return new[] { pstFullVariableName };
        }

        public System.Collections.Generic.IEnumerable<IInputCodeSnippet> STSnippets
        {
            get
            {
                // Produces a single snippet with tag 0 when a variable is configured, and none
                // otherwise. SetSnippetValue accepts only that tag.
                if (!String.IsNullOrEmpty(_stVariableToToggle))
                {
                    return new IInputCodeSnippet[] { new InputCodeSnippet(_stVariableToToggle, 0, false) };
                }
                return new IInputCodeSnippet[0];
            }
        }

        public bool SetSnippetValue(String stSnippet, Byte btTag)
        {
            // A null snippet throws. An unknown tag returns false and leaves the variable
            // unchanged.
            if (stSnippet == null) throw new ArgumentNullException("stSnippet");

            if (btTag == 0)
            {
                _stVariableToToggle = stSnippet;
                return true;
            }
            return false;
        }

        #endregion
    }
}
