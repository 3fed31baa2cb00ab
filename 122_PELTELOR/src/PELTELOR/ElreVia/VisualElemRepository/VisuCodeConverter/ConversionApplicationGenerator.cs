/*
 * Builds a temporary project structure for converting visualization elements and runs the
 * conversion service over it. Generate first calls CreateObjectTree. That method adds an internal
 * device to the primary project, finds its application, loads or copies the libraries, and writes
 * a program whose variables instantiate each element and whose body takes the addresses of
 * published functions. The application guid is then passed to the conversion service for Java, for
 * C#, or for both, and each result can be copied into the profile folder through the undo manager.
 * Converter messages are either shown or folded into a thrown ConversionException, and temporary
 * folders are removed in a finally block. CreatePublicElementInterface is a separate entry point
 * that only builds the element interface with two Java configurations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.RepositoryElementsResolver;
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
    /// <summary>
    /// Executes the code conversion.
    /// Generates a program for conversion out of all visualization elements passed
    /// to Generate and calls the conversion.
    /// </summary>
    internal sealed partial class ConversionApplicationGenerator
    {
        /// <summary>
        /// Component identifiers passed to ComponentManager.Singleton.CreateInstance: the first is
        /// used for the device object factory in CreateDeviceObject, the second for the conversion
        /// service in CreateConversionService.
        /// </summary>
        private static readonly Guid GUID_DEVICE_OBJECT_FACTORY = new Guid("{84d12aa5-3225-473b-9df6-18af40889bdf}");
        private static readonly Guid GUID_CONVERSION_SERVICE = new Guid("{104FBF72-2F99-4edd-BEFA-67BC3C3E5915}");

        /// <summary>
        /// Identifiers for the POU object and its structured-text implementation, both created in
        /// CreatePou.
        /// </summary>
        private static readonly Guid GUID_POUOBJECT = new Guid("{6f9dac99-8de1-4efc-8465-68ac443b7d08}");
        private static readonly Guid GUID_STIMPLEMENTATION = new Guid("{3b83b776-fb25-43b8-99f2-3c507c9143fc}");

        /// <summary>
        /// Name of the generated program. It is written into the declaration template in
        /// CreateObjectTree and passed to every Execute call as the program to convert.
        /// </summary>
        private static readonly string PROGRAM_NAME = "PLC_PRG";

        /// <summary>
        /// When set, Generate adds debug flags, writes into a fixed VisuConversion folder under the
        /// system temp path and skips deleting temporary folders; nothing in this class sets it to
        /// true.
        /// </summary>
        private static bool s_bDebug = false;

        /// <summary>
        /// Flags of the current Generate call. GenerateExtension and the ethernet interface check
        /// read them, so they stay zero until Generate assigns them.
        /// </summary>
        private ConversionFlags _flags;

        /// <summary>
        /// Undo manager that records the file copies made in CopyFileUndoable.
        /// </summary>
        private UndoManager _undoMan = new UndoManager();

        public ConversionApplicationGenerator( UndoManager undoMan )
        {            
            // A null argument keeps the default instance created by the field initializer.
            if (null != undoMan)
                _undoMan = undoMan;            
        }

        private bool GenerateExtension
        {
            get
            {
                // True when the GenerateExtension bit is set in _flags. In that mode
                // CreateObjectTree leaves out VisuElemBase POUs, per-element interface assemblies
                // and input types, and reduces the program body to a single semicolon.
                return (ConversionFlags.GenerateExtension & this._flags) != 0;
            }
        }

        internal string CreatePublicElementInterface(string stVisuElemBaseLibrary, string stPrevVisuElemBaseLibrary, bool bOnlyComment)
        {
            string stReturn = String.Empty;

            // Throws ConversionException when no conversion service component is registered.
            IConversionService converter = this.CreateConversionService();
            System.Diagnostics.Debug.Assert(null != converter);

            // Base flags for the interface build: source hashing, warnings, debug information and
            // kept sources are added, while loading the assembly and the XML data format are
            // cleared.
            ConversionFlags flags = 
                ConversionFlags.UseHardwareFloatingPointOperationsIfAvailable | ConversionFlags.GenerateTraceCode
                | ConversionFlags.FillOutputTables | ConversionFlags.RemoveComments 
                | ConversionFlags.ExcludeSourceLevelDebuggingInformation;

            flags |= ConversionFlags.HashSource;

            flags |= ConversionFlags.AllowWarnings;

            flags |= ConversionFlags.GenerateDebugInformation;

            flags |= ConversionFlags.KeepGeneratedSources;

            flags &= ~ConversionFlags.LoadAssembly;

            flags &= ~ConversionFlags.GenerateXMLDataFormat;

            // ConversionFlags is an enum and so is passed by value; the configuration keeps the
            // flags as they are now, and the changes below affect only the second configuration.
            ConversionConfiguration config = new ConversionConfiguration(
                converter.Options, TargetLanguage.Java, string.Empty, flags,
                null, null, null, null);

            // The second configuration differs from the first only in having LoadAssembly and
            // GenerateResourceFunctions set.
            flags |= ConversionFlags.LoadAssembly;
            flags |= ConversionFlags.GenerateResourceFunctions;

            ConversionConfiguration additionalConfig = new ConversionConfiguration(
                converter.Options, TargetLanguage.Java, string.Empty, flags,
                null, null, null, null);

            // Both lists are passed by reference but are not read afterwards here; the returned
            // string is the only result.
            List<string> tempFolders = new List<string>();
            List<string> outputFolders = new List<string>();

            stReturn = VisualElementInterfaceUtilities.CreateVisualElementInterface(stVisuElemBaseLibrary, stPrevVisuElemBaseLibrary, (IConversionService3)converter, config, additionalConfig,
                ref tempFolders, ref outputFolders, bOnlyComment);
            
            return stReturn;
        }

        internal void Generate( InstallableVisualElement[] visualElements, IVisualElementInputInformation[] inputs,
            string stProfileRootPath, string stExtension, string stProfilePathToLink, PercentageLongRunningCallback callback,
            bool bConvertToCSharp, bool bConvertToJava, ConversionFlags flags, bool bCopyResult, bool bShowErrorMessages,
            bool bCommand, out Guid gdDevice, out string stInterfaceVersion )
        {
            Debug.Assert(null != callback);
            // default setting
            stInterfaceVersion = "0.0";
            // The save point is taken before any file copy, so every delete and copy action that
            // CopyFileUndoable records on the same undo manager follows it.
            _undoMan.CreateSavePoint();

            List<string> tempFolders = new List<string>();
            // Each Execute call assigns this list. When both Java and C# run, only the C# messages
            // remain, and the list stays null if no Execute call was reached.
            List<IConverterMessage> messages = null;
            // Must be stored before CreateObjectTree runs, because that method reads
            // GenerateExtension.
            _flags = flags;
            IConversionService converter = this.CreateConversionService();
            Debug.Assert(null != converter);
            try
            {
                string stVersionInfo = null;
                IVisualElementInterface visuElemInterface = null;
                Dictionary<string, object> additionalInterfaceAssemblies = new Dictionary<string,object>();
                Dictionary<FullyQualifiedInterface, object> additionalPublicObjectFactoryInterfaces = new Dictionary<FullyQualifiedInterface, object>();
                bool bVisuElemsGE3_5_2_0 = false;
                // Adds the internal device and the program to the primary project. gdAppl is
                // Guid.Empty when no application exists under the device, and that value is still
                // passed to the conversion calls below.
                Guid gdAppl = this.CreateObjectTree( visualElements, additionalInterfaceAssemblies, additionalPublicObjectFactoryInterfaces, 
                    converter, bCommand, out stVersionInfo, out gdDevice, out bVisuElemsGE3_5_2_0 );
                if (bVisuElemsGE3_5_2_0) 
                {
                    bConvertToJava = false;
                }
                string stTempOutPath = null;
                // These changes act only on the local flags, so _flags and GenerateExtension keep
                // the caller's value.
                if ( s_bDebug )
                {
                    flags |= ConversionFlags.HashSource;
                    flags |= ConversionFlags.AllowWarnings;
                    flags |= ConversionFlags.GenerateDebugInformation;
                    flags |= ConversionFlags.KeepGeneratedSources;

                    flags &= ~ConversionFlags.LoadAssembly;
                    flags &= ~ConversionFlags.GenerateXMLDataFormat;

                    string dir = Path.Combine( Path.GetTempPath(), "VisuConversion" );
                    // A profile root path ending in MyProfile gives an output path of
                    // VisuConversion\MyProfile under the system temp folder; outside debug mode
                    // stTempOutPath stays null.
                    stTempOutPath =  Path.Combine( dir, Path.GetFileName( stProfileRootPath ) );
                }
                // In command mode no element interface is created, so visuElemInterface stays null
                // for the Execute calls and stInterfaceVersion keeps 0.0.
                if ( !bCommand )
                {
                    // The Interface assembly is only allowed to be null, if stProfileRootPath is not set, what means that there
                    // was no element selected.
                    visuElemInterface = VisualElementInterfaceUtilities.CreateElementInterface((ConversionFlags.UseEthernetVisuElementInterface & _flags) != 0);
                    if (null == visuElemInterface)
                    {
                        throw new ConversionException(Strings.VisualElementInterfaceNotAvailable_Error);
                    }
                    // The version is read through the concrete VisualElementInterface type.
                    stInterfaceVersion = ((VisualElementInterface)visuElemInterface).InterfaceVersion;
                }
                if ( bConvertToJava )
                {
                    ConversionConfiguration config = new ConversionConfiguration(converter.Options,
                        TargetLanguage.Java,
                        stTempOutPath,
                        flags,
                        visualElements,
                        inputs,
                        additionalInterfaceAssemblies,
                        additionalPublicObjectFactoryInterfaces);

                    // Each configuration's temp folder is recorded before Execute runs, so the
                    // finally block can remove it even when the conversion throws.
                    tempFolders.Add( config.TempFolder );

                    // Progress is reported at 30 before Java, 60 before C# and 98 after both.
                    callback( 30 );
                    string stNewPath = null;
                    // There are three call forms. In extension mode the link path gets .jar and
                    // the cleaned extension. A plain IConversionService2 gets an empty link and
                    // extension. An older service receives neither, nor the interface.
                    if (GenerateExtension && converter is IConversionService2)
                    {
                        StringBuilder sb = new StringBuilder(32);
                        // Keeps only letters and digits and prefixes an underscore when the result
                        // starts with a digit. For example, '.v1-2' becomes 'v12' and '3.0x'
                        // becomes '_30x'. An empty extension skips the cleaning.
                        char[] ext = stExtension.ToCharArray();
                        if (null != ext && 0 < ext.Length)                            
                        {
                            for (int i = 0; i < ext.Length; i++)
                            {
                                if ( char.IsLetter(ext[i]) || char.IsDigit(ext[i]))
                                {
                                    sb.Append(ext[i]);
                                }
                            }                                
                            stExtension = sb.ToString();
                            if ( 0 < stExtension.Length && char.IsDigit(stExtension[0]))
                            {
                                stExtension = "_" + stExtension;
                            }
                        }
                        ((IConversionService2)converter).Execute(gdAppl, PROGRAM_NAME, config, stVersionInfo, out messages, out stNewPath,
                            stProfilePathToLink + ".jar", stExtension, visuElemInterface );
                    }
                    else if ( converter is IConversionService2 )
                    {
                        ((IConversionService2)converter).Execute(gdAppl, PROGRAM_NAME, config, stVersionInfo, out messages, out stNewPath,
                            String.Empty, String.Empty, visuElemInterface);
                    }
                    else
                    {
                        converter.Execute(gdAppl, PROGRAM_NAME, config, stVersionInfo, out messages, out stNewPath);
                    }
                    
                    // Copies the converted file into the profile root folder; CopyFileUndoable
                    // ignores a null result path.
                    if ( bCopyResult )
                    {                        
                        this.CopyFileUndoable(stNewPath, stProfileRootPath);
                    }
                }
                // Follows the same sequence as the Java branch, with .dll as the link suffix.
                // stExtension is cleaned only if the Java extension branch ran before.
                if ( bConvertToCSharp )
                {
                    ConversionConfiguration config = new ConversionConfiguration(converter.Options,
                        TargetLanguage.CSharp,
                        stTempOutPath,
                        flags,
                        visualElements,
                        inputs,
                        additionalInterfaceAssemblies,
                        additionalPublicObjectFactoryInterfaces);

                    tempFolders.Add( config.TempFolder );

                    callback( 60 );
                    string stNewAssemblyPath = null;
                    if (GenerateExtension && converter is IConversionService2)
                    {
                        ((IConversionService2)converter).Execute(gdAppl, PROGRAM_NAME, config, stVersionInfo, out messages, out stNewAssemblyPath,
                            stProfilePathToLink + ".dll", stExtension, visuElemInterface);
                    }
                    else if (converter is IConversionService2)
                    {
                        ((IConversionService2)converter).Execute(gdAppl, PROGRAM_NAME, config, stVersionInfo, out messages, out stNewAssemblyPath,
                           String.Empty, String.Empty, visuElemInterface);
                    }
                    else 
                    {
                        converter.Execute(gdAppl, PROGRAM_NAME, config, stVersionInfo, out messages, out stNewAssemblyPath);
                    }
                    
                    if ( bCopyResult )
                    {                        
                        this.CopyFileUndoable( stNewAssemblyPath, stProfileRootPath );
                    }
                }
                callback( 98 );
                // Messages are shown only after a successful run; on a ConversionException they go
                // into the thrown exception instead.
                if ( bShowErrorMessages )
                {
                    this.ShowMessages( messages );
                }
            }
            catch (ConversionException)
            {
                // The original exception text is replaced by the formatted converter messages.
                // When these give an empty text, the original exception is rethrown.
                Severity mostImportantSeverity = Severity.Verbose;
                // RetrieveMessages returns an empty string for a null list and for lists whose
                // most important entry ranks below a warning; both cases lead to the rethrow.
                String sMessages = this.RetrieveMessages( messages, out mostImportantSeverity );
                if (string.IsNullOrEmpty(sMessages))
                {
                    throw;
                }
                throw new ConversionException( sMessages );
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                // Other exceptions are only traced and rethrown unchanged. The throws in the
                // ConversionException handler do not pass through here, because sibling catch
                // blocks do not catch each other.
                throw;
            }
            finally
            {
                // remove the project directories
                // at least one should be created
                if ( !s_bDebug )
                {
                    // Runs on success and on failure alike; in debug mode the generated sources
                    // are kept.
                    this.SafeDeleteTempFolders( tempFolders );
                }
            }
        }

        private IConversionService CreateConversionService()
        {
            try
            {
                // A TypeNotFoundException from the component manager becomes a ConversionException
                // with a readable text; other exceptions pass through.
                return (IConversionService)ComponentManager.Singleton.CreateInstance(GUID_CONVERSION_SERVICE);
            }
            catch (PELTELOR.ElreVia.Core.Components.TypeNotFoundException)
            {
                throw new ConversionException(Strings.ConverterNotAvailable_Error);
            }
        }

        private void CopyFileUndoable( string stSourceFilePath, string stProfileRootPath  )
        {
            if ( null != stSourceFilePath )
            {
                // The file name is the part after the last backslash. Without a backslash,
                // LastIndexOf gives -1 and the whole string is taken as the name.
                int nFileNameIndex = stSourceFilePath.LastIndexOf("\\");
                string stFileName = stSourceFilePath.Substring(nFileNameIndex + 1);

                // file location is our profile path
                string stServiceFilePath = Path.Combine( stProfileRootPath, stFileName );

                // An existing target is removed through an undoable delete before the copy, so
                // both steps are recorded on the same undo manager.
                if (File.Exists(stServiceFilePath))
                {
                    DeleteFileAction delAction = new DeleteFileAction(stServiceFilePath);
                    _undoMan.DoAction(delAction);
                }
                FileCopyAction action = new FileCopyAction(stSourceFilePath, stServiceFilePath);
                _undoMan.DoAction(action);
            }
        }

        private void SafeDeleteTempFolders( ICollection<string> tempFolders )
        {
            try
            {
                // The catch lies outside the loop, so the first folder that fails ends the loop
                // and the remaining folders are left in place. Folders that no longer exist are
                // skipped.
                foreach( string tempFolder in tempFolders )
                {
                    if ( Directory.Exists( tempFolder ) )
                    {
                        Utilities.DeleteDirectory(tempFolder);
                        Directory.Delete(tempFolder);
                    }
                }
            }
            // we dont want to throw exceptions
            catch
            {
            }
        }

        /// <summary>
        /// Builds the conversion project inside two compound undo actions: the first covers the
        /// device and the libraries, the second the generated program. When the device contains no
        /// application, it returns Guid.Empty, writes no program and leaves stVersionInfo empty.
        /// </summary>
        private Guid CreateObjectTree( InstallableVisualElement[] elements, Dictionary<string, object> additionalInterfaceAssemblies,
            Dictionary<FullyQualifiedInterface, object> additionalPublicObjectFactoryInterfaces, 
            IConversionService converter, bool bCommand, 
            out string stVersionInfo, out Guid gdDevice, out bool bVisuElemsGE3_5_2_0found )
        {
            Guid gdAppl = Guid.Empty;
            stVersionInfo = string.Empty;
            bVisuElemsGE3_5_2_0found = false;

            // These object changes are recorded by the undo manager of the primary project, not by
            // _undoMan.
            IUndoManager undoManager = SystemInstances.ObjectMgr.GetUndoManager(SystemInstances.Engine.Projects.PrimaryProject.Handle);
            undoManager.BeginCompoundAction( "AddingImplicitObjects" );
            // Tracks whether a compound action is open, so the finally block ends exactly the one
            // still open when an exception leaves the method.
            bool bCompoundActionOpen = true;
            try
            {
            // Each call creates a new device guid and hands it to the caller through gdDevice.
            gdDevice = Guid.NewGuid();
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            IObjectFactory factory;
            IDeviceObject deviceObj = CreateDeviceObject( out factory );
            
            // The device is added at top level (parent Guid.Empty) under the name
            // InternalConversionDevice, and the factory is then notified with the same project
            // handle and guid.
            SystemInstances.ObjectMgr.AddObject(nProjectHandle, Guid.Empty, gdDevice, deviceObj, "InternalConversionDevice", -1);
            
            factory.ObjectCreated(nProjectHandle, gdDevice);

            gdAppl = this.FindApplicationGuid(nProjectHandle, gdDevice);

            if (Guid.Empty != gdAppl)
            {
                // Interactive mode loads the libraries each element needs. Command mode instead
                // copies the project's top-level library manager into the application.
                if ( !bCommand )
                {
                    this.LoadNecessaryLibraries(elements, nProjectHandle, gdAppl, out bVisuElemsGE3_5_2_0found);
                }
                else
                {
                    CopyPoolLibManToApplication(nProjectHandle, gdAppl);
                }
                // Closing and reopening here splits the work into two separate undo steps.
                undoManager.EndCompoundAction();
                bCompoundActionOpen = false;
                undoManager.BeginCompoundAction("AddingImplicitObjects2");
                bCompoundActionOpen = true;

                // Shared counter for the generated variable names var0, var1 and so on; every
                // helper that appends a declaration advances it through ref.
                int nLocalDeclarationIndex = 0;
                StringBuilder sbLocalDeclarations = new StringBuilder();

                if (null != elements && 0 < elements.Length)
                {
                    for (int i = 0; i < elements.Length; i++)
                    {
                        InstallableVisualElement element = elements[i];
                        // A blank line separates the declarations of consecutive elements once at
                        // least one variable exists.
                        if (0 < nLocalDeclarationIndex)
                        {
                            sbLocalDeclarations.AppendLine();
                        }

                        // Suppose an element at index 0 has AdditionalPous 'A;B' and TypeName T.
                        // It yields var0 : A, var1 : B and var2 : T, followed by one variable for
                        // each input that carries the factory type attribute.
                        AddAdditionalPous(element, sbLocalDeclarations, ref nLocalDeclarationIndex, this.GenerateExtension);
                        if (!GenerateExtension)
                        {
                            this.CollectInterfaceAssembly(element, additionalInterfaceAssemblies);
                            this.CollectPublicObjectFactoryInterface(element, additionalPublicObjectFactoryInterfaces);
                        }
                        else
                        {
                            // In extension mode the per-element interface assemblies and factory
                            // interfaces are replaced by a single VisuInterfaceExtensions.dll from
                            // the common folder, added only once.
                            string stInterfaceAssembly = string.Format("{0}\\VisuInterfaceExtensions.dll", ComponentManager.Singleton.CommonFolder);
                            if ( !additionalInterfaceAssemblies.ContainsKey( stInterfaceAssembly )) 
                            {
                                additionalInterfaceAssemblies.Add(stInterfaceAssembly, null);
                            }
                        }

                        sbLocalDeclarations.AppendLine(string.Format("	var{0} : {1};", nLocalDeclarationIndex, element.TypeName));
                        nLocalDeclarationIndex++;
                        // Variables derived from inputs are added only outside extension mode.
                        if (!GenerateExtension)
                        {
                            this.ProcessInputs(element, sbLocalDeclarations, ref nLocalDeclarationIndex);
                        }
                    }
                }

                List<String> publicElementInterfaceDeclList = new List<String>();
                List<String> publicElementInterfaceImplList = new List<String>(); 
                if (!GenerateExtension)
                {
                    // These dummies include bDummyBool, which every ADR line of the program body
                    // assigns. Extension mode can omit them because its body is replaced by a
                    // semicolon.
                    sbLocalDeclarations.AppendLine("	dummyDialogResult : VisuElemBase.Visu_DialogResult;");
                    sbLocalDeclarations.AppendLine("	dummyDialogManager : VisuElemBase.Visu_FbDialogManagerConverted;");
                    sbLocalDeclarations.AppendLine("	dummyEditboxInputBorders : VisuElemBase.Visu_EditboxInputBordersConverted;");
                    sbLocalDeclarations.AppendLine("	dummyEditboxInput : VisuElemBase.Visu_EditboxInputConverted;");
                    sbLocalDeclarations.AppendLine("	bDummyBool : BOOL;");

                    // Called with empty library names and no configurations. The two lists then
                    // supply the interface declarations, which become variables, and the
                    // implementations, which become publish lines.
                    VisualElementInterfaceUtilities.CreateVisualElementInterface(String.Empty, String.Empty, (IConversionService3)converter, null, null, ref publicElementInterfaceDeclList, ref publicElementInterfaceImplList, false);
                    AddAdditionalPousElementInterface(publicElementInterfaceDeclList, sbLocalDeclarations, ref nLocalDeclarationIndex);
                }
                String stProgramImplDeclarations = string.Format(@"
{{implicit}}
{{attribute '{0}' := '{1}'}}
PROGRAM {3}
VAR
  {2}
END_VAR", CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 1073741824L, sbLocalDeclarations.ToString(), PROGRAM_NAME);

                // The body is computed in extension mode as well and only replaced afterwards, so
                // DeterminePublishedFunctions is still called.
                String stProgramImplBody = GetProgramImplementation(additionalInterfaceAssemblies, converter, gdAppl);
                stProgramImplBody += GetProgramImplementationElementInterface(publicElementInterfaceImplList);

                if ( GenerateExtension )
                {
                    stProgramImplBody = ";";
                }
                // The returned POU guid is not kept; Execute later receives the application guid
                // and PROGRAM_NAME.
                this.CreatePou(nProjectHandle, gdAppl, PROGRAM_NAME, stProgramImplDeclarations, stProgramImplBody);

                // The version info lists the elements' installation libraries, one per line.
                stVersionInfo = this.CreateVersionInfo(elements, nProjectHandle, gdAppl);
                undoManager.EndCompoundAction();
                bCompoundActionOpen = false;
            }
            }
            finally
            {
                if (bCompoundActionOpen)
                {
                    undoManager.EndCompoundAction();
                }
            }
            return gdAppl;
        }

        private static void CopyPoolLibManToApplication(int nProjectHandle, Guid gdAppl)
        {
            // Only the first library manager found among the application's children is removed.
            IMetaObjectStub tmpOsLibMan = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdAppl);
            foreach (Guid gdChild in tmpOsLibMan.SubObjectGuids)
            {
                IMetaObjectStub osChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChild);
                if (typeof(ILibManObject).IsAssignableFrom(osChild.ObjectType))
                {
                    PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, gdChild);
                    break;
                }
            }

            foreach (Guid gdChild in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub tmpOsLibManPool = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChild);
                // An object whose parent guid is Guid.Empty sits at project level; only the first
                // such library manager is cloned.
                if (Guid.Empty == tmpOsLibManPool.ParentObjectGuid && typeof(ILibManObject).IsAssignableFrom(tmpOsLibManPool.ObjectType))
                {
                    IMetaObject moLibManPool = SystemInstances.ObjectMgr.GetObjectToRead(tmpOsLibManPool.ProjectHandle, tmpOsLibManPool.ObjectGuid);
                    // The clone is added under the application with a new guid and the name
                    // LibMan, and the project-level object stays where it is.
                    ILibManObject libmanObject = (ILibManObject)moLibManPool.Object.Clone();
                    PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.AddObject(nProjectHandle, gdAppl, Guid.NewGuid(), libmanObject, "LibMan", -1);
                    // ILibraryLoader7 is the loader interface that offers ResolveAllLibraries for
                    // one application.
                    ILibraryLoader7 libloader = Common.LibraryLoader as ILibraryLoader7;
                    Debug.Assert(null != libloader);
                    libloader.ResolveAllLibraries(nProjectHandle, gdAppl);
                    break;
                }
            }
        }

        /// <summary>Add additional local variable declaration for the generated Program</summary>
        private void AddAdditionalPousElementInterface( List<String> declList, StringBuilder sb, ref int j )
        {
            // Each interface name becomes a variable qualified with VisuElemBase, continuing the
            // shared numbering. For example, names I1 and I2 at index 5 give var5 and var6.
            foreach( String stCurrentDecl in declList )
            {
                // define the PLC var
                sb.AppendLine(string.Format("	var{0} : VisuElemBase.{1};", j, stCurrentDecl));
                j++;
            }
        }

        private String GetProgramImplementationElementInterface( List<String> implList )
        {
            String stPublishFunction = "{ieccodeconversion_publish_function}";

            StringBuilder sb = new StringBuilder();

            foreach( String stCurrentImpl in implList )
            {
                sb.AppendLine( stPublishFunction );

                sb.AppendLine( String.Format("bDummyBool := ADR(VisuElemBase.{0}) <> VisuElemBase.NULL;", stCurrentImpl) );
            }

            return sb.ToString();
        }


        /// <summary>
        /// Add local variable declaration for the generated Program
        /// </summary>
        private void AddAdditionalPous(InstallableVisualElement element, StringBuilder sb, ref int j, bool bGenerateExtension)
        {
            if ( element.NeedsAdditionalPous )
            {
                string stAdditionalPous = element.AdditionalPous;
                if (!string.IsNullOrEmpty(stAdditionalPous))
                {
                    // Empty entries from doubled or trailing semicolons are dropped, so 'A;;B;'
                    // gives A and B.
                    string[] pous = stAdditionalPous.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string stPou in pous)
                    {
                        Boolean bADD = true;
                        if ( bGenerateExtension )
                        {
                            // In extension mode, names starting with VisuElemBase. in any letter
                            // case are skipped and do not consume an index.
                            bADD = !stPou.StartsWith("VisuElemBase.", StringComparison.OrdinalIgnoreCase );
                        }
                        if ( bADD )
                        { 
                            // define the PLC var
                            sb.AppendLine(string.Format("	var{0} : {1};", j, stPou));
                            j++;
                        }
                    }
                }
            }
        }

        private void CollectInterfaceAssembly(InstallableVisualElement element, Dictionary<string, object> additionalInterfaceAssemblies)
        {
            if (element.NeedsInterfaceAssembly)
            {
                string stInterfaceAssembly = element.InterfaceAssembly;
                // The dictionary serves as a set of paths with null values, so a path named by
                // several elements is added once. GetProgramImplementation later lists these keys
                // after VisuGenerated.dll.
                if (!additionalInterfaceAssemblies.ContainsKey(stInterfaceAssembly))
                {
                    additionalInterfaceAssemblies.Add(stInterfaceAssembly, null);
                }
            }
        }

        private void CollectPublicObjectFactoryInterface(InstallableVisualElement element, Dictionary<FullyQualifiedInterface, object> additionalPublicObjectFactoryInterfaces)
        {
            if (element.NeedsPublicObjectFactoryInterface)
            {
                string stPublicObjectFactoryInterface = element.PublicObjectFactoryInterface;
                string name = string.Empty;
                // The last dot-separated part is the interface name and the rest is the namespace.
                // 'A.B.IFoo' gives IFoo in namespace A.B, and a name without a dot gets an empty
                // namespace.
                string[] parts = stPublicObjectFactoryInterface.Split(new char[] { '.' });
                if (parts.Length > 1)
                {
                    string[] ns = new string[parts.Length - 1];
                    System.Array.Copy(parts, ns, parts.Length - 1);
                    stPublicObjectFactoryInterface = parts[parts.Length - 1];
                    name = string.Join(".", ns);
                }
                FullyQualifiedInterface fqifc = new FullyQualifiedInterface(stPublicObjectFactoryInterface, name);
                // Duplicates are detected through FullyQualifiedInterface's own equality.
                if (!additionalPublicObjectFactoryInterfaces.ContainsKey(fqifc))
                {
                    additionalPublicObjectFactoryInterfaces.Add(fqifc, null);
                }
            }
        }


        private void ProcessInputs(InstallableVisualElement element, StringBuilder sb, ref int j)
        {
            if ( null != element.AvailableInputs && 0 < element.AvailableInputs.Length )
            {
                for( int i = 0; i < element.AvailableInputs.Length; i++ )
                {
                    // Only inputs implementing IVisualElementInputInformation4 are checked for
                    // attributes. For those with ieccodeconversion_usetypeforfactory, the
                    // attribute value becomes the type of a new variable.
                    if (element.AvailableInputs[i] is IVisualElementInputInformation4)
                    {
                        IVisualElementInputInformation4 input = (IVisualElementInputInformation4)element.AvailableInputs[i];
                        if (input.HasAttribute( "ieccodeconversion_usetypeforfactory" ))
                        {
                            string stType = input.GetAttributeValue( "ieccodeconversion_usetypeforfactory" );
                            sb.AppendLine(string.Format("	var{0} : {1};", j, stType));
                            j++;
                        }
                    }
                }
            }
        }

        private void LoadNecessaryLibraries(InstallableVisualElement[] elements, int nProjectHandle, Guid gdAppl, out bool bVisuElemsGE3_5_2_0found)
        {
            bVisuElemsGE3_5_2_0found = false;
            ILibraryLoader libLoader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
            // Records the library strings already loaded across all elements, so a library named
            // by several elements is loaded once.
            Dictionary<String, Object> loadedLibs = new Dictionary<String, Object>();
            foreach( InstallableVisualElement element in elements )
            {
                foreach( String stNecessaryLibrary in element.NecessaryLibraries )
                {
                    if ( !string.IsNullOrEmpty( stNecessaryLibrary ))
                    {
                        if (!loadedLibs.ContainsKey(stNecessaryLibrary))
                        {
                            // The version check stops once a match is found, but loading continues
                            // for the remaining libraries.
                            if ( !bVisuElemsGE3_5_2_0found )
                            {
                                bVisuElemsGE3_5_2_0found = IsVisuElems_GE_3_5_2_0( stNecessaryLibrary );
                            }
                            libLoader.LoadLibrary( stNecessaryLibrary, nProjectHandle, gdAppl, false );
                            loadedLibs.Add( stNecessaryLibrary, null );
                        }
                    }
                }
            }
        }

        internal static bool IsVisuElems_GE_3_5_2_0(string stLib)
        {
            bool result = false;
            char[] seps = new char[] { ' ' };
            Version vs = new Version("3.5.2.0");
            string[] parts = stLib.Split(seps, StringSplitOptions.RemoveEmptyEntries);
            if (parts != null && 3 == parts.Length)
            {
                if ("VisuElems,".Equals(parts[0]) && "(System)".Equals(parts[2]))
                {
                    try
                    {
                        Version v = new Version(parts[1]);
                        result = v >= vs;
                    }
                    catch { }
                }
            }
            return result;
        }

        private string CreateVersionInfo( InstallableVisualElement[] elements, int nProjectHandle, Guid gdAppl )
        { 
            StringBuilder sb = new StringBuilder();
            // Elements without an installation library are skipped. Newlines go only between
            // entries, so L1 and L2 give 'L1', a newline, then 'L2'.
            for ( int i = 0; i < elements.Length; i++ )
            {
                string stInstallLibrary = elements[i].InstallationLibrary;
                if ( !string.IsNullOrEmpty( stInstallLibrary ))
                {
                    if ( 0 < sb.Length )
                    {
                        sb.AppendLine();
                    }
                    sb.Append( elements[i].InstallationLibrary );
                }
            }
            return sb.ToString();
        }

        private String GetProgramImplementation( Dictionary<String, Object> additionalInterfaceAssemblies, IConversionService converter, Guid gdAppl)
        {
            StringBuilder sb = new StringBuilder();

            // The body starts with a call to Visu_Prg, three fixed published functions and a call
            // to Visu_FctDeriveMaximalAdditionalClientDataSizeInAllVisus, before the functions
            // found in the assemblies.
            sb.AppendLine("VisuElemBase.Visu_Prg();");
            String stPublishFunction = "{ieccodeconversion_publish_function}";

            sb.AppendLine(stPublishFunction);
            sb.AppendLine("bDummyBool := ADR(VisuElemBase.VisuFctDrawElementErrorState) <> VisuElemBase.NULL;");
            sb.AppendLine(stPublishFunction);
            sb.AppendLine("bDummyBool := ADR(VisuElemBase.Visu_FctGetElementTooltipConverted) <> VisuElemBase.NULL;");
            sb.AppendLine(stPublishFunction);
            sb.AppendLine("bDummyBool := ADR(VisuElemBase.Visu_FctGetErrorTextConverted) <> VisuElemBase.NULL;");
            sb.AppendLine("Visu_FctDeriveMaximalAdditionalClientDataSizeInAllVisus();");

            //assemblies:
            int count = 1 + additionalInterfaceAssemblies.Count;
            string[] interfaceAssemblies = new string[count];
            // VisuGenerated.dll from the common folder comes first, followed by the collected
            // assembly keys; two collected assemblies give an array of three entries.
            interfaceAssemblies[0] = string.Format("{0}\\VisuGenerated.dll", ComponentManager.Singleton.CommonFolder);
            additionalInterfaceAssemblies.Keys.CopyTo(interfaceAssemblies, 1);

            string[] stPublishedFunctionNames;
            // A service that implements IConversionService4 also receives the application guid.
            IConversionService4 service4 = converter as IConversionService4;
            if (null != service4)
            {
                stPublishedFunctionNames = service4.DeterminePublishedFunctions(interfaceAssemblies, gdAppl);
            }
            else
            {
                stPublishedFunctionNames = converter.DeterminePublishedFunctions(interfaceAssemblies);
            }

            // A null result adds no lines.
            if (null != stPublishedFunctionNames)
            {
                for (int i = 0; i < stPublishedFunctionNames.Length; i++)
                {
                    sb.AppendLine(stPublishFunction);
                    String stNamespaceQualifier = String.Empty;
                    // Names without the VisuElemBase. prefix get it, so 'Foo' is written as
                    // VisuElemBase.Foo, while 'visuelembase.Foo' keeps its own spelling.
                    if (!stPublishedFunctionNames[i].StartsWith("VisuElemBase.", StringComparison.OrdinalIgnoreCase))
                    {
                        stNamespaceQualifier = "VisuElemBase.";
                    }
                    sb.AppendLine(String.Format("bDummyBool := ADR({0}{1}) <> VisuElemBase.NULL;", stNamespaceQualifier, stPublishedFunctionNames[i] ));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The application below the device (the first sub object, searched depth first, that is an
        /// application object); Guid.Empty where the device has none.
        /// </summary>
        private Guid FindApplicationGuid(int nProjectHandle, Guid gdParent)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdParent);
            foreach (Guid gdChild in mos.SubObjectGuids)
            {
                IMetaObjectStub child = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChild);
                if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(child.ObjectType))
                    return gdChild;
                Guid gdAppl = FindApplicationGuid(nProjectHandle, gdChild);
                if (Guid.Empty != gdAppl)
                    return gdAppl;
            }
            return Guid.Empty;
        }

        private IDeviceObject CreateDeviceObject( out IObjectFactory objFact )
        {
            objFact = (IObjectFactory)ComponentManager.Singleton.CreateInstance(GUID_DEVICE_OBJECT_FACTORY);

            string[] paras;
            // When a device resolver is present, the identification registered for the converter
            // device name supplies type, id and version. Without a resolver or an identification,
            // a fixed parameter set is used.
            IDeviceResolver deviceResolver = ResolverInstances.DeviceResolver;
            IDeviceIdentification devIdentification = null;
            if (null != deviceResolver)
            {
                string stRepositoryDevice = "PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.ConverterDevice";
                devIdentification = deviceResolver.GetDeviceIdentification(stRepositoryDevice);
            }
            if (null == devIdentification)
            {
                paras = new string[] { "4097", "0000 0004" , "3.3.2.0", "", "6" };
            }
            else
            {
                paras = new string[] { devIdentification.Type.ToString(), devIdentification.Id, devIdentification.Version, "", "6" };
            }

            // The factory is handed back through objFact because CreateObjectTree must notify it
            // after the device is added.
            return (IDeviceObject)objFact.Create(paras);
        }

        private Guid CreatePou( int hNewProject, Guid gdParent, string stPou, string stPouItf, string stPouBody )
        {
            IPOUObject pou = (IPOUObject)ComponentManager.Singleton.CreateInstance(GUID_POUOBJECT);
            ISTImplementationObject impl = (ISTImplementationObject) ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATION);
            // The structured-text implementation is attached first; the interface text is then
            // written through the declaration object the POU already holds.
            pou.Implementation = impl;
            // impl -> imple -> doc -> text
            impl.TextDocument.Text = stPouBody;
            ITextVarDeclObject itf = (ITextVarDeclObject)pou.Interface;
            itf.TextDocument.Text = stPouItf;
            // Adds the POU under gdParent with a new guid and the given name, and returns that
            // guid.
            return SystemInstances.ObjectMgr.AddObject(hNewProject, gdParent, Guid.NewGuid(), pou, stPou, -1);
        }

        private string RetrieveMessages( List<IConverterMessage> messages, out Severity mostImportantSeverity )
        {
            StringBuilder sb = new StringBuilder();
            // Smaller Severity values count as more important here: each comparison keeps the
            // smallest value seen.
            mostImportantSeverity = Severity.Verbose;
            if (null != messages)
            {
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);

                // entries as many as given
                if (messages.Count <= 10)
                {
                    for (int i = 0; i < messages.Count; i++)
                    {
                        if (mostImportantSeverity > messages[i].Severity)
                        {
                            mostImportantSeverity = messages[i].Severity;
                        }
                        sb.Append("• ");
                        sb.Append(messages[i].Text);
                        sb.Append(Environment.NewLine);
                    }
                }
                // entries as many as 10
                else
                {
                    int nCount = 0;
                    for (int i = 0; i < messages.Count; i++)
                    {
                        if (mostImportantSeverity > messages[i].Severity)
                        {
                            mostImportantSeverity = messages[i].Severity;
                        }
                        if ((Severity.Error == messages[i].Severity) && (nCount < 10))
                        {
                            sb.Append("• ");
                            sb.Append(messages[i].Text);
                            sb.Append(Environment.NewLine);
                            nCount++;
                        }
                    }
                    if (nCount < 10)
                    {
                        for (int i = 0; i < messages.Count; i++)
                        {
                            if (mostImportantSeverity > messages[i].Severity)
                            {
                                mostImportantSeverity = messages[i].Severity;
                            }
                            if ((Severity.Error != messages[i].Severity) && (nCount < 10))
                            {
                                sb.Append("• ");
                                sb.Append(messages[i].Text);
                                sb.Append(Environment.NewLine);
                                nCount++;
                            }
                        }
                    }
                }
                // When the most important message ranks below a warning, the whole text is
                // discarded and an empty string returned; a null list also gives an empty string.
                if (Severity.Warning < mostImportantSeverity)
                {
                    return string.Empty;
                }
                if (messages.Count > 10)
                {
                    sb.Append("<...>");
                    sb.Append(Environment.NewLine);
                }
                // The heading is inserted at the very front, ahead of the two leading newlines.
                if ((Severity.Error == mostImportantSeverity) || (Severity.Fatal == mostImportantSeverity))
                {
                    sb.Insert(0, PELTELOR.ElreVia.VisualElemRepository.VisuToolbox.Strings.Conversion_Error);
                }
                else if (Severity.Warning == mostImportantSeverity)
                {
                    sb.Insert(0, PELTELOR.ElreVia.VisualElemRepository.VisuToolbox.Strings.Conversion_Warning);
                }
            }
            return sb.ToString();
        }

        private void ShowMessages( List<IConverterMessage> messages )
        {
            Severity mostImportantSeverity = Severity.Verbose;
            String sMessages = this.RetrieveMessages( messages, out mostImportantSeverity );
            // Nothing is shown for an empty text, and a text whose most important severity is
            // neither error, fatal nor warning is not shown either.
            if (!string.IsNullOrEmpty(sMessages))
            {
                if ((Severity.Error == mostImportantSeverity) || (Severity.Fatal == mostImportantSeverity))
                {                    
                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error( sMessages );
                }
                else if (Severity.Warning == mostImportantSeverity)
                {
                    PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Warning( sMessages );
                }
            }
        }        
    }
}
