using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.External;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.OnlineCommands;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Summary description for Utilities.
    /// </summary>
    abstract internal class Utilities
    {
        #region helper methods

        /// <summary>
        /// A single 4096-byte buffer that every CopyStream call reuses instead of allocating, so
        /// each Read/Write pair moves at most 4096 bytes.
        /// </summary>
        static byte[] s_buffer = new byte[4096];

        /// <summary>
        /// Project part that GetFileReferenceByItem puts into an image pool file id when the id as
        /// stored cannot be resolved.
        /// </summary>
        public static readonly Guid ImageSystemFolderGuid = new Guid("{5CE3DA45-DB07-42e7-A21C-A00FFF4ED8F6}");

        /// <summary>
        /// Lower bound for InstantiationBugfix33301Included: compiler versions from this one upward
        /// count as included.
        /// </summary>
        static Version s_verBugfixInstantiation3133 = new Version("3.1.3.3");
        /// <summary>
        /// The one version excluded from that range even though it lies above the lower bound.
        /// </summary>
        static Version s_ver3200 = new Version("3.2.0.0");

        /*****************************************************************************
		 * Function     : copies content of a stream by writing chunks
		 * Tasks        : if dest stream throws during write, the exception is passed
		 *******************************************************************/
		public static void CopyStream(Stream source, Stream dest)
		{
            // Both arguments are checked before any byte is read, so a null dest never leaves
            // source partly consumed.
            if (source == null)
                throw new ArgumentNullException("source");
            if (dest == null)
                throw new ArgumentNullException("dest");

            int nbytesRead = -1;
            // Copies from the current position of source until Read returns 0 at end of stream.
            // Neither stream is rewound beforehand, and dest is not flushed or closed here. A
            // 10000-byte source takes three writes of 4096, 4096 and 1808 bytes.
            while ((nbytesRead = source.Read(s_buffer, 0, s_buffer.Length)) > 0)
            {
                // Only nbytesRead bytes are written, because the last Read can fill the buffer
                // only partly and the rest of it still holds bytes from the previous chunk.
                dest.Write(s_buffer, 0, nbytesRead);
            }
		}

        ///<summary>
        /// Copies a visualization.
        ///</summary>
        ///<exception cref="IOException">In case of IO related exceptions</exception>
        ///<exception cref="NotSupportedException">In case of unsupported usage</exception>
        ///<exception cref="ObjectDisposedException">Currently never</exception>
        internal static IVisualObject CloneVisualization(IVisualObject visualObject)
        {
            Debug.Assert(visualObject != null, "visualObject != null");

            // The copy is made by saving visualObject into an in-memory stream with the binary
            // archive writer and loading a new object back from the same bytes.
            ChunkedMemoryStream stream = new ChunkedMemoryStream();

            IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveWriter);
            Debug.Assert(writer != null, "writer != null");
            // Strings are written as UTF-16 through Encoding.Unicode, and the reader is
            // initialized without an encoding argument.
            writer.Initialize(stream, Encoding.Unicode);
            writer.Save(visualObject);

            // Rewinding is required, because after Save the position sits at the end of the
            // written data and the reader would otherwise start there with nothing left to load.
            stream.Position = 0;
            IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveReader);
            Debug.Assert(reader != null, "reader != null");
            reader.Initialize(stream);
            // If the archive yields an object that is not an IVisualObject, the cast throws
            // InvalidCastException.
            IVisualObject vo = (IVisualObject)reader.Load();
            return vo;
        }

        ///<summary>
        /// Copies a unit conversion object.
        ///</summary>
        internal static IUnitConversionObject CloneUnitConversionObject(IUnitConversionObject convObject)
        {
            Debug.Assert(convObject != null, "convObject != null");

            // Uses the same write, rewind and read round trip as CloneVisualization, here for a
            // unit conversion object.
            ChunkedMemoryStream stream = new ChunkedMemoryStream();

            IArchiveWriter writer = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveWriter);
            Debug.Assert(writer != null, "writer != null");
            writer.Initialize(stream, Encoding.Unicode);
            writer.Save(convObject);

            stream.Position = 0;
            IArchiveReader reader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(Guids.NewBinaryArchiveReader);
            Debug.Assert(reader != null, "reader != null");
            reader.Initialize(stream);
            IUnitConversionObject uco = (IUnitConversionObject)reader.Load();
            return uco;
        }
        #endregion

        #region lookup methods
        /// <summary>
		/// Try to find file reference in the following order :
		/// 	First Hop: search the id in whole project
		/// </summary>
        public static PELTELOR.ElreVia.Core.External.IFileReference GetFileReferenceById(string stFileId, int nProjectHandle, Guid objectGuid)
        {
            // A null or empty id returns null without consulting the file reference manager.
            if ((stFileId == null) || (stFileId.Length == 0))
                return null;

            PELTELOR.ElreVia.Core.External.IFileReference fileReference = null;
            try
            {
                // Resolves stFileId in the project given by nProjectHandle on behalf of
                // objectGuid. Any exception from the manager becomes a null result, so a failing
                // lookup and a missing file look the same to the caller.
                fileReference = PELTELOR.ElreVia.Core.SystemInstances.Engine.FileReferenceManager.CreateExternalFile(
                        stFileId,
                        nProjectHandle,
                        objectGuid,
                        false,                          // device unique
                        Guid.Empty,                     // id unique guid
                        null);                          // path to file to create external file from
            }
            catch (Exception)
            {
                // Never mind - may happen in case of inconsistent file references
                fileReference = null;
            }

            return fileReference;
        }

        public static PELTELOR.ElreVia.Core.External.IFileReference GetFileReferenceByItem(
            PELTELOR.ElreVia.ImagePool.IImagePoolItem item, 
            int nProjectHandle, 
            Guid objectGuid)
        {
            // Try the id supplied by image pool
            if ((item == null) || (item.FileID == null) || (item.FileID.Length == 0))
                return null;

           // The first attempt uses the id exactly as the image pool stores it.
           PELTELOR.ElreVia.Core.External.IFileReference fileReference = GetFileReferenceById(item.FileID, nProjectHandle, objectGuid);
            if (fileReference == null)
            {
                // In case we could not find the file we consider it to be  a file
                // linked to the image system folder

                // Split id => split into project guid and resource guid
                string[] stIdParts = item.FileID.Split('|');

                // Replace the id part of the project that is containing it by the VOs's one
                item.FileID = ImageSystemFolderGuid + "|" + stIdParts[1];
                // This is the second and last attempt, and null is returned if it also fails.
                fileReference = GetFileReferenceById(item.FileID, nProjectHandle, objectGuid);
            }
            return fileReference;
        }

        /// <summary>
        /// Builds the path of the global text list file stFile from the configured folder.
        /// </summary>
        public static string GetGlobalTextListFilePath(string stFile, bool bCheckCompilerVersion, bool bUseEnvironmentVariable)
        {
            // Set when the configured folder contains environment variables that must stay
            // unexpanded in the result. It also keeps Path.GetFullPath away from that folder
            // further down.
            bool bKeepUnexpandedPath = false;
            string stFilePath = string.Empty;
            string stFolder = VisualOptionsWatcher.Singleton.GlobalTextListFilePath;
            // When GE_V33_1_0 holds, the folder setting that includes the project option replaces
            // the plain setting.
            if (CodeGeneration.CompilerVersions.GE_V33_1_0)
                stFolder = VisualOptionsWatcher.Singleton.GlobalTextListFilePathWithProjectOption;

            string stExpandedFolder = string.Empty;
            if (!string.IsNullOrEmpty(stFolder))
                stExpandedFolder = Environment.ExpandEnvironmentVariables(stFolder);

            // The expanded folder is used only when the caller does not ask for environment
            // variables and either skips the compiler check or GE_V35_3 holds. Otherwise, if
            // expansion changed anything, the variables are kept as written. For example,
            // "%X%\lists" with bUseEnvironmentVariable true stays "%X%\lists" and sets
            // bKeepUnexpandedPath.
            if (!string.IsNullOrEmpty(stExpandedFolder) && !bUseEnvironmentVariable
                && (!bCheckCompilerVersion || CodeGeneration.CompilerVersions.GE_V35_3))
            {
                stFolder = stExpandedFolder;
            }
            else if (stFolder != stExpandedFolder)
            {
                bKeepUnexpandedPath = true;
            }

            // ".\", an empty string and "\" all mean the folder that holds the primary project
            // file.
            if (stFolder == ".\\" || stFolder == "" || stFolder == "\\")
            {
                // relative to the project folder
                string stProjectFolder = SystemInstances.Engine.Projects.PrimaryProject.Path;
                // Strips the file name from the project path: "C:\Proj\Plant.project" gives
                // "C:\Proj", so stFile "texts.txt" yields "C:\Proj\texts.txt". A path without any
                // separator makes LastIndexOf return -1, and Substring then throws
                // ArgumentOutOfRangeException.
                int nIndex = stProjectFolder.LastIndexOf(Path.DirectorySeparatorChar);
                stProjectFolder = stProjectFolder.Substring(0, nIndex);
                stFilePath = Path.Combine(stProjectFolder, stFile);
                if (!string.IsNullOrEmpty(stFilePath) && !bUseEnvironmentVariable
                    && (!bCheckCompilerVersion || CodeGeneration.CompilerVersions.GE_V35_3))
                {
                    // Applies the same expansion rule as for the folder, this time to the combined
                    // project-relative path.
                    stFilePath = Environment.ExpandEnvironmentVariables(stFilePath);
                }
            }
            else
            {
                // A folder without variables is made absolute by GetFullPath, which resolves a
                // relative folder against the process's current directory. A folder kept
                // unexpanded is combined as written, because GetFullPath would treat "%X%" as an
                // ordinary relative folder name.
                stFilePath = Path.Combine(bKeepUnexpandedPath ? stFolder : Path.GetFullPath(stFolder), stFile);
            }
            // The result is normalized to forward slashes and lower case, so "C:\Proj\Texts.txt"
            // becomes "c:/proj/texts.txt" no matter how the folder was spelled in the options.
            stFilePath = stFilePath.Replace("\\", "/").ToLowerInvariant();
            return stFilePath;
        }

        public static bool UseAnyStringCast(IBasicTypeNode node)
        {
            // All three conditions must hold: the node accepts an expression, carries
            // StringAllowAnyType, and NodeIsVisible reports it visible. The first check that fails
            // returns false.
            if (!node.AcceptsExpression)
                return false;
            if (!node.Attributes.HasAttribute("StringAllowAnyType"))
                return false;
            if (!NodeIsVisible(node))
                return false;
            return true;
        }

        public static string DoAnyStringCast(string stValue)
        {
            string stPrefix = string.Empty;
            string stSuffix = string.Empty;
            // Only the exact literals "0" and "1" get the extra BOOL_TO_INT wrapper. "0" becomes
            // "ANY_TO_STRING(BOOL_TO_INT(0))" while "x" becomes "ANY_TO_STRING(x)". Other
            // spellings such as "TRUE" or " 1" are not wrapped.
            if (stValue.Equals("0") || stValue.Equals("1"))
            {
                stPrefix = "BOOL_TO_INT(";
                stSuffix = ")";
            }
            // The placeholders are ordered prefix, value, suffix, and both prefix and suffix stay
            // empty unless the value matched above.
            return string.Format("ANY_TO_STRING({1}{0}{2})", stValue, stPrefix, stSuffix);
        }

        /// <summary>
        /// Replaces all characters that are neither letters nor digits by an underscore.
        /// </summary>
        public static string EscapeProjectId(string stProId)
        {
            // The output has exactly one character per input character, so "My.Proj-1" gives
            // "My_Proj_1" and an empty id gives an empty string. Non-ASCII letters and digits
            // count as letters or digits and are kept.
            StringBuilder sb = new StringBuilder();
            foreach (char ch in stProId)
            {
                if (char.IsLetterOrDigit(ch))
                    sb.Append(ch);
                else
                    sb.Append('_');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Go up the hierarchy until an application is reached.
        /// </summary>
        /// <returns>Guid.Empty if not found</returns>
        public static Guid GetApplicationGuid(IMetaObjectStub mosAppChild)
        {
            if (mosAppChild == null)
                throw new ArgumentNullException("mosAppChild");

            // The walk starts at mosAppChild itself, so an application stub returns its own guid.
            // It then follows ParentObjectGuid links until a stub whose type implements
            // IApplicationObject, or stops after the root, whose parent guid is empty.
            IMetaObjectStub mos = mosAppChild;
            while (mos != null && !typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
            {
                if (mos.ParentObjectGuid != Guid.Empty)
                    mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
                else
                    mos = null;
            }
            // The root was passed without meeting an application.
            if (mos == null)
                return Guid.Empty;
            return mos.ObjectGuid;
        }

        /// <summary>
        /// All applications located directly below the plc logic objects of the given device.
        /// </summary>
        public static IList<IMetaObjectStub> GetAllTopLevelApplicationsBelowDevice(int nProjectHandle, Guid gdDevice)
        {
            // Throws ArgumentException when the guid is not in the project or does not denote a
            // device.
            if (!SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdDevice))
                throw new ArgumentException("nProjectHandle, gdDevice");

            IMetaObjectStub mosDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdDevice);
            if (!typeof(IDeviceObject).IsAssignableFrom(mosDevice.ObjectType))
                throw new ArgumentException("must point to a device", "nProjectHandle, gdDevice");

            List<IMetaObjectStub> ret = new List<IMetaObjectStub>();
            // Searches exactly two levels: direct children of the device that are plc logic
            // objects, then their direct children that are applications. Applications nested
            // deeper are not returned, and the order follows SubObjectGuids.
            foreach (Guid gdChild in mosDevice.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChild);
                if (typeof(IPlcLogicObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    foreach (Guid gdApp in mosChild.SubObjectGuids)
                    {
                        IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApp);
                        if (typeof(IApplicationObject).IsAssignableFrom(mosApp.ObjectType))
                            ret.Add(mosApp);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Name of the start visualization of the visual manager. If none is configured, the first
        /// visualization of the project is taken and stored as start visualization.
        /// </summary>
        public static string GetStartVisualization(IMetaObjectStub mosVisualManager)
        {
            string stStartVisu = string.Empty;
            if (mosVisualManager != null)
            {
                // The visual manager is fetched for reading only.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosVisualManager.ProjectHandle, mosVisualManager.ObjectGuid);
                IVisualManagerObject vmo = (IVisualManagerObject)mo.Object;
                // A null or empty StartVisu triggers a scan of all project objects in the order
                // GetAllObjects returns them. The first one whose type is VisualObject or derived
                // from it supplies the name.
                if (string.IsNullOrEmpty(vmo.ViewSettings.StartVisu))
                {
                    Guid[] gds = SystemInstances.ObjectMgr.GetAllObjects(mosVisualManager.ProjectHandle);
                    foreach (Guid gd in gds)
                    {
                        IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mosVisualManager.ProjectHandle, gd);
                        if (typeof(VisualObject).IsAssignableFrom(mos.ObjectType))
                        {
                            stStartVisu = mos.Name;
                            break;
                        }
                    }
                    // The found name is assigned to ViewSettings.StartVisu only when a
                    // visualization exists. With none, the settings stay untouched and an empty
                    // string is returned, as it is for a null mosVisualManager.
                    if (stStartVisu != null && stStartVisu.Length > 0)
                        vmo.ViewSettings.StartVisu = stStartVisu;
                }
                else
                    stStartVisu = vmo.ViewSettings.StartVisu;
            }
            return stStartVisu;
        }

        public static string MaskIecEscapeCharacters(string st)
        {
            if (string.IsNullOrEmpty(st))
                return st;
            // "$" must be doubled before quotes are escaped, or the "$" inserted for each quote
            // would be doubled again. For example, "a'$" becomes "a'$$" and then "a$'$$". Null and
            // empty input are returned unchanged.
            return st.Replace("$", "$$").Replace("'", "$'");
        }

        /// <summary>The font style bits as the visualization stores them (part 064 keeps its enum of them internal).</summary>
        [Flags]
        private enum FontStyleFlags : ushort
        {
            /// <summary>
            /// These bits differ from System.Drawing.FontStyle, where Bold is 1 and Italic is 2;
            /// here Italic is 1 and Bold is 2. That is why ConvertFontStyle maps the styles bit by
            /// bit instead of casting.
            /// </summary>
            Italic = 0x0001,
            Bold = 0x0002,
            Underline = 0x0004,
            Strikeout = 0x0008
        }

        public static ushort ConvertFontStyle(FontStyle style)
        {
            // Example: Bold | Underline (FontStyle value 5) becomes 0x0002 | 0x0004 = 6, and
            // FontStyle.Regular (0) yields 0.
            FontStyleFlags flags = 0;
            if ((style & FontStyle.Bold) != 0)
                flags |= FontStyleFlags.Bold;
            if ((style & FontStyle.Italic) != 0)
                flags |= FontStyleFlags.Italic;
            if ((style & FontStyle.Underline) != 0)
                flags |= FontStyleFlags.Underline;
            if ((style & FontStyle.Strikeout) != 0)
                flags |= FontStyleFlags.Strikeout;
            return (ushort)flags;
        }

        public static string GetSignatureFlagAttribute(SignatureFlag sf)
        {
            // Zero means no flags and produces no attribute text at all.
            if (sf == 0)
                return string.Empty;
            // Doubled braces are literal braces in string.Format, and the flags are written as a
            // decimal number. Flags with value 5 give "{attribute '<name>' := '5'}", with the name
            // taken from CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG.
            return string.Format("{{attribute '{0}' := '{1}'}}", CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, (long)sf);
        }

        public static string GetMessageGuidPragma(Guid gd)
        {
            return string.Format("{{messageguid '{0}'}}\n", gd);
        }

        public static string NoStartVisuDisplayArbitrary
        {
            get
            {
                // Joins two localized sentences with one space.
                return CombineStringsWithSpace(Strings.NoStartVisuConfigured_Warning, Strings.DisplayingArbitraryVisu);
            }
        }

        public static string InvalidStartVisuDisplayArbitrary(string st)
        {
            Debug.Assert(st != null, "st != null");
            // st is inserted through string.Format, so the placeholder in the localized pattern
            // decides where the name appears.
            return CombineStringsWithSpace(string.Format(Strings.StartVisuNotExistingPattern, st), Strings.DisplayingArbitraryVisu);
        }

        private static string CombineStringsWithSpace(params string[] args)
        {
            // string.Join treats null entries as empty strings, which can leave a doubled space.
            return string.Join(" ", args);
        }

        private static bool ObjectFitsToPath(IMetaObjectStub mos, string[] stsPath)
        {
            // A null stub and a null or empty path never match.
            if ((mos == null) || (stsPath == null) || (stsPath.Length == 0))
                return false;

            // Compares the path from its last element backward against mos and its ancestors,
            // ignoring case. The path {"Dev","App","Visu"} matches when mos is named "Visu", its
            // parent "App" and its grandparent "Dev". Ancestors above "Dev" are not checked, so
            // the path only has to match the lower end of the hierarchy.
            IMetaObjectStub mosCurr = mos;
            // walk up the path from rightmost element
            for (int i = stsPath.Length - 1; i >= 0; --i)
            {
                // The hierarchy ended before the path did, for example a three-element path
                // against an object only two levels deep.
                if (mosCurr == null)
                    return false;

                // current path element does not match
                if (string.Compare(mosCurr.Name, stsPath[i], StringComparison.OrdinalIgnoreCase) != 0)
                    return false;

                // root reached?
                if (mosCurr.ParentObjectGuid != Guid.Empty)
                {
                    mosCurr = SystemInstances.ObjectMgr.GetMetaObjectStub(
                        mosCurr.ProjectHandle, mosCurr.ParentObjectGuid);
                }
                else
                    mosCurr = null;
            }
            return true;
        }

        /// <summary>
        /// Search by id. For a plug-in project the search to enabled objects only will fail, because the name is
        /// not known to the VOs text id. So we search for all objects and get one by its id.
        /// </summary>
        public static IImagePoolObject GetImagePoolFromId(string stBmpId, int iProjHandleSearching, System.Guid gdObjSearching)
        {
            // A new searcher is created and initialized on every call, and its result for stBmpId
            // is returned directly, including null when no pool matches.
            IImagePoolSearcher imagePoolSarcher = (IImagePoolSearcher)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Guids.ImagePoolSearcher);
            // override user preference -> need to include disabled 
            imagePoolSarcher.Initialize(iProjHandleSearching, gdObjSearching, false);

            return imagePoolSarcher.SearchForImagePool(stBmpId);
        }

		/// <summary>
		/// Based on the object id, search the project.  "resource\blah.jpg" for example.
		/// </summary>
        public static Size? GetImageSizeIfPossible(string bmpId, int projectHandle, System.Guid objectGuidSearching)
        {
            // Returns null when no pool matches the id or the pool yields no image for it.
            // Otherwise only the pixel size of the image is kept.
            IImagePoolObject imagePoolObject = GetImagePoolFromId(bmpId, projectHandle, objectGuidSearching);
            if (imagePoolObject != null)
            {
                Image image = imagePoolObject.GetImageFromID(bmpId);
                if (image != null)
                    return image.Size;
            }
            return null;
        }

        internal static bool IsSingleEntryElement(IVisualElem elem)
        {
            if (elem == null)
                throw new ArgumentNullException("elem");
            // Frames never count as single entries, and neither does any element whose
            // IVisualElem5 NestedElements is non-null. Only null is tested, so an empty
            // NestedElements array still counts as nested.
            if (elem.IsFrame)
                return false;
            IVisualElem5 newItf = elem as IVisualElem5;
            IVisualElem[] children = (newItf != null) ? newItf.NestedElements : null;
            if (children != null)
                return false;
            return true;
        }

        public static bool IsTopLevelVisualization(IVisualObject vo, VisualUsageType usageType)
        {
            if (vo == null)
                throw new ArgumentNullException("vo");

            // An object without a parent can never be a top-level visualization, and this check
            // also avoids looking up a stub for an empty guid.
            if (vo.MetaObject.ParentObjectGuid == Guid.Empty)
                return false;

            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(
                vo.MetaObject.ProjectHandle, vo.MetaObject.ParentObjectGuid);
            // Only a direct parent that is an application qualifies, so visualizations in folders
            // below the application return false.
            if (!typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                return false;

            // The instantiation check applies only when the compiler version in use falls inside
            // the InstantiationBugfix33301Included range. Otherwise any visualization directly
            // below an application qualifies.
            if (InstantiationBugfix33301Included && !IsInstantiatableVisualization(vo, usageType))
                return false;

            return true;
        }

        public static bool IsInstantiatableVisualization(IMetaObjectStub mos)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");
            // Loads the visualization for reading and derives its usage type from the meta
            // object's properties before delegating.
            IVisualObject vo = (IVisualObject)SystemInstances.ObjectMgr.GetObjectToRead(
                mos.ProjectHandle, mos.ObjectGuid).Object;
            return IsInstantiatableVisualization(vo, DeriveUsageType(vo.MetaObject));
        }

        public static bool IsInstantiatableVisualization(IVisualObject vo, VisualUsageType usageType)
        {
            if (vo == null)
                throw new ArgumentNullException("vo");

            // Only Default usage is restricted. Every other usage type, and a Default
            // visualization without interface variables, is instantiatable.
            if (usageType == VisualUsageType.Default)
            {
                // usage type default allows parameters, but they must have the same type (these are 
                // actually ANY type parameters)
                VisualInterfaceService service = new VisualInterfaceService();
                service.Initialize(vo);
                // The interface variables are read through a fresh VisualInterfaceService bound to
                // vo.
                IVisualInterfaceVariable[] parms = service.GetVariables(GetVariablesRequest.Default);
                if (parms.Length > 0)
                {
                    // not implicit constant and no equal parameter types => not instantiatable
                    bool bParmEqual = true;
                    // Every parameter must have VariableType Operator.Equal, and one differing
                    // parameter makes the result false. Even when all parameters are equal, the
                    // result is true only if GE_V32_0_2 holds.
                    foreach (IVisualInterfaceVariable parm in parms)
                    {
                        if (parm.VariableType != Operator.Equal)
                            bParmEqual = false;
                    }
                    if (bParmEqual && CodeGeneration.CompilerVersions.GE_V32_0_2)
                        return true;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether given string is valid identifier.
        /// </summary>
        /// <returns>true if identifier, false otherwise</returns>
        public static bool CheckIdentifier(string stText)
        {
            // Shortcut that disallows multiple underlines.
            return CheckIdentifier(stText, false);
        }

        public static bool CheckIdentifier(string identToCheck, bool allowImplicit)
        {
            // allowImplicit is passed to the scanner as AllowMultipleUnderlines. The result is
            // true when Match returns a positive value for TokenType.Id.
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(
                identToCheck, true, true, true, true);
            scanner.AllowMultipleUnderlines = allowImplicit;
            Debug.Assert(scanner != null);
            IToken token;
            if (scanner.Match(TokenType.Id, true, out token) > 0)
                return true;

            return false;
        }

        public static bool InstantiationBugfix33301Included
        {
            get
            {
                Version ver = Common.CompilerVersionManager.CompilerVersionToUse();
                return ver >= s_verBugfixInstantiation3133 && ver != s_ver3200;
            }
        }

        public static bool NodeGetBitOffset(ITypeNode node, uint currentLanguageModelVersion, out string stValue)
        {
            // The typed check uses the caller's language model version. stValue stays empty when
            // the attribute is absent.
            bool bResult = NodeHasAttribute(node, CommonAttributes.BitOffsetNode, currentLanguageModelVersion, "BitOffsetNode");
            stValue = string.Empty;
            if (bResult)
                stValue = node.Attributes.GetAttributeValue("BitOffsetNode");
            return bResult;
        }

        public static bool NodeIsVisible(ITypeNode node)
        {
            // Requires both the attribute's presence and a value equal to "True" in any letter
            // case; values such as "1" or "yes" count as invisible.
            return NodeHasAttribute(node, CommonAttributes.Visible, 0, "Visible")
                && string.Compare(node.Attributes.GetAttributeValue("Visible"), "True", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool NodeHasVisibleChilds(ITypeNode node)
        {
            // Unlike NodeIsVisible, only the string attribute name is consulted, with no typed
            // TypeNodeAttributes2 lookup.
            return node.Attributes.HasAttribute("VisibleChildren")
                && string.Compare(node.Attributes.GetAttributeValue("VisibleChildren"), "True", StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool NodeHasOldAttribute(ITypeNode node, CommonAttributes ca, string stAttr)
        {
            // Passes language model version 0 to the typed lookup.
            return NodeHasAttribute(node, ca, 0, stAttr);
        }

        public static bool NodeHasAttribute(ITypeNode node, CommonAttributes ca, uint currentLanguagemodelVersion, string stAttr)
        {
            // A TypeNodeAttributes2 container is first asked by the CommonAttributes value and
            // reports through bFallBackToOldRep whether that answer counts. Only when it does not,
            // or when the container is of another type, is the attribute looked up by its string
            // name stAttr.
            TypeNodeAttributes2 itna3 = node.Attributes as TypeNodeAttributes2;
            if (itna3 != null)
            {
                bool bFallBackToOldRep;
                bool bResult = itna3.HasAttribute(ca, currentLanguagemodelVersion, out bFallBackToOldRep);
                if (!bFallBackToOldRep)
                    return bResult;
            }
            return node.Attributes.HasAttribute(stAttr);
        }

        public static bool IsExcludedFromBuild(IMetaObjectStub mos)
        {
            // A language model manager that implements ILanguageModelManager17 answers directly;
            // otherwise the stub's properties are scanned.
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager17)
            {
                return ((ILanguageModelManager17)SystemInstances.LanguageModelMgr).IsExcludedFromBuild(
                    mos.ProjectHandle, mos.ObjectGuid);
            }
            else
            {
                // compatibillity branch for language model v1
                foreach (IObjectProperty prop in mos.Properties)
                {
                    // The first IBuildProperty with ExcludeFromBuild set decides. Without any such
                    // property, the object counts as included in the build.
                    if (prop is IBuildProperty)
                    {
                        if (((IBuildProperty)prop).ExcludeFromBuild)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Find first object of gdParent of type T and cast it to T
        /// </summary>
        /// <typeparam name="T">Type of the child object to find</typeparam>
        /// <param name="nProjectHandle">Handle of the project</param>
        /// <param name="gdParent">Guid of the parent</param>
        public static T FindFirstChildObject<T>(int nProjectHandle, Guid gdParent)
        {
            // get the stub of the first child of type T
            IMetaObjectStub mos = FindFirstChildObjectStub<T>(nProjectHandle, gdParent);
            // Returns default(T), which is null for reference types, when no direct child matches.
            // The object itself is loaded only after its stub matched.
            if (mos != null)
            {
                Debug.Assert(typeof(T).IsAssignableFrom(mos.ObjectType), "typeof(T).IsAssignableFrom(mos.ObjectType)");
                // get the object
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, mos.ObjectGuid);
                return (T)mo.Object;
            }
            else
                return default(T);

        }

        /// <summary>
        /// Find first object of gdParent of type T
        /// </summary>
        /// <typeparam name="T">Type of the child object to find</typeparam>
        /// <param name="nProjectHandle">Handle of the project</param>
        /// <param name="gdParent">Guid of the parent</param>
        public static IMetaObjectStub FindFirstChildObjectStub<T> (int nProjectHandle, Guid gdParent)
        {
            // Only direct children of gdParent are examined, in SubObjectGuids order. The first
            // whose ObjectType is assignable to T wins, so T may be an interface or a base class.
            IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdParent);

            // find the first subobject that is implementing T
            foreach (Guid gd in mosParent.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gd);
                if (typeof(T).IsAssignableFrom(mosChild.ObjectType))
                {
                    return mosChild;
                }
            }
            return null;
        }
        
        public static IMetaObjectStub FindDeviceObject(string stName, int iProjectHandle)
        {
            // GetAllObjects is called with the name, and the first returned object whose type
            // implements IDeviceObject is the result; the result is null if there is none.
            Guid[] gds = SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle, stName);
            foreach (Guid gd in gds)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, gd);
                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                    return mos;
            }
            return null;
        }

        /// <summary>
        /// Recursively find an application object by name in the tree below the passed mosParent.
        /// </summary>
        /// <param name="mosParent"></param>
        /// <param name="stName">the name of the application object</param>
        /// <returns>null if not found</returns>
        public static IMetaObjectStub FindApplicationObject(IMetaObjectStub mosParent, string stName)
        {
            // The search is depth-first and pre-order: each child is tested before its own
            // subtree, and later siblings are visited only after the whole subtree of earlier
            // ones. Name comparison ignores case, and mosParent itself is never tested.
            Guid[] gds = mosParent.SubObjectGuids;
            foreach (Guid gd in gds)
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mosParent.ProjectHandle, gd);
                if ((string.Compare(mos.Name, stName, StringComparison.OrdinalIgnoreCase) == 0)
                    && typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                {
                    return mos;
                }
                // Recursion continues below every child, whether or not it is an application or
                // has a matching name.
                mos = FindApplicationObject(mos, stName);
                if (mos != null)
                    return mos;
            }
            return null;
        }

        public static IVisualManagerObject FindAccordingVisualManager(int nProjectHandle, Guid gdApplication)
        {
            // Finds the visual manager only as a direct child of the application, and returns the
            // first one.
            return FindFirstChildObject<IVisualManagerObject>(nProjectHandle, gdApplication);
        }

        public static IMetaObjectStub FindAccordingVisualManagerStub(int nProjectHandle, Guid gdApplication)
        {
            return FindFirstChildObjectStub<IVisualManagerObject>(nProjectHandle, gdApplication);
        }

        /// <summary>
        /// Search all objects of a project that have MetaObjects of type t.
        /// </summary>
        public static IEnumerable<IMetaObjectStub> FindObjectsByType(int projectHandle, Type t)
        {
            // As an iterator method, this runs nothing until the result is enumerated; the object
            // guids are taken from the manager at that point, not at the call.
            foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(projectHandle))
            {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, gd);
                if (t.IsAssignableFrom(mos.ObjectType))
                    yield return mos;
            }
        }

        #endregion 

        /// <summary>
        /// this can be called multiple times ("on/off effect").
        /// keep track of project id and call only once per project.
        /// </summary>
        static Dictionary<int, bool> s_dictCleanApplicationAsked = new Dictionary<int, bool>();
        /// <summary>
        /// Prompts at most once per primary project handle per process. The handle is recorded in
        /// s_dictCleanApplicationAsked before anything else; its value is always true and only the
        /// key matters. An early return or a No answer therefore still counts as asked. Without a
        /// primary project, nothing happens and nothing is recorded.
        /// </summary>
        public static void DoVersion3130Updates()
        {
            // asks to clean applications depending on such visualization
            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                if (!s_dictCleanApplicationAsked.ContainsKey(projectHandle))
                {
                    // ask only once per project
                    s_dictCleanApplicationAsked.Add(projectHandle, true);


                    string stText = Strings.CleanApplicationsRecommended;

                    List<Guid> lstApplicationGuids = new List<Guid>();
                    // Application guids come from all precompile contexts that the language model
                    // manager returns for arguments true and false. Contexts with an empty
                    // application guid are skipped.
                    IPreCompileContext[] preCompileContextArray = SystemInstances.LanguageModelMgr.AllPreCompileContexts(true, false);
                    foreach (IPreCompileContext preCompileContext in preCompileContextArray)
                        if (preCompileContext.ApplicationGuid != Guid.Empty)
                            lstApplicationGuids.Add(preCompileContext.ApplicationGuid);

                    // With no applications there is no prompt, but the handle stays recorded.
                    if (lstApplicationGuids.Count == 0)
                        return;

                    List<GuidNamePair> lstgdObjects = new List<GuidNamePair>();
                    foreach (Guid gdApplication in lstApplicationGuids)
                    {
                        // Only applications still present in the project are offered, each
                        // labelled with its dotted full name through GuidNamePair.ToString.
                        if (SystemInstances.ObjectMgr.ExistsObject(projectHandle, gdApplication))
                        {
                            string stFullName = SystemInstances.ObjectMgr.GetDottedFullName(projectHandle, gdApplication);
                            lstgdObjects.Add(new GuidNamePair(gdApplication, stFullName));
                        }
                    }

                    bool[] aboolObjects;
                    // The default answer is Yes, and aboolObjects returns one check state per
                    // offered entry in the same order as lstgdObjects.
                    PromptResult result = SystemInstances.Engine.MessageService.Prompt(
                        stText,
                        lstgdObjects.ToArray(),
                        PromptChoice.YesNo,
                        PromptResult.Yes,
                        out aboolObjects);

                    if (result == PromptResult.Yes)
                    {
                        Debug.Assert(aboolObjects != null);
                        Debug.Assert(lstgdObjects.Count == aboolObjects.Length);
                        for (int i = 0; i < lstgdObjects.Count; ++i)
                        {
                            // Each checked application gets a forced full rebuild and then has its
                            // download context cleared.
                            if (aboolObjects[i])
                            {
                                SystemInstances.LanguageModelMgr.ForceRebuildAll(lstgdObjects[i]._gd);
                                SystemInstances.LanguageModelMgr.ClearDownloadContext(lstgdObjects[i]._gd);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// inner class just for prompt conversion
        /// </summary>
        class GuidNamePair
        {
            /// <summary>
            /// The guid identifies the application for the rebuild calls; the name is used only for
            /// display.
            /// </summary>
            public Guid _gd;
            public string _st;
            public GuidNamePair(Guid gd, string st)
            {
                _gd = gd;
                _st = st;
            }
            /// <summary>
            /// The prompt shows entries by their ToString, so this returns the dotted full name.
            /// </summary>
            public override string ToString()
            {
                return _st;
            }
        }

        /// <summary>
        /// Obtain the configuration of ve.
        /// </summary>
        public static IInputConfiguration GetInputConfiguration(IVisualElem ve, DescriptionTreeCache dtc)
        {
            if (ve == null)
                throw new ArgumentNullException("ve");
            if (dtc == null)
                throw new ArgumentNullException("dtc");
            // IVisualElem4 elements compute their configuration from the type node tree the cache
            // holds for their Identification. Other elements return their stored
            // InputConfiguration, and dtc is then only null-checked.
            if (ve is IVisualElem4)
                return ((IVisualElem4)ve).GetInputConfiguration(dtc.GetTypeNodeTree(ve.Identification));
            else
                return ve.InputConfiguration;
        }

        public static IInputConfiguration GetInputConfiguration(IVisualElem subElement)
        {
            // This overload has no cache and always returns the stored configuration, even for
            // IVisualElem4 elements.
            return subElement.InputConfiguration;
        }

        public static bool IsApplicationWithVisuManagerOrTrendRecordingObject(int nProjectHandle,
            Guid gdApplication, out VisualManagerObject vmo, out TrendRecordingObject tro)
        {
            bool bHasVisuManager = false;
            bool bHasTrendRecordingObject = false;
            // Both out values start as null, so the caller sees null for whichever object is
            // absent.
            vmo = null;
            tro = null;
            IMetaObjectStub mosApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdApplication);
            // All children are scanned without stopping. If several visual managers or trend
            // recording objects exist, the out parameters hold the last of each in SubObjectGuids
            // order, and each match is loaded for reading.
            foreach (Guid objectGuid in mosApplication.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                if (typeof(VisualManagerObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(
                        mosChild.ProjectHandle, mosChild.ObjectGuid);
                    vmo = (VisualManagerObject)mo.Object;
					bHasVisuManager = true;
                }
                if (typeof(TrendRecordingObject).IsAssignableFrom(mosChild.ObjectType))
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(
                        mosChild.ProjectHandle, mosChild.ObjectGuid);
                    tro = (TrendRecordingObject)mo.Object;
                    bHasTrendRecordingObject = true;
                }
            }
            // Returns true when at least one of the two object kinds was found.
            if (!bHasVisuManager)
                return bHasTrendRecordingObject;
            return true;
        }

        internal static bool IsApplicationWithVisuManager(
			int nProjectHandle,
			Guid gdApplication)
		{
            IMetaObjectStub mosApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(
				nProjectHandle,
				gdApplication);
			// Stops at the first child whose type is VisualManagerObject or derived from it,
			// without loading any object.
			foreach (Guid objectGuid in mosApplication.SubObjectGuids)
			{
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
				if (typeof(VisualManagerObject).IsAssignableFrom(mosChild.ObjectType))
					return true;
			}
			return false;
		}

        public static VisualUsageType DeriveUsageType(IMetaObject mo)
        {
            if (mo == null)
                throw new ArgumentNullException("mo");

            // Visualizations without a VisualProperty are treated as Default.
            VisualUsageType usageType = VisualUsageType.Default;
            VisualProperty visuProp = mo.GetProperty(VisualProperty.Guid) as VisualProperty;
            if (visuProp != null)
                usageType = visuProp.UsageType;
            return usageType;
        }

        public static bool IsDialogVisualization(IMetaObject mo)
        {
            if (mo == null)
                throw new ArgumentNullException("mo");
            // An object that is not a visualization is never a dialog, even if it carries a
            // VisualProperty.
            IVisualObject vo = mo.Object as IVisualObject;
            if (vo == null)
                return false;
            VisualUsageType usage = DeriveUsageType(mo);
            return IsDialogVisualization(usage);
        }

        /// <summary>
        /// Dialog and FactoryDialog count as dialogs; every other usage type does not.
        /// </summary>
        public static bool IsDialogVisualization(VisualUsageType usageType)
        {
            // handle multiple usage types here
            return usageType == VisualUsageType.Dialog ||
                usageType == VisualUsageType.FactoryDialog;
        }

		/// <param name="optTypesMap">can be null</param>
		public static string GetTypeWithOptionalNamespacePrefix( ITypeNode tn, ILocalCodegenTypesMap optTypesMap)
		{
			if ( tn == null )
				throw new ArgumentNullException("tn");
			// Returns the bare type name when there is no types map or the map has no prefix for
			// that name. Otherwise the prefix is prepended as is, with no separator added.
			string typeName = tn.Type.Name;
			if ( optTypesMap == null )
				return typeName;

			//  try to find out if the type name needs a namespace prefix
			String nsp = optTypesMap.GetNamespacePrefix ( typeName );
			if ( nsp == null )
				return typeName;

			return nsp+typeName;
		}


		/// <summary>
		/// Is the IVisualElem a complex one with nested elements? If yes return them and newItf pointing to it
		/// </summary>
		/// <param name="elem">visual element</param>
		/// <param name="newItf">cast pointing to IVisualElem5</param>
		/// <param name="children">children</param>
		internal static bool IsNestedElement(IVisualElem elem, out IVisualElem5 newItf, out IVisualElem[] children)
		{
			if (elem == null)
				throw new ArgumentNullException("elem");
			// children is cleared first so that it is null on every false return. newItf stays set
			// whenever elem implements IVisualElem5, even if the result is false because
			// NestedElements is null.
			children = null;
			newItf = elem as IVisualElem5 ;
			if ( newItf == null )
				return false;

			children = newItf.NestedElements;
			if ( children == null )
				return false;
			return true;
		}

        /// <summary>
        /// Find all type nodes that match a given atttribute, inclusive descendants.
        /// </summary>
        public static ITypeNode[] FindTypeNodesByAttribute(ITypeNode tn, string stAttr)
        {
            if (stAttr == null)
                throw new ArgumentNullException("stAttr");
            if (tn == null)
                throw new ArgumentNullException("tn");
            List<ITypeNode> ret = new List<ITypeNode>();
            // tn itself is not tested, only its descendants, which are collected depth-first in
            // pre-order.
            foreach (ITypeNode tn2 in tn)
            {
                FindTypeNodesByAttributeRec(tn2, stAttr, ret);
            }
            return ret.ToArray();
        }

        public static ITypeNode[] FindTypeNodesByAttribute(ITypeNodeTree tnt, string stAttr)
        {
            if (stAttr == null)
                throw new ArgumentNullException("stAttr");
            if (tnt == null)
                throw new ArgumentNullException("tnt");
            List<ITypeNode> ret = new List<ITypeNode>();
            // In this overload every top-level node of the tree is tested, along with all of its
            // descendants.
            foreach (ITypeNode tn in tnt.TypeNodes)
            {
                FindTypeNodesByAttributeRec(tn, stAttr, ret);
            }
            return ret.ToArray();
        }


        /// <summary>
        /// Tries to get visu profile, returns null if anything goes wrong (during setup for example).
        /// </summary>
        public static IVisualizationProfile GetActiveVisualizationProfile()
        {
            try
            {
                // Any exception while reading the active profile yields null instead of
                // propagating.
                return Common.VisualProfileManager.ActiveProfile;
            }
            catch
            {
                // can be in setup
                return null;
            }
        }

        private static void FindTypeNodesByAttributeRec(ITypeNode tn, string stAttr, List<ITypeNode> ret)
        {
            Debug.Assert(tn != null);
            Debug.Assert(ret != null);
            Debug.Assert(stAttr != null);
            // Pre-order: a node is added before its children are searched, so parents precede
            // their descendants in the result.
            if (tn.Attributes.HasAttribute(stAttr))
                ret.Add(tn);
            foreach (ITypeNode tn2 in tn)
            {
                FindTypeNodesByAttributeRec(tn2, stAttr, ret);
            }
        }
        /// <summary>
        /// Go up the hierarchy until an implementation of IDeviceObject is reached.
        /// </summary>
        /// <returns>null if not found</returns>
        public static IMetaObjectStub GetParentDeviceObjectStub(int nProjectHandle, Guid gdChildObject)
        {
            // The start object is tested first, so a device returns its own stub. The walk stops
            // at the first device or at the root.
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdChildObject);
            while (!typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType)
                && mos.ParentObjectGuid != Guid.Empty)
            {
                mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mos.ParentObjectGuid);
            }
            // After the loop the stub is either a device or the root, and the root is returned
            // only if it is a device.
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                return mos;
            else
                return null;
        }

        /// <summary>
        /// Go up the hierarchy until an implementation of IDeviceObject is reached.
        /// </summary>
        /// <returns>null if not found</returns>
        public static IDeviceObject GetParentDeviceObject(int nProjectHandle, Guid gdChildObject)
        {
            IMetaObjectStub mos = GetParentDeviceObjectStub(nProjectHandle, gdChildObject);
            if (mos != null)
            {
                // The device is loaded for reading only after the stub walk found one.
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                return (IDeviceObject)mo.Object;
            }
            return null;
        }

        public static IDeviceIdentification GetParentDeviceIdentification(int projectHandle, Guid childObject)
        {
            // first try to read DeviceProperty -> should not register as reference
            IMetaObjectStub mosParent = GetParentDeviceObjectStub(projectHandle, childObject);
            if (mosParent == null)
                return null;
            // The first IDeviceProperty among the stub's properties supplies the identification;
            // the device object is loaded only when there is none.
            foreach (IObjectProperty objProp in mosParent.Properties)
            {
                IDeviceProperty devProp = objProp as IDeviceProperty;
                if (devProp != null)
                    return devProp.DeviceIdentification;
            }
            // still not found? then read the configuration
            IDeviceObject deviceObject = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(
                mosParent.ProjectHandle, mosParent.ObjectGuid).Object;
            Debug.Assert(deviceObject != null);
            return deviceObject.DeviceIdentification;
        }

        internal static string GetStyleDefaultValue(VisualizationTargetsettings targetSettings)
        {
            if (targetSettings != null)
            {
                // The setting is interpreted in this order: "none", a complete display name, or a
                // "base style, resolution" pair resolved to the newest installed matching style.
                // Anything else falls back to the last used style from the options, including an
                // unresolvable pair, a null setting or null targetSettings.
                string stSetting = targetSettings.DefaultStyle;
                if (stSetting != null)
                {
                    // "none" in any letter case, with surrounding spaces, means no style and
                    // yields null.
                    if (stSetting.Trim().ToLowerInvariant() == "none")
                        return null;

                    // display name
                    if (Common.VisualStylesRepository.ParseDisplayName(stSetting) != null)
                        return stSetting;

                    // (basestyle, resolution)
                    string[] parts = stSetting.Split(',');
                    // Requires exactly two comma-separated parts; "Base, 1024" yields "Base" and
                    // "1024" after trimming.
                    if (parts.Length == 2)
                    {
                        IVisualizationStyle style = Common.StyleUtilities.FindNewestInstalledStyle(
                            parts[0].Trim(), parts[1].Trim());
                        if (style != null)
                            return style.Identification.DisplayName;
                    }
                }
            }
            return VisualOptionsWatcher.Singleton.LastUsedVisualizationStyle;
        }

        /// <summary>
        /// Look into tntree if a center component is needed, i.e. whether there is center animation enabled.
        /// </summary>
        internal static bool NeedsCenter(ITypeNodeTree tntree)
        {
            if (tntree == null)
                throw new ArgumentNullException("tntree");
            // Only top-level nodes are examined, for this exact shape: a pointer node named
            // m_pAbsoluteAnimation with one structured child, which itself has one structured
            // child with exactly four children. Any deviation from that shape skips the node.
            foreach (ITypeNode tn in tntree.TypeNodes)
            {
                if (tn is IPointerTypeNode && tn.Name == "m_pAbsoluteAnimation"
                    && tn.ChildCount == 1 && tn.GetChild(0) is IStructuredTypeNode)
                {
                    IStructuredTypeNode absAnim = (IStructuredTypeNode)tn.GetChild(0);
                    if (absAnim.ChildCount == 1 && absAnim.GetChild(0) is IStructuredTypeNode)
                    {
                        // center structured type
                        IStructuredTypeNode center = (IStructuredTypeNode)absAnim.GetChild(0);
                        if (center.ChildCount == 4)
                        {
                            // Any of the four basic children whose value has a non-empty ToString
                            // means a center is needed; children that are not basic type nodes are
                            // ignored.
                            for (int i = 0; i < center.ChildCount; ++i)
                            {
                                if (center.GetChild(i) is IBasicTypeNode)
                                {
                                    IBasicTypeNode xy = (IBasicTypeNode)center.GetChild(i);
                                    // this removes all x, y, xPicturePinpoint, yPicturePinpoint if no expression is there
                                    if (xy.Value != null && xy.Value.ToString().Length > 0)
                                        return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        internal static IVisualElem[] VisualElemList2Array(IVisualElemList elemList)
        {
            if (elemList == null)
                throw new ArgumentNullException("elemList");

            // Copies element by element into a new array sized to the list's current Count,
            // leaving the list itself unchanged.
            IVisualElem[] ret = new IVisualElem[elemList.Count];

            for (int i = 0; i < elemList.Count; ++i)
            {
                ret[i] = elemList[i];
            }
            return ret;
        }

        /// <summary>
        /// Whether the tokenized stExpr starts with identifier stIdentifier, case ignored.
        /// </summary>
        private static bool ExpressionStartsWithIdentifier(string stExpr, string stIdentifier)
        {
            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stExpr, false, false, false, false);
            IToken token;

            // True only when the very first token is an identifier whose text equals stIdentifier,
            // ignoring case; "nValue2 + 1" does not start with "nValue".
            return scanner.GetNext(out token) == TokenType.Id
                && scanner.GetTokenText(token).Equals(stIdentifier, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsInterfaceVar(
            VisualizationInterfaceInfo itfInfo, string stExpr, out bool bScalarType)
        {
            if (stExpr == null)
                throw new ArgumentNullException("stExpr");
            // bScalarType defaults to false and stays false when itfInfo is null.
            bScalarType = false;
            if (itfInfo == null)
                return false;
            foreach (VarInfo vari in itfInfo.Variables)
            {
                // A case-insensitive prefix test comes first. For scalar types, the first token
                // must also be exactly the variable name, so variable "n" does not claim "nCount";
                // for other types the prefix alone is enough. bScalarType reflects the last
                // variable whose name prefixed the expression.
                if (stExpr.ToUpperInvariant().StartsWith(vari.name.ToUpperInvariant()))
                {
                    bScalarType = TypeInformationUtil.IsScalarDataType(vari.type);
                    if (!bScalarType || ExpressionStartsWithIdentifier(stExpr, vari.name))
                        return true;
                }
            }
            return false;
        }
        #region text list methods

        /// <summary>
        /// Adds the global text if the given context is null. Otherwise the text is added to one of the contexts
        /// text lists.
        /// </summary>
        /// <param name="guidOwningObject">the guid of the object that owns the to-be-modified textlist</param>
        /// <param name="stText">the text to add</param>
        /// <param name="textListsToModify">
        /// list of text list objects already opened for modification
        /// </param>
        /// <returns>the text id</returns>
        public static string AddTextToGlobalTextList(Guid guidOwningObject, String stText, List<IMetaObject> textListsToModify)
        {
            IMetaObject mo = null;
            String stId = String.Empty;
            bool addedToList = false;
            int projectHandle = -1;
            try
            {
                // Uses -1 when there is no primary project.
                projectHandle = 
                    (SystemInstances.Engine.Projects.PrimaryProject != null) 
                        ? SystemInstances.Engine.Projects.PrimaryProject.Handle
                        : -1;
                Debug.Assert(projectHandle >= 0);

                bool textInListAlready;
                // Chooses the global text list that should receive stText for guidOwningObject,
                // and stId already receives an id from this search.
                Guid gd = GetGlobalTextListGuid(guidOwningObject, stText, out textInListAlready, out stId);

                // addedToList ends up true exactly when this method opens the list itself. A list
                // already in textListsToModify and open for modification is reused, so a caller
                // adding many texts opens each list only once.
                if (textListsToModify != null)
                {
                    addedToList = true;
                    foreach (IMetaObject textList in textListsToModify)
                    {
                        if ((textList.ObjectGuid == gd) && (textList.IsToModify))
                        {
                            addedToList = false;
                            mo = textList;
                            break;
                        }
                    }                    
                }
                else
                    addedToList = true;
                if (addedToList)
                    mo = SystemInstances.ObjectMgr.GetObjectToModify(projectHandle, gd);
            }
            catch (Exception exc)
            {
                // Fallback for failure (e.g. the text list or its owner was deleted), report this error to the message view
                IMessageCategory category = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
                // A failure while finding or opening the list is logged as an error for the owning
                // object instead of being thrown. mo then stays null, and the id from the search,
                // or an empty string, is returned.
                string message = String.Format(Strings.CausingException, exc.Message);
                SystemInstances.MessageStorage.AddMessage(category, new VisualMessage(guidOwningObject, projectHandle, message, Severity.Error));
            }

            if (mo != null)
            {
                try
                {
                    IGlobalTextListObject textListObject = (IGlobalTextListObject)mo.Object;
                    // The id returned by AddText replaces any id from the search.
                    stId = textListObject.AddText(stText);
                }
                finally
                {
                    // Runs even if AddText throws. Without a caller list, the object is committed
                    // through SetObject right away. With one, a list opened here is handed to the
                    // caller, who then commits it; a reused list is not added a second time.
                    if (textListsToModify == null)
                        SystemInstances.ObjectMgr.SetObject(mo, true, null);
                    else if (addedToList)
                        textListsToModify.Add(mo);
                }
            }

            return stId;
        }

        public static Guid GetGlobalTextListGuid(Guid guidOwningObject, String stText, out bool bExists, out String stId)
        {
            // Uses the same primary project handle rule as AddTextToGlobalTextList, with -1 when
            // there is no primary project.
            int projectHandle = 
                (SystemInstances.Engine.Projects.PrimaryProject != null) 
                    ? SystemInstances.Engine.Projects.PrimaryProject.Handle
                    : -1;
            Debug.Assert(projectHandle >= 0);

            IGlobalTextListSearcher textListSearcher = (IGlobalTextListSearcher)(ComponentManager.Singleton.CreateInstance(Guids.GlobalTextlistsearcher));
            // override user preference -> need to include disabled
            textListSearcher.Initialize(projectHandle, guidOwningObject, false);
            // The searcher returns the stub of the chosen list and reports whether stText is
            // already in it, together with its id. Only the stub's guid is passed on.
            IMetaObjectStub mosTO = textListSearcher.SearchForTextList(stText, out bExists, out stId);

            return mosTO.ObjectGuid;
        }
        #endregion
    }
}
