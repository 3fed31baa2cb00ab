using System;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject.Obsolete;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// Data source provider for communication with devices by using the
	/// Dataserver library.
	/// </summary>
	[StorageVersionAttribute("3.3.0.0")] // old storage version
	[Core.Components.TypeGuidAttribute("{88BE0D5C-19D6-4463-9D1B-7DE80693D247}")]
	public class StandardPLCDataSourceProvider :
		StandardPLCDataSourceProviderBase, 
		IDataSourceProvider2, 
		IDataSourceProviderNotifyCreated,
		IParameterizableDataSourceProvider2,
		IPlcDataSourceProvider
	{
		#region data

		/// <summary>
		/// Code and data IDs from the last UpdateDownloadIds, stored under the names PrevCodeGuid
		/// and PrevDataGuid so the staleness check still works after the project is saved and
		/// reloaded.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Default)]
		[DefaultSerialization("PrevCodeGuid")]
		private Guid _currentCodeGuid = Guid.Empty;

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Default)]
		[DefaultSerialization("PrevDataGuid")]
		private Guid _currentDataGuid = Guid.Empty;

		internal const string InstCodeGuid = "__codeGuid";
		internal const string InstDataGuid = "__dataGuid";

		#endregion data

		#region Properties

		/// <summary>
		/// Readonly property to get the 'name' of the data source provider
		/// </summary>
		public override string TypeName
		{
			get
			{
				return Strings.StandardPLC_DSP_Typename;
			}
		}

		/// <summary>
		/// The address-based provider always asks for address info; the symbolic provider never
		/// does.
		/// </summary>
		public override IDataSourceItem[] GetItems(bool bStructuredView)
		{
			return GetItems(bStructuredView, true);
		}

		/// <summary>
		/// Returns protocol identifier of communication object
		/// </summary>
		public override string ProtocolIdentifier
		{
			get
			{
				return "3S_Addresses";
			}
		}

		internal override string DriverInitTypeNameBase
		{
			get
			{
				return "DSD_StandardMonitoringInit";
			}
		}

		internal override string DriverTypeName
		{
			get
			{
				return "DSD_StandardMonitoring";
			}
		}

		internal override string DriverInitTypeConstantName
		{
			get
			{
				return "Data_Server.Dataserver_Interfaces.DriverInitConstants.Driver_Monitoring_Standard";
			}
		}

		#endregion Properties

		/// <summary>
		/// When creating a datasource object with a set application that is
		/// attached to a debug profile every write access to the GuidsValid
		/// property will mark the profile dirty. Only update guids after a
		/// compile of the connected application.
		/// </summary>
		public void UpdateDownloadIds()
		{
			// Both start empty, and GetDownloadIds fills them by ref for the connected
			// application.
			Guid gdCode = Guid.Empty, gdData = Guid.Empty;
			SystemInstances.LanguageModelMgr.GetDownloadIds(
				this.ApplicationGuid, ref gdCode, ref gdData);
			// Both IDs are replaced together so they always form a pair from the same compile.
			_currentCodeGuid = gdCode;
			_currentDataGuid = gdData;
		}

		internal void ResetDownloadIds()
		{
			// Clearing both makes DownloadIdsUpToDate false until the next update, unless the
			// application itself also reports empty IDs.
			_currentDataGuid=_currentCodeGuid=Guid.Empty;
		}

		/// <summary>
		/// Check if download IDs currently set in data source object itself
		/// match those of the connected application.
		/// </summary>
		internal bool DownloadIdsUpToDate
		{
			get
			{
				Guid gdCode = Guid.Empty, gdData = Guid.Empty;
				SystemInstances.LanguageModelMgr.GetDownloadIds(
					this.ApplicationGuid, ref gdCode, ref gdData);
				// A change in either the code ID or the data ID counts as out of date.
				return (_currentCodeGuid == gdCode) && (_currentDataGuid == gdData);
			}
		}

		internal Guid CodeGuid
		{
			get
			{
				return _currentCodeGuid;
			}
		}

		internal Guid DataGuid
		{
			get
			{
				return _currentDataGuid;
			}
		}

		public override string[] GetMissingDependencies()
		{
			// A dependency reported by the base class takes precedence, so the compile check runs
			// only when the base reports none.
			string[] deps = base.GetMissingDependencies();
			if (deps != null)
				return deps;

			ILanguageModelManager2 ilmMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager2;
			// Without ILanguageModelManager2 or a primary project the compile check is skipped and
			// null is returned.
			if (ilmMgr != null && SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				// No reference context means the application is not compiled, and the message adds
				// a hint that it may be open in an editor.
				ICompileContext refComcon = ilmMgr.GetReferenceContextIfAvailable(this.ApplicationGuid);
				if (refComcon == null)
				{
					string dep = string.Format(Strings.AppNotCompiled_Error,
						GetApplicationPath(SystemInstances.Engine.Projects.PrimaryProject.Handle, this.ApplicationGuid));
					dep += " " + Strings.AppNotCompiled_SuffixEditor;
					return new string[] { dep };
				}
			}
			return null;
		}

        internal override ProviderLanguageModel_Textual CreateTextualLanguageModelHelper(XmlWriter xmlwriter)
        {
            return new PLCProviderLanguageModel_Textual(this, xmlwriter);
        }

        internal override ProviderLanguageModel CreateLanguageModelHelper(CodeGeneration.LanguageModelContainer lmContainer)
        {
            return new CodeGeneration.PLCProviderLanguageModel(this, lmContainer);
        }

        #region IParameterizableDataSourceProvider2 Members

        /// <summary>
        /// Stores tool configuration for safe-keeping in the project file.
        /// </summary>
        /// <param name="stArguments">The current state of the tool. This is specific to the tool used.</param>
        public void Initialize(string[] stArguments)
        {
            // The arguments must be exactly the project handle and then the application guid, the
            // same layout ConfigurationArguments produces.
            if (stArguments.Length != 2)
            {
                throw new ArgumentException("stArguments");
            }

            try
            {
                // Parse errors, bad guid text and failures in AssignProviderSource all surface as
                // ArgumentException, with the cause as the inner exception.
                int iProject = int.Parse(stArguments[0]);
                
                // -1 for "current project"
                if (iProject < 0)
                {
                    iProject = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                }

                // assure that application guid is valid
                Guid gdDataserver = new Guid(stArguments[1]);

                this.AssignProviderSource(iProject, gdDataserver);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("stArguments", ex);
            }

        }

        /// <summary>
        /// Gets the configuration arguments that are stored within ELREVIA for this tool instance
        /// No information is available if this property is invalid.
        /// The values within this array MUST NOT BE MODIFIED by the tool itself. (Use Initialize()).
        /// The array is 2 elements large: [0] is the project handle, [1] is the associated application guid.
        /// </summary>
        public string[] ConfigurationArguments
        {
            get
            {
                // This always writes -1, so reloading binds to whichever project is primary; the
                // guid is written in braced "B" form, which Initialize parses back.
                return new string[] { "-1", _gdApplication.ToString("B") };
            }
        }

        #endregion

        #region IDataSourceProvider2 Members

        public IDataSourceItem[] GetItems(bool bStructuredView, bool bWithAddressInfo)
        {
            // Throws InvalidOperationException when the connected application has been removed
            // from the project.
            if (!SystemInstances.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, ApplicationGuid))
            {
                throw new InvalidOperationException(Strings.ConnectedApplicationNotExisting);
            }
            return Common.GetItems(ApplicationGuid, GetOwningAppGuidOfDataserver(), bStructuredView, bWithAddressInfo);
        }

        public IDataSourceCommunication Communication
        {
            get 
            {
                return _communication;
            }
        }

        #endregion
    }

    /// <summary>
    /// Data source provider for communication with symbolic variables.
    /// </summary>
    [StorageVersion("3.3.0.0")] // old storage version
    [Core.Components.TypeGuid("{F9FAEB07-728A-4041-A9B9-333D8B58EA39}")]
    public class StandardSymbolicDataSourceProvider : 
		StandardPLCDataSourceProviderBase,
		IComplexRefreshProvider
    {
		#region data

        /// <summary>
        /// The mode is saved as an int, and the setter casts any int back without a range check.
        /// </summary>
        [DefaultSerialization("MonitoringMode")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Default)]
        int MonitoringModeForSave
        {
            get { return (int)_mode; }
            set { _mode = (SymbolicMonitoringMode)value; }
        }

        private SymbolicMonitoringMode _mode;
		
		#endregion data

		#region Properties

		/// <summary>
		/// Readonly property to get the 'name' of the data source provider
		/// </summary>
		public override string TypeName
		{
			get
			{
				return Strings.StandardSymbolic_DSP_Typename;
			}
        }

		public override IDataSourceItem[] GetItems(bool bStructuredView)
		{
			if (!SystemInstances.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, ApplicationGuid))
			{
				throw new InvalidOperationException(Strings.ConnectedApplicationNotExisting);
			}

			return Common.GetItems(ApplicationGuid, GetOwningAppGuidOfDataserver(), bStructuredView, false);
		}

		/// <summary>
		/// Returns protocol identifier of communication object
		/// </summary>
		public override string ProtocolIdentifier
		{
			get
			{
				return "3S_Symbolic";
			}
		}

		internal override string DriverTypeName
		{
			get
			{
				return "DSD_StandardSymbolicMonitoring";
			}
		}

		internal override string DriverInitTypeNameBase
		{
			get
			{
				return "DSD_StandardSymbolicMonitoringInit";
			}
		}

		internal override string DriverInitTypeConstantName
		{
			get
			{
				return "Data_Server.Dataserver_Interfaces.DriverInitConstants.Driver_SymbolicMonitoring_Standard";
			}
		}

		#endregion Properties

        internal override ProviderLanguageModel_Textual CreateTextualLanguageModelHelper(XmlWriter xmlwriter)
        {
            return new SymbolicProviderLanguageModel_Textual(this, xmlwriter);
        }

        internal override ProviderLanguageModel CreateLanguageModelHelper(CodeGeneration.LanguageModelContainer lmContainer)
        {
            return new CodeGeneration.SymbolicProviderLanguageModel(this, lmContainer);
        }

        public string[] PossibleMonitoringModes
        {
            get { return null; }
        }

        /// <summary>
        /// This uses the same field as MonitoringModeForSave, so an index set here is the value
        /// that gets saved.
        /// </summary>
        public int MonitoringModeIndex
        {
            get { return (int)_mode;}
            set { _mode = (SymbolicMonitoringMode)value; }
        }

        internal SymbolicMonitoringMode MonitoringMode
        {
            get { return _mode; }
        }

        #region IDataSourceProvider2 Members

        public IDataSourceCommunication Communication
        {
            get { return _communication; }
        }

        #endregion
        
        #region IReloadableItemsDataSourceProvider Member

        public bool BeforeRefreshing( out object tag, out string stMessage)
        {
            ///the refresh may only work with the most current translation state
            stMessage = null;
            tag = null;
            bool bNeedsContext;
            // When the language model is already current, the refresh goes ahead with no prompt.
            bool bUpToDate = SystemInstances.LanguageModelMgr.IsUpToDate(ApplicationGuid, out bNeedsContext);
            if (bUpToDate)
                return true;
            string appName = SystemInstances.ObjectMgr.GetFullName(
                SystemInstances.Engine.Projects.PrimaryProject.Handle, ApplicationGuid);
            string stPrompt = string.Format(Strings.Prompt_Symbolic_CompileForRefresh, appName);
            // The prompt defaults to Yes; if the user answers No, the method returns false and
            // stMessage stays null.
            PromptResult pr = SystemInstances.Engine.MessageService.Prompt(
                stPrompt, PromptChoice.YesNo, PromptResult.Yes);

            if (pr == PromptResult.Yes)
            {
                bool bCompileResult = SystemInstances.LanguageModelMgr.Compile(ApplicationGuid);
                if (bCompileResult)
                    return true;            /// go ahead
                stMessage = Strings.Symbolic_Refresh_CompileErrors;
            }
            return false;           /// the refresh wasn't (yet) successful
        }

        public IDataSourceItem[] GetItemsDuringRefresh(bool bStructuredView, object tag)
        {
            // The tag is ignored; BeforeRefreshing always sets it to null.
            return GetItems(bStructuredView);
        }

        #endregion
	}
}
