using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;


namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Component DataSourceObject which implements IDataSourceObject, IGenericObject
    /// </summary>
    [TypeGuid("{8363D7AE-580D-4895-9A41-2B20E89060A6}")]
    [StorageVersion("3.3.0.0")]
    public class DataSourceObject : GenericObject2, IDataSourceObject, ILanguageModelProviderWithDependencies, IDataSourceObjectWithFlags, IStructuredLanguageModelProvider
    {
        #region Member

        /// <summary>
        /// This fixed guid is returned by Namespace for every instance.
        /// </summary>
        internal static readonly Guid GUID_NAMESPACE = new Guid("{76A87793-0D55-44AF-99D0-11031A671ACC}");

        /// <summary> This member stores the meta object which the component is a member of. </summary>
        IMetaObject _metaObject;

        /// <summary> This member stores the interface to the data source provider. </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("DataSourceProvider")]
        [StorageVersion("3.3.0.0")]
        IDataSourceProvider _provider;

        /// <summary> This member stores the interface to the selection tree item. </summary>
        [DefaultDuplication(DuplicationMethod.Copy)]
        [DefaultSerialization("DataSource")]
        [StorageVersion("3.3.0.0")]
        IDataSourceSelection _selection;

        /// <summary>
        /// The generator's state is persisted through UniqueIdGeneratorString, so ids stay unique
        /// after a reload.
        /// </summary>
        private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

        /// <summary> This member stores the flags </summary>
        DataSourceObjectFlags _flags = 0;

        #endregion
        
		/* this constructor is for archiving */
		public DataSourceObject()
		{
		}

		#region implements IDataSourceObject interface
        /// <summary>
        /// Provider property
        /// </summary>
        public IDataSourceProvider Provider
		{
			get
			{
				return _provider;
			}

			set
			{
                // The provider gets the current meta object, which may still be null. The
                // MetaObject setter pushes the final value later.
                _provider = value;
                if (_provider != null)
                {
                    _provider.MetaObject = _metaObject;
                }
			}
		}

        /// <summary>
        /// Selection property
        /// </summary>
        public IDataSourceSelection Selection
		{
			get
			{
				return _selection;
			}

			set
			{
				// Same rule as Provider: the selection is kept on the same meta object as this
				// object.
				_selection = value;
                if (_selection != null)
                {
                    _selection.MetaObject = _metaObject;
                }
			}
		}

        /// <summary>
        /// This function is used for checking the validity of parend/children relation for the object.
        /// You have to take care of all possible combinations of the object for correct filtering.
        /// </summary>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return Common.CheckRelationShipDataSource(parentObject, childObjects);
        }

        /// <summary>
        /// CanRename property
        /// </summary>
        public bool CanRename
        {
            get 
            { 
                return true; 
            }
        }

        /// <summary>
        /// This function means in our case: add is available in context menu for this object
        /// </summary>
        public bool AcceptsChildObject(Type childObjectType)
		{
			// Data source objects accept no child object of any type.
			return false;
		}

		/// <summary>
		/// Not used method, but we have to implement to fulfil the interface requirements.
		/// </summary>
		/// <returns>Namespace</returns>
		public Guid Namespace
		{
			get
			{
				return GUID_NAMESPACE;
			}
		}
        
        /// <summary>
        /// Common notification after each object is renamed.
        /// </summary>
        public void HandleRenamed()
		{
		}

		/// <summary>
		/// Not used method, but we have to implement to fulfil the interface requirements.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			return null;
		}

		#endregion // IDataSourceObject
	
		#region implement IGenericObject interface
        /// <summary>
        /// To solve problem with inconsistency when derivated interface in this
        /// interface implementing class does not support the changing of Metaobject. 
        /// You have to change all MetaObject implementation for the other childs.
        /// </summary>
        public IMetaObject MetaObject
        {
            get
            {
                return _metaObject;
            }
            set
            {
                // The new meta object is pushed to the provider and the selection. This keeps all
                // three consistent whichever of them is assigned first.
                _metaObject = value;
                if (_provider != null)
                {
                    _provider.MetaObject = _metaObject;
                }
                if (_selection != null)
                {
                    _selection.MetaObject = _metaObject;
                }
            }
        }

        /// <summary>
        /// Host want to know if object can have this string as name.
        /// The name must be a valid identifier.
        /// </summary>
        public bool CheckName(string stName)
        {
            // A name is accepted only if it is a valid identifier.
            return Utilities.IsValidIdentifier(stName, false);
        }
		/// <summary>
		/// Returns the sub objects of an object.
		/// Used by language model.
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				return null;
			}
		}

        /// <summary>
        /// This property must be implemented by an IGenericObject
        /// if it contains a unique Id generator.
        /// </summary>
        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return _idGen; }
        }
		/// <summary>
        /// Interface connection for Find/Replace function.
		/// Interface connection for SearchAndReplaceResource.WholeDocument.
		/// Not used method, but we have to implement to fulfil the interface requirements.
		/// </summary>
		/// <param name="nPosition">start position of the Document</param>
		/// <param name="nLength">length of the Document</param>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return null;
		}
		#endregion // IGenericObject

        /// <summary> Method in the core assembly is used for checking if the child object
        /// can be in relationship with the parent object.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return Common.AcceptsParentObjectDataSource(parentObject, true);
        }

        #region implements ILanguageModelProvider interface

        // Implements ILanguageModelProvider.
        // Returns the language model for this Data Source (on request of the parser).

        /// <summary>
        /// Returns the textual language model for this Data Source.
        /// </summary>
        /// <returns> The textual declaration language model </returns>
        public string GetLanguageModel()
        {
            // The model needs the owning object's guid and project, so this object must be
            // attached to a meta object.
            if (_metaObject == null) { throw new InvalidOperationException("This object does not belong to a meta object."); }

            // application guid is needed
            Guid appGuid = Guid.Empty;
            // ApplicationGuid throws when no parent application exists. Any exception here yields
            // an empty model, with no error POU.
            try
            {
                appGuid = ApplicationGuid;
            }
            catch
            {
                return string.Empty;
            }

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);

            xmlWriter.WriteStartElement("language-model");

            xmlWriter.WriteAttributeString("application-id", appGuid.ToString());
            xmlWriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            // The project is only asserted. In release builds a missing project throws on the next
            // line.
            Debug.Assert(project != null);
            // Library projects add their id, so the model can be tied to that library.
            if (project.Library)
            {
                xmlWriter.WriteAttributeString("library-id", project.Id);
            }
            FatalErrors fatalErrors = new FatalErrors();


            // These checks apply only to standard PLC providers. The bound application must exist,
            // and compile info counts as missing only when the selection also holds no DataTypes.
            // This assumes _selection implements IDataSourceSelection2.
            if (_provider is StandardPLCDataSourceProviderBase)
            {
                Guid appGuiOfBoundApplication = ((StandardPLCDataSourceProviderBase)_provider).ApplicationGuid;
                fatalErrors.ObjectNotFound = !SystemInstances.ObjectMgr.ExistsObject(_metaObject.ProjectHandle, appGuiOfBoundApplication);

                ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(appGuiOfBoundApplication);
                if (compileContext == null && ((IDataSourceSelection2)_selection).DataTypes == null)
                {
                    fatalErrors.CompileInfoNotFound = true;
                }

            }
            // Dataserver support is checked for every provider type.
            if (!IsDataServerSupported())
            {
                fatalErrors.DataserverNotSupported = true;
            }
            List<string> invalidElements = new List<string>();
            // Any fatal error suppresses all provider and selection content. The error POU below
            // still reports it.
            if (!fatalErrors.AnyError)
            {
                _provider.AddLanguageModelSnippet(xmlWriter);

                ((DataSourceSelection)_selection).UpdateItems(_provider.GetItems(true), invalidElements);
                // UpdateItems fills invalidElements from the provider's current items. A single
                // invalid element drops the whole selection snippet.
                if (invalidElements.Count == 0)
                {
                    _selection.AddLanguageModelSnippet(xmlWriter);
                }
            }
            // This runs on every path that reaches it, so fatal errors and invalid elements always
            // end up in the model.
            Obsolete.DataSourceLanguageModel_Textual defWriter = new Obsolete.DataSourceLanguageModel_Textual(this, xmlWriter);
            defWriter.WriteErrorPou(fatalErrors, invalidElements);

            // The element is closed and the writer is closed before the string is read, so the
            // returned text is complete.
            xmlWriter.WriteEndElement();
            xmlWriter.Close();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns the structured language model for this Data Source.
        /// </summary>
        /// <param name="lmbuilder"></param>
        /// <returns> language model object</returns>
        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
        {
            if (lmbuilder == null) { throw new ArgumentNullException("lmbuilder"); }
            // A structured model is built only when GE_V35_1 holds, the builder is
            // ILanguageModelBuilder3, both provider and selection are content providers and the
            // parser is IParser3. Otherwise the result is null.
            ILanguageModelBuilder3 lmBuilder3 = lmbuilder as ILanguageModelBuilder3;
            IStructuredLanguageModelContentProvider provProv = _provider as IStructuredLanguageModelContentProvider;
            IStructuredLanguageModelContentProvider selContPro = _selection as IStructuredLanguageModelContentProvider;
          
            if (CompilerVersions.GE_V35_1 && lmBuilder3 != null && provProv != null && selContPro != null && SupportsIParser3())
            {
                // Unlike the textual path, a missing application is not caught here. The exception
                // from ApplicationGuid reaches the caller.
                if (_metaObject == null) { throw new InvalidOperationException("This object does not belong to a meta object."); }
                //new version of language model
                CodeGeneration.LanguageModelContainer result = new CodeGeneration.LanguageModelContainer(lmBuilder3, ApplicationGuid, _metaObject.ObjectGuid, _metaObject.ProjectHandle);
                {
                    FatalErrors fatalErrors = new FatalErrors();

                    // The error checks and their order match GetLanguageModel, so both models
                    // report the same fatal errors.
                    if (_provider is StandardPLCDataSourceProviderBase)
                    {
                        Guid appGuiOfBoundApplication = ((StandardPLCDataSourceProviderBase)_provider).ApplicationGuid;
                        fatalErrors.ObjectNotFound = !SystemInstances.ObjectMgr.ExistsObject(_metaObject.ProjectHandle, appGuiOfBoundApplication);

                        ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(appGuiOfBoundApplication);
                        if (compileContext == null && ((IDataSourceSelection2)_selection).DataTypes == null)
                        {
                            fatalErrors.CompileInfoNotFound = true;
                        }

                    }

                    if (!IsDataServerSupported())
                    {
                        fatalErrors.DataserverNotSupported = true;
                    }
                    List<string> invalidElements = new List<string>();

                    if (!fatalErrors.AnyError)
                    {
                        provProv.AddLanguageModelContent(result.Result, lmBuilder3);

                        ((DataSourceSelection)_selection).UpdateItems(_provider.GetItems(true), invalidElements);
                        if (invalidElements.Count == 0)
                        {
                            selContPro.AddLanguageModelContent(result.Result, lmBuilder3);
                        }
                    }


                    CodeGeneration.DataSourceLanguageModel defWriter = new CodeGeneration.DataSourceLanguageModel(this, result);
                    defWriter.WriteErrorPou(fatalErrors, invalidElements);

                    return result.Result;
                }
            }
           
            return null;
        }

        /// <summary>
        /// Checks whether the parser supports IParser3.
        /// </summary>
        /// <returns></returns>
        private bool SupportsIParser3()
        {
            // A throwaway parser over an empty scanner is built only to test its type. This is
            // repeated on every call.
            return SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false)) is IParser3;
        }

        /// <summary>
        /// Checks is dataserver supported
        /// </summary>
        /// <returns>true,if supported</returns>
        private bool IsDataServerSupported()
        {
            // Below GE_V34_1 the dataserver always counts as supported. Otherwise the owning
            // device's target settings decide. _metaObject must be set, because it is used without
            // a check.
            if (CompilerVersions.GE_V34_1)
            {
                IMetaObjectStub owningDevice = Utilities.GetOwningDevice(this._metaObject.ProjectHandle, this._metaObject.ObjectGuid);
                Targetsettings plcsettings = new Targetsettings(owningDevice);
                return plcsettings.SupportedByPlc;
            }
            return true;
        }
         
        /// <summary>
        /// Search application guid by looking through parent nodes.
        /// </summary>
        private Guid ApplicationGuid
        {
            get
            {
                if (_metaObject == null) { throw new InvalidOperationException("This object does not belong to a meta object."); }

                // if it's a sub-element of an application object we have to get the actual application guid
                Guid guid = Common.GetApplicationGuid(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
                // Guid.Empty means no parent application was found. That is turned into an
                // exception, which GetLanguageModel catches.
                if (guid == Guid.Empty) { throw new InvalidOperationException("DataSource.ApplicationGuid, Application not found"); }

                return guid;
            }
        }

        #endregion

        #region IDataSourceObject implementation
        /// <summary>
		/// Gets a list of objects that contain data source objects which are referenced
		/// by this object.
		/// This list is used to update data sources on the parent.
		/// </summary>
		public Guid[] ObjectsToUpdate
		{
			get
			{
                Debug.Assert(_metaObject != null);
                // Only the direct parent is reported for updating.
                return new Guid[] { _metaObject.ParentObjectGuid };
			}
		}

		#endregion

        #region IDataSourceObjectWithFlags implementation
        /// <summary>
        /// Checks if a flag is set.
        /// </summary>
        /// <param name="flag">The flag to check.</param>
        /// <returns>True if the flag is set.</returns>
        public bool HasFlag(DataSourceObjectFlags flag)
        {
            // This returns true when any bit of flag is set. For a combined value, one matching
            // bit is enough.
            return (_flags & flag) != 0;
        }

        /// <summary>
        /// Sets a flag.
        /// </summary>
        /// <param name="flag">The flag to set.</param>
        /// <param name="value">
        /// <c>True</c>      sets the flag
        /// <c>False</c>     unsets the flag
        /// </param>
        public void SetFlag(DataSourceObjectFlags flag, bool value)
        {
            if (value)
            {
                // The object's own flags are updated first, then the same change goes to the
                // provider if it supports flags.
                _flags |= flag;
            }
            else
            {
                _flags &= ~flag;
            }

            if (_provider is IDataSourceObjectWithFlags)
            {
                ((IDataSourceObjectWithFlags)_provider).SetFlag(flag, value);
            }
        }
        #endregion

        #region storage related
        [DefaultSerialization("UniqueIdGenerator")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private string UniqueIdGeneratorString
        {
            get
            {
                // The generator state round-trips as a string, so ids issued before saving are not
                // reissued after loading.
                return _idGen.StoreToString();
            }
            set
            {
                _idGen.RestoreFromString(value);
            }
        }

        [DefaultSerialization("Flags")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        private long FlagsForSerialization
        {
            // The value is stored as a long, but both directions go through int. Only the low 32
            // bits survive a round trip.
            get { return (int)_flags; }
            set { _flags = (DataSourceObjectFlags)((int)value); }
        }
        #endregion
    }
}
