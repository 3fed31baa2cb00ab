using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// Utilities class.
	/// </summary>
	public abstract class Utilities
	{
		/// <summary>
		/// Member paths of text and text ID pairs that are checked against the global text list.
		/// Each text path goes with the ID path listed after it.
		/// </summary>
		private const string TEXT_MEMBER = "m_StaticTexts.pstText";
		private const string TEXT_ID_MEMBER = "_pstTextId";
		private const string TOOLTIP_MEMBER = "m_StaticTexts.pstToolTip";
		private const string TOOLTIP_ID_MEMBER = "_pstTooltipId";

		/// <summary>
		/// Use OEM customization to determine whether to transport the
		/// initialization code from CWAs in the 'Pool' object.
		/// </summary>
		public static bool NoPoolObjects
		{
			get
			{
				IEngine3 engine3 = SystemInstances.Engine as IEngine3;
				// Yields false when the engine does not expose OEM customization or the key is
				// absent.
				if (engine3 != null)
				{
					IOEMCustomization oem = engine3.OEMCustomization;
					if (oem.HasValue("Visualization", "NoPoolObjects"))
					{
						return oem.GetBoolValue("Visualization", "NoPoolObjects");
					}
				}// if

				return false;
			}// get
		}// NoPoolObjects

		/// <summary>
		/// Returns whether the given string is a valid IEC identifier.
		/// </summary>
		/// <param name="st">A <see cref="System.String"/> value.</param>
		public static bool IsValidIdentifier(string st)
		{
			IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(st, true, true, true, true);
			Debug.Assert(sc != null);

			IToken token;
			// Match returns a count, and any count above zero counts as a valid identifier.
			return sc.Match(TokenType.Identifier, true, out token) > 0;
		}// IsValidIdentifier

		/// <summary>
		/// Throws an exception when anything is wrong with the name. Special names are among others for example OEM book names.
		/// These are special since they will not go into a project but instead into a library manager plugin.
		/// </summary>
		/// <param name="stProfileName">name of oem book or oem element category (this is the primary key)</param>
		/// <param name="bExtension">true if it is an oem element and false if it is an oem book</param>
		/// <param name="nType">see <see cref="PELTELOR.ElreVia.VisualElemRepository.Profiles.SingleOemBookInformation"/>._Type or <see cref="PELTELOR.ElreVia.VisualElemRepository.Profiles.SingleOemElementInformation"/>._Type</param>
		public static void CheckProfileNameAndThrow(string stProfileName, bool bExtension, int nType)
		{
			Exception ex = CheckProfileName(stProfileName, bExtension, nType);
			if (ex != null)
				throw ex;
		}
		/// <summary>
		/// Returns an exception when anything is wrong with the name. Special names are among others for example OEM book names.
		/// These are special since they will not go into a project but instead into a library manager plugin.
		/// </summary>
		/// <returns>the exception which should be thrown. Or null if everything is fine.</returns>
		/// <param name="stProfileName">name of oem book or oem element category (this is the primary key)</param>
		/// <param name="bExtension">true if it is an oem element and false if it is an oem book</param>
		/// <param name="nType">see <see cref="PELTELOR.ElreVia.VisualElemRepository.Profiles.SingleOemBookInformation"/>._Type or <see cref="PELTELOR.ElreVia.VisualElemRepository.Profiles.SingleOemElementInformation"/>._Type</param>
		public static Exception CheckProfileName(string stProfileName, bool bExtension, int nType)
		{
			// Null is reported with ArgumentNullException rather than InvalidProfileNameException,
			// so callers can tell the two apart.
			if (stProfileName == null)
			{
				return new ArgumentNullException("stProfileName");				
			}// if

			if (stProfileName.Length == 0)
			{
				return new InvalidProfileNameException(stProfileName, bExtension, nType);
			}// if

			// These character checks reject any name that could not be used as a single file or
			// folder name, for example one containing '\' or ':'.
			if (stProfileName.IndexOfAny(Path.GetInvalidPathChars()) != -1)
			{
				return new InvalidProfileNameException(stProfileName, bExtension, nType);
			}// if

			if (stProfileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
			{
				return new InvalidProfileNameException(stProfileName, bExtension, nType);
			}// if

			// Since the OEM books are stored in the CECONFIG registry this is not allowed to avoid getting a conflict since
			// the old visu config is handled as "__legacy__" there.
			if (stProfileName.Equals("__legacy__", StringComparison.OrdinalIgnoreCase))
			{
				return new InvalidProfileNameException(stProfileName, bExtension, nType);
			}
			return null;
		}// CheckProfileName

		/// <summary>
		/// Try to find a library corresponding to the given displayed name.
		/// Contrary to <see cref="PELTELOR.ElreVia.LibManObject.IManagedLibraryRepository.GetLibrary"/> it does not
		/// consider the major and minor version information.
		/// </summary>
		/// <returns>The managed library that was found or null</returns>
		/// <param name="stDisplayName">The displayed name of the library (e.g. 'BASE1, 2.2.0.0')</param>
		public static IManagedLibrary FindLibraryByDisplayName(String stDisplayName)
		{
			IManagedLibraryRepository libraryRepository;
			IManagedLibrary foundLibrary = Common.ManagedLibraryManager.FindLibrary(stDisplayName, out libraryRepository);
			return foundLibrary;
		}// FindLibraryByDisplayName

		/// <summary>
		/// Normalizes a path e.g. '/' converted to '\'.
		/// </summary>
		/// <param name="stPath">The path to normalize</param>
		/// <returns>The normalized path or the original path if not convertable</returns>
		public static string NormalizePath(string stPath)
		{
			bool bIsValid;
			return NormalizePath(stPath, out bIsValid);
		}// NormalizePath

		/// <summary>
		/// Normalizes a path e.g. '/' converted to '\'.
		/// </summary>
		/// <param name="stPath">The path to normalize</param>
		/// <param name="bIsValid">true if conversion successful otherwise false</param>
		/// <returns>The normalized path or the original path if not convertable</returns>
		public static string NormalizePath(string stPath, out bool bIsValid)
		{
			try
			{
				// The flag is set before the Uri is built, so it stays true on every path that
				// does not throw.
				bIsValid = true;
				// Uri accepts only absolute paths or URIs. For example, "C:/a/b.txt" becomes
				// "C:\a\b.txt". A relative path or null throws, and the catch returns the input
				// with bIsValid false. Non-file URIs come back unchanged with bIsValid true.
				Uri uri = new Uri(stPath);
				return uri.IsFile ? uri.LocalPath : stPath;
			}
			catch
			{
				bIsValid = false;
				return stPath;
			}			
		}// NormalizePath

		/// <summary>
		/// Return project handle for a primary project or for other projects by ID
		/// </summary>
		/// <param name="stId">'' for a primary project or a project id</param>
		/// <returns>Project handle</returns>
		public static int GetProjectById(string stId)
		{			
			// Only the exact empty string selects the primary project. Null goes to the ID lookup,
			// and an unknown ID returns -1.
			if (string.Empty == stId)
				return SystemInstances.Engine.Projects.PrimaryProject.Handle;
			int hProject;
			ProjectHandleIfOpened(stId, out hProject);
			return hProject;
		}// GetProjectById

		/// <summary>
		/// Look for an opened project by its display name
		/// </summary>
		/// <param name="stDisplayName">Display name</param>
		/// <param name="hProject">Project handle (out)</param>
		/// <returns>operation result</returns>
		public static bool ProjectHandleIfOpened(string stDisplayName, out int hProject)
		{
			foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
			{
				// The match is on the project Id, ignoring case, and the first open project that
				// matches wins.
				if (proj.Id.Equals(stDisplayName, StringComparison.OrdinalIgnoreCase))
				{
					hProject = proj.Handle;
					return true;
				}// if
			}// foreach

			hProject = -1;
			return false;
		}// ProjectHandleIfOpened

		/// <summary>
		/// Return all visual elements in the library stLibId
		/// </summary>
		/// <param name="stLibId">Display name of library</param>
		/// <returns>All visual elements</returns>
		public static ISignature[] FindVisualElements(string stLibId)
		{
			ArrayList allSigns = new ArrayList();
			
			IPreCompileContext comcon;
			comcon = FindLibraryContext(stLibId);
			if (comcon != null)
			{
				foreach (ISignature sign in comcon.AllSignatures)
				{
					// An element must have both the VisualElement attribute and the IVisualElement
					// interface. An unknown library gives an empty array, never null.
					if (sign.HasAttribute("VisualElement") && Utilities.HasInterface(sign, "IVisualElement"))
						allSigns.Add(sign);
				}// foreach
			}// if

			ISignature[] ret = new ISignature[allSigns.Count];
			allSigns.CopyTo(ret);
			return ret;
		}// FindVisualElements

		/// <summary>
		/// Return the signature named by stSignature in the library stLibId
		/// </summary>
		/// <param name="stLibId">Library name</param>
		/// <param name="stSignature">Signature name</param>
		/// <returns>Signature object</returns>
		public static ISignature FindSignatureInLibrary(string stLibId, string stSignature)
		{
			IPreCompileContext comcon;
			return FindSignatureInLibrary(stLibId, stSignature, out comcon);
		}// FindSignatureInLibrary

		/// <summary>
		/// Return the signature named by stSignature in the library stLibId, returns the compile context as well
		/// </summary>
		/// <param name="stLibId">The library name</param>
		/// <param name="stSignature">Signature name</param>
		/// <param name="comcon">Compile context the signature was found in</param>
		/// <returns>The signature object</returns>
		public static ISignature FindSignatureInLibrary(string stLibId, string stSignature, out IPreCompileContext comcon)
		{
			comcon = FindLibraryContext(stLibId);
			if (comcon != null)
				return comcon.GetSignature(stSignature);
			return null;
		}// FindSignatureInLibrary

		/// <summary>
		/// Enumerates messages and returns the most fatal one found or
		/// <see cref="Severity.Success"/> if no messages where found.
		/// </summary>
		/// <param name="messages">A <see cref="IEnumerable&lt;IMessage&gt;"/>; must not be null.</param>
		/// <returns>A <see cref="Severity"/> value.</returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown when parameter <paramref name="messages"/> equals null.
		/// </exception>
		public static Severity GetMostFatalSeverity(IEnumerable<IMessage> messages)
		{
			if (messages == null)
			{
				throw new ArgumentNullException("messages");
			}// if

			Severity mostFatal = Severity.Success;
			foreach (IMessage msg in messages)
			{
				// A lower Severity value is more fatal, so the smallest value wins. For an empty
				// sequence the result is Severity.Success.
				if (msg.Severity < mostFatal)
				{
					mostFatal = msg.Severity;
				}// if
			}// foreach
			return mostFatal;
		}// GetMostFatalSeverity

		/// <summary>
		/// Return the compile context for a library
		/// </summary>
		/// <param name="stLibId">Display name for library</param>
		/// <returns>compile context</returns>
		public static IPreCompileContext FindLibraryContext(string stLibId)
		{
			IPreCompileContext[] comcons = SystemInstances.LanguageModelMgr.LibraryContexts;
			foreach (IPreCompileContext comcon in comcons)
			{
				// Matched against LibraryPath, ignoring case; the first matching context is
				// returned, or null.
				if (String.Compare(comcon.LibraryPath, stLibId, StringComparison.OrdinalIgnoreCase) == 0)
					return comcon;
			}// foreach
			return null;
		}// FindLibraryContext		

		/// <summary>
		/// Tells if a signature implements a specific interface.
		/// </summary>
		/// <param name="signature">The signature to analyze; must not be null.</param>
		/// <param name="stInterface">Interface name; must not be null.</param>
		/// <returns>True if signature implements interface; false otherwise.</returns>
		public static bool HasInterface(ISignature signature, string stInterface)
		{
			if (signature == null)
			{
				throw new ArgumentNullException("signature");
			}
			if (stInterface == null)
			{
				throw new ArgumentNullException("stInterface");
			}
			// An empty interface name is rejected separately from null, with ArgumentException.
			if (stInterface.Length == 0)
			{
				throw new ArgumentException("stInterface");
			}

			ILanguageModelManager4 lmgr4 = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
			// False is also returned when the manager or the signature lacks the extended
			// interfaces, so false does not prove that the interface is absent.
			if (lmgr4 != null && signature is ISignature2)
			{
				ISignature[] ifaces = lmgr4.GetInterfaceSignatures(signature as ISignature2);
				foreach (ISignature2 i in ifaces)
				{
					if (string.Compare(i.Name, stInterface, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return true;
					}// if
				}// foreach
			}// if

			return false;
		}// HasInterface

		/// <summary>
		/// Returns a signature by its name by scanning all compile contexts.
		/// </summary>
		/// <param name="stName">Name of the desired signature; must not be null.</param>
		/// <returns>A <see cref="ISignature"/>; may be null.</returns>
		public static ISignature FindSignatureGlobally(string stName)
		{			
			// The first context that has the name wins, so the order of the contexts decides
			// between signatures of the same name.
			IPreCompileContext[] contexts = SystemInstances.LanguageModelMgr.AllPreCompileContexts(false, true);
			foreach (IPreCompileContext context in contexts)
			{
				ISignature result = context.GetSignature(stName);
				if (result != null)
				{
					return result;
				}// if
			}// foreach

			return null;
		}// FindSignatureGlobally

		/// <summary>
		/// Determines the name of the application belonging to a repository
		/// </summary>
		/// <param name="stRepositoryName">Name of the repository</param>
		/// <returns>The name of the application belonging to a repository</returns>
		public static string RepositoryApplicationName(string stRepositoryName)
		{
			// For example, "Repo" gives "Repo_App".
			return stRepositoryName + "_App";
		}// RepositoryApplicationName

		/// <summary>
		/// Build a new IVisualElem object from a signature element and an identifier
		/// </summary>
		/// <param name="signElement">Signature element from which to create an instance</param>
		/// <param name="stIdentifier">Instance identifier</param>
		/// <returns>The new visual element</returns>
		public static IVisualElem CreateVisualElement(ISignature signElement, string stIdentifier)
		{
			IVisualElem item = (IVisualElem)ComponentManager.Singleton.CreateInstance(Guids.GenericVisualElem);
			// Each call gets a new Guid, so the same signature and identifier still give distinct
			// element instances.
			item.Init(signElement, stIdentifier, Guid.NewGuid());
			
			return item;
		}// CreateVisualElement

		/// <summary>
		/// Return the ReferenceContext for a given application_guid
		/// </summary>		
		/// <param name="gdApplication">Application guid</param>				
		/// <returns>Reference context for the given application guid</returns>
		public static ICompileContext FindReferenceContext(Guid gdApplication)
		{
			ICompileContext[] refcontexts = SystemInstances.LanguageModelMgr.ReferenceContexts;
			foreach (ICompileContext refc in refcontexts)
			{
				// Every reference context must implement ICompileContextCommon; the cast throws
				// InvalidCastException otherwise.
				if (refc.ApplicationGuid == gdApplication)				
					return refc;				
			}// foreach
			return null;
		}// FindReferenceContext

		/// <summary>
		/// Handles an exception thrown during an update.
		/// Shows a dialog box with the exception message or the exception message plus
		/// detailed information about compile errors.
		/// </summary>
		/// <param name="ex">An <see cref="Exception"/>; must not be null.</param>
		public static void HandleUpdateException(Exception ex)
		{
			if (ex is CompileErrorException)
			{
				// Show message strings encapsulated in exception object, up to
				// limit of 10 messages.
				CompileErrorException compEx = (CompileErrorException)ex;
				if (compEx.Messages.Length > 0)
				{
					StringBuilder sbMessage = new StringBuilder();
					sbMessage.AppendFormat("{0}:", ex.Message);
					sbMessage.Append(Environment.NewLine);
					sbMessage.Append(Environment.NewLine);
					int i = 0;
					foreach (string sMsg in compEx.Messages)
					{
						sbMessage.Append("• ");
						sbMessage.Append(sMsg);
						sbMessage.Append(Environment.NewLine);
						++i;
						// The check comes after the tenth bullet is written, and the "<...>" marker
						// is appended only when more than ten messages exist.
						if (i == 10 && compEx.Messages.Length > 10)
						{
							sbMessage.Append("<...>");
							sbMessage.Append(Environment.NewLine);
							break;
						}// if
					}// foreach

					sbMessage.Append(Environment.NewLine);

					SystemInstances.Engine.MessageService.Error(sbMessage.ToString());

					return;
				}// if
				else
				{
					// Show only exception message since no messages are included
					// with exceptions.
					SystemInstances.Engine.MessageService.Error(ex.Message);
					return;
				}// else
			}// if

			// Show only exception message since exception type is not specially
			// handled.
			SystemInstances.Engine.MessageService.Error(ex.Message);
		}// HandleUpdateException

		/// <summary>
		/// Collects compiler messages that are shown in message view.
		/// </summary>
		/// <returns>An array of message strings; never returns null but may
		/// return empty array.</returns>
		public static string[] GetCurrentCompileErrors()
		{
			IMessageCategory category = Common.CompilerMessageCategory;
			if (category != null)
			{
				// A missing compiler message category gives an empty array, never null.
				IMessage[] messages = SystemInstances.MessageStorage.GetMessages(category, Severity.Error);
				ArrayList errorList = new ArrayList(messages.Length);
				foreach (IMessage message in messages)
				{
					errorList.Add(message.Text);
				}// foreach

				string[] result = new string[errorList.Count];
				errorList.CopyTo(result);
				return result;
			}// if

			// Always return a valid array object, even if with no
			// elements.
			return new string[] { };
		}// GetCurrentCompileErrors

		/// <summary>
		/// Shows a message box with information about a consistency error
		/// when the given errors string is not empty.
		/// </summary>
		/// <param name="collMessages">A collection of messages about consistency
		/// errors (must not be null).</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when parameter <paramref name="collMessages"/> equals null.
		/// </exception>
		public static void ShowConsistencyMessageBox(ICollection<string> collMessages)
		{
			if (collMessages == null)
			{
				throw new ArgumentNullException("collMessages");
			}// if

			// An empty collection shows no message box at all.
			if (collMessages.Count > 0)
			{
				StringBuilder messageText = new StringBuilder();

				messageText.AppendFormat(Strings.CommandConsistencyCheck_Errors);
				messageText.Append(Environment.NewLine);
				messageText.Append(Environment.NewLine);
				int i = 0;
				bool bExceeding = false;
				foreach (string sMessage in collMessages)
				{
					// The post-increment compares before adding the eleventh message. The marker
					// therefore appears only when more than ten messages exist, and at most ten
					// are listed.
					if (i++ == 10)
					{
						bExceeding = true;
						break; // only first 10 messages will be shown
					}// if
					messageText.Append("• ");
					messageText.Append(sMessage);
					messageText.Append(Environment.NewLine);

				}// foreach

				if (bExceeding)
				{
					messageText.Append("<...>");
					messageText.Append(Environment.NewLine);
				}// if

				messageText.Append(Environment.NewLine);
				messageText.AppendFormat(Strings.ConsistencyCheck_Proposal);
											
				SystemInstances.Engine.MessageService.Information(messageText.ToString());
			}// if
		}// ShowConsistencyMessageBox

		/// <summary>
		/// Retrieves the display name of the library that has the
		/// main element library type from a given visualization profile.
		/// </summary>
		/// <param name="profile">An <see cref="IVisualizationProfile"/>; must not be null.</param>
		/// <returns>The display name of the library with the main element library type or null.</returns>
		/// <exception cref="ArgumentException">
		/// Thrown when <paramref name="profile"/> is not of type <see cref="VisualizationProfile"/>.
		/// </exception>
		public static string GetMainLibraryDisplayNameFromProfile(IVisualizationProfile profile)
		{
			if (profile == null)
			{
				throw new ArgumentNullException("profile");
			}// if

			// Only the concrete VisualizationProfile carries the library list, so other
			// implementations are rejected.
			VisualizationProfile visuProfile = profile as VisualizationProfile;
			if (visuProfile == null)
			{
				throw new ArgumentException("profile");
			}// if

			SingleLibraryInformation mainLib = GetMainLibrary(visuProfile.ProfileInfo.Libraries._Libraries);
			if (mainLib != null)
			{
				return mainLib.DisplayName;
			}// if

			return null;
		}// GetMainLibraryDisplayNameFromProfile

		/// <summary>
		/// Retrieves the library that has the main element library type from a given
		/// visualization profile library collection.
		/// </summary>
		/// <param name="libs">
		/// A <see cref="ICollection&lt;SingleLibraryInformation&gt;"/>; mut not be null.
		/// </param>
		/// <returns>The library with the main element library type or null.</returns>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="libs"/> equals null.
		/// </exception>
		public static SingleLibraryInformation GetMainLibrary(ICollection<SingleLibraryInformation> libs)
		{
			if (libs == null)
			{
				throw new ArgumentNullException("libs");
			}// if

			foreach (SingleLibraryInformation libInfo in libs)
			{
				// The first library marked as the main element library wins; null if there is
				// none.
				if (libInfo.UsageType == VisuLibraryUsage.MainElementLibrary)
				{
					return libInfo;
				}// if
			}// foreach

			return null;
		}// GetMainLibrary

		/// <summary>
		/// Retrieves the displayed default namespace of a library from the library
		/// manager.
		/// </summary>
		/// <param name="stDisplayName">A <see cref="String"/>; must not be null.</param>
		/// <returns>The default namespace or the empty string.</returns>
		public static string GetLibraryDefaultNamespace(String stDisplayName)
		{
			if (stDisplayName == null)
			{
				throw new ArgumentNullException("stDisplayName");
			}// if

			IManagedLibraryRepository libRep;
			IManagedLibrary foundLibrary = Common.ManagedLibraryManager.FindLibrary(stDisplayName, out libRep);
			// An unknown library gives an empty string rather than null.
			if (foundLibrary != null)
			{
				return foundLibrary.DefaultNamespace;
			}// if
			return string.Empty;
		}// GetLibraryDefaultNamespace

		/// <summary>
		/// Prompt user with string given as it is from resource.
		/// </summary>
		/// <param name="stKey">Resource key.</param>
		/// <param name="stOnlineHelpTopic">Online Help Topic.</param>
		/// <param name="choice">User selection choice.</param>
		/// <param name="defaultResult">Default prompt message selection.</param>
		/// <returns>User selection result</returns>
		public static PromptResult Prompt(string stKey, string stOnlineHelpTopic, PromptChoice choice, PromptResult defaultResult)
		{
			IMessageService msgService = SystemInstances.Engine.MessageService;
			IMessageServiceWithOnlineHelp helpMsgService = msgService as IMessageServiceWithOnlineHelp;
			if (helpMsgService != null)
			{
				// The help topic applies to the next message service call, so it has to be set
				// immediately before the prompt below.
				helpMsgService.SetOnlineHelpTopicForNextCall(stOnlineHelpTopic);
			}
			// IMessageService3 also receives the resource key; the fallback prompt shows the same
			// text without it.
			IMessageService3 msgService3 = msgService as IMessageService3;
			if (msgService3 != null)
			{
				return msgService3.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stKey), choice, defaultResult, stKey);
			}
			return msgService.Prompt(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stKey), choice, defaultResult);
		}// Prompt

		/// <summary>
		/// Checks if a project is a visualization element library
		/// </summary>
		/// <param name="nProjectHandle">The project handle of the project</param>
		/// <returns>the check result</returns>
		public static bool IsVisualElementLibrary(int nProjectHandle)
		{
			IProjectInfoObject piObj = LibrariesInformationUtil.GetProjectInfoObjectIfAvailable(nProjectHandle);
			if (piObj == null)
			{
				return false;
			}// if
			// Either value is enough. A project without a project info object is never treated as
			// a visualization element library.
			return piObj.ContainsValue("VisuElements")
				|| piObj.ContainsValue("VisuStructural");
		}// IsVisualElementLibrary

		/// <summary>Deletes all subfolders and all files located inside an existing directory.</summary>
		/// <param name="stPath">Full path name of the subfolder (directory).</param>
		public static void DeleteDirectory(string stPath)
		{
			DirectoryInfo folder = new DirectoryInfo(stPath);
			FileSystemInfo[] files = folder.GetFileSystemInfos();
			if (files != null && files.Length > 0)
			{
				for (int i = 0; i < files.Length; i++)
				{
					if ((files[i].Attributes & FileAttributes.Directory) != 0)
					{
						// Delete all subdirectories.
						DeleteDirectory(files[i].FullName);						
						// The recursive call above has to empty the folder first, because
						// Directory.Delete without the recursive flag fails on a non-empty folder.
						try
						{
							Directory.Delete(files[i].FullName);
						}
						catch (IOException)
						{
							// One retry after 300 ms covers a folder that is still briefly held
							// open. A second IOException propagates to the caller. The folder
							// passed in is emptied but not deleted itself.
							Thread.Sleep(300);
							Directory.Delete(files[i].FullName);
						}					
					}// if
					else
					{
						// Delete files.
						File.Delete(files[i].FullName);
					}// else
				}// for
			}// if
		}// DeleteDirectory

		/// <summary>
		/// Converts an attribute value of LibraryCategories into a <see cref="LocalizedEntity&lt;String&gt;"/>
		/// </summary>
		/// <param name="localizer">The translator service</param>
		/// <param name="stCategoriesAttrValue">The attribute value (for example: 'Misc|Other|Demo=Example,*Display;Control*=Steuerung')</param>
		/// <returns>the localized entity with the localized values in the values of the dictionary and the untranslated attribute value</returns>
		internal static LocalizedEntity<string> GetLocalizableCategories(TextLocalizationHelper localizer, string stCategoriesAttrValue)
		{
			if (localizer == null)
			{
				throw new ArgumentNullException("localizer");
			}
			if (stCategoriesAttrValue == null)
			{
				throw new ArgumentNullException("stCategoriesAttrValue");
			}// if

			// Empty segments are dropped, so "A||B" gives the two parts "A" and "B".
			string[] categoryParts = stCategoriesAttrValue.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			Dictionary<string, List<string>> translatedDictionary = new Dictionary<string, List<string>>();
			List<string> untranslatedList = new List<string>();
			IDictionary<string, string> languageAttributesOutput;
			string stCategoryPart;
			foreach (string categoryPart in categoryParts)
			{
				languageAttributesOutput = localizer.GetAllLanguageTexts(categoryPart, out stCategoryPart);
				// A part for which the localizer returns null is left out of both the translated
				// and the untranslated result.
				if (languageAttributesOutput != null)
				{
					foreach (KeyValuePair<string, string> pair in languageAttributesOutput)
					{
						List<string> values;
						if (!translatedDictionary.TryGetValue(pair.Key, out values))
						{
							values = new List<string>();
							translatedDictionary.Add(pair.Key, values);
						}// if
						// Translations are collected per language in part order. For example,
						// parts "A" and "B" with German texts "X" and "Y" give "X|Y" for German.
						values.Add(pair.Value);
					}// foreach
					untranslatedList.Add(stCategoryPart);
				}// if
			}// foreach

			// The results are copied into a dictionary that uses
			// LocalizationLanguages.LanguageComparer, so callers look up languages with that
			// comparer rather than the default one.
			Dictionary<string, string> translatedDictionary2 = new Dictionary<string, string>(LocalizationLanguages.LanguageComparer);
			foreach (KeyValuePair<string, List<string>> translatedDictionaryKV in translatedDictionary)
			{
				translatedDictionary2.Add(translatedDictionaryKV.Key, String.Join("|", translatedDictionaryKV.Value.ToArray()));
			}// foreach

			return new LocalizedEntity<String>(translatedDictionary2, String.Join("|", untranslatedList.ToArray()));
		}// GetLocalizableCategories

		/// <summary>
		/// Finds all variables - contrary to <see cref="ISignature.All"/> this method
		/// takes the interfaces too.
		/// </summary>
		/// <param name="sign">The signature for which to get all variables; must not be null.</param>
		/// <returns>An IEnumerable of IVariable.</returns>
		internal static IEnumerable<IVariable> GetAllVariables(ISignature sign)
		{
			if (sign == null)
			{
				throw new ArgumentNullException("sign");
			}// if

			ILanguageModelManager4 lmgr4 = SystemInstances.LanguageModelMgr as ILanguageModelManager4;
			ISignature2 sign2 = sign as ISignature2;
			// Without the extended manager or ISignature2, the fallback sign.All leaves out
			// variables that come from interfaces.
			if (lmgr4 != null && sign2 != null)
			{
				return lmgr4.GetAllVariables(sign2);
			}// if

			return sign.All;
		}// GetAllVariables

		/// <summary>
		/// Check the text referenced in all visual elements in the visualization
		/// </summary>
		/// <param name="mosVisu">visualization</param>
		/// <param name="textList">text list</param>
		/// <returns>whether all textIds are ok</returns>
		internal static bool AllTextIdsOkInVisualization(IMetaObjectStub mosVisu, ITextListObject textList)
		{
			Debug.Assert(mosVisu != null, "mosVisu != null");
			Debug.Assert(textList != null, "textList != null");
			Debug.Assert(typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType), "typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType)");
			IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
			// An object that cannot be read counts as correct, the same as a visualization without
			// text errors.
			if (mo != null)
			{
				IVisualObject visu = (IVisualObject)mo.Object;
				IVisualElemList2 vel = (IVisualElemList2)visu.VisualElemList;
				IFlatVisualElementList lstAll = (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(Guids.FlatVisualElemList);
				lstAll.Initialize(vel);
				foreach (IVisualElem ve in lstAll)
				{
					if (ve.ElementName.Equals("Table"))
					{
						// Only column indices 0 to 99 are checked. A column whose title member
						// does not exist passes, so tables with fewer columns do not fail.
						for (int i = 0; i < 100; i++)
						{
							if (!CheckTextIdInVisualElem(textList, ve, String.Format("Columns.Column.[{0}].Title.pstColumnTitle", i), String.Format("Columns.Column.[{0}].Title.sTextId", i)))
								return false;
						}// for
					}// if

					// Text and tooltip are checked for every element; the table columns above are
					// checked in addition for table elements.
					if (!CheckTextIdInVisualElem(textList, ve, TEXT_MEMBER, TEXT_ID_MEMBER))
						return false;
                    if (!CheckTextIdInVisualElem(textList, ve, TOOLTIP_MEMBER, TOOLTIP_ID_MEMBER))
						return false;

					IVisualElem13 ve13 = ve as IVisualElem13;
					ICollection<ILocalizableTextPaths> additionalLocalizableTexts = (ve13 != null) ? ve13.AdditionalLocalizableTexts : null;
					if (additionalLocalizableTexts != null)
					{
						foreach (ILocalizableTextPaths localCombi in additionalLocalizableTexts)
						{
							if (!CheckTextIdInVisualElem(textList, ve, localCombi.TextPath, localCombi.TextIDPath))
								return false;
						}// foreach
					}// if
				}// foreach
				return true;
			}// if
			return true;
		}// AllTextIdsOkInVisualization

		/// <summary>
		/// Check the concrete text id for a visual element
		/// </summary>
		/// <param name="textList">text list</param>
		/// <param name="elem">visual element</param>
		/// <param name="stTextMember">Name of the member for the (default) text.</param>
		/// <param name="stTextIdMember">Name of the member for the text ID.</param>
		/// <returns>whether all textIds are ok</returns>
		private static bool CheckTextIdInVisualElem(ITextListObject textList, IVisualElem elem, string stTextMember, string stTextIdMember)
		{
			// If the text member is missing, this element counts as correct. Its subelements are
			// still checked below, because the recursion runs in either case.
			IVisualElemMember veMember = elem.GetVisualElemMember(stTextMember);
			if (veMember != null)
			{
				IVisualElemMember veMemberID = elem.GetVisualElemMember(stTextIdMember);
				string stTextId = string.Empty;
				string stText = (string)veMember.Value;
				// A text member without an ID member also passes. Once an ID member exists, it
				// must be non-empty, the ID must be in the text list, and the row's default text
				// must equal the element text exactly (ordinal, case-sensitive). A null element
				// text never matches.
				if (veMemberID != null)
				{
					stTextId = (string)veMemberID.Value;
					if (String.IsNullOrEmpty(stTextId))
						return false;
					int nid;
					if (!textList.ContainsText(stTextId, 0, out nid))
						return false;
					ITextListRow row = textList.GetTextListRowAt(nid);
					if (!row.Default.Equals(stText))
						return false;
				}// if
			}// if
			// Subelements are checked with the same member paths, and the first failure anywhere
			// in the tree ends the whole check with false.
			if (elem is IVisualElem8)
			{
				// always check subelements
				IVisualElemList lstSub = ((IVisualElem8)elem).GetSubElements();
				if (lstSub != null && lstSub.Count != 0)
				{
					foreach (IVisualElem sub in lstSub)
					{
						if (!CheckTextIdInVisualElem(textList, sub, stTextMember, stTextIdMember))
							return false;
					}
				}
			}
			return true;
		}// CheckTextIdInVisualElem

		/// <summary>
		/// The guid of the global text list. If it doesn't exist it is created.
		/// </summary>
		internal static Guid GlobalTextListGuid
		{
			get
			{
				// Without a primary project the handle is -1. The assertion fires only in debug
				// builds, so release builds go on to the lookups with -1.
				int nProject = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
				Debug.Assert(nProject >= 0);
				try
				{
					// The first lookup only tests whether the global text list exists, and an
					// exception means it does not. The create command runs only when the command
					// manager implements ICommandManager2. If nothing was created, the second
					// lookup below throws to the caller.
					SystemInstances.ObjectMgr.GetMetaObjectStub(nProject, Guids.GlobalTextListObject);
				}
				catch
				{
					if (SystemInstances.Engine.CommandManager is ICommandManager2)
						((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(Guids.CreateGlobalTextListCommand, false);
				}
				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProject, Guids.GlobalTextListObject);
				return mos.ObjectGuid;
			}
		}// GlobalTextListGuid

		#region Private methods
		/// <summary>
		/// Finds the signature by its name. Contrary to <see cref="ILanguageModelManager.GetSignature(string)"/> this does not miss
		/// signatures when the user is in online change.
		/// </summary>
		/// <param name="stName">Name of the desired signature; must not be null.</param>
		/// <returns>A <see cref="ISignature"/>; may be null.</returns>
		private static ISignature FindSignature(string stName)
		{
			bool ignoreOnlineChange = true;
			// Unlike FindSignatureGlobally, this passes true as the first argument, so that
			// signatures are still found during online change.
			IPreCompileContext[] contexts = SystemInstances.LanguageModelMgr.AllPreCompileContexts(ignoreOnlineChange, true);
			foreach (IPreCompileContext context in contexts)
			{
				ISignature result = context.GetSignature(stName);
				if (result != null)
				{
					return result;
				}// if
			}// foreach

			return null;
		}// FindSignature
		#endregion
	}// class Utilities

	/// <summary>
	/// Information about the placeholders and the target version which is defined by the library.
	/// </summary>
	internal class LibraryPropertiesInformation
	{
		private bool _bDevicePlaceholderUsed;
		private string _stVersionConstraints;
		private Guid _gdUpdateProvider;
		private string _stVisuUpdates;
		private bool _bDoCodeConversion;
		private string _stLibUpdates;
		private string _stLanguageModelVersion;
		/// <summary>
		/// The values are stored as given and cannot change afterwards. None of them is checked for
		/// null.
		/// </summary>
		public LibraryPropertiesInformation(bool bDevicePlaceholderUsed, string stVersionConstraints, Guid gdUpdateProvider, string stVisuUpdates, string stLibUpdates, bool bDoCodeConversion, string stLanguageModelVersion)
		{
			_bDevicePlaceholderUsed = bDevicePlaceholderUsed;
			_stVersionConstraints = stVersionConstraints;
			_gdUpdateProvider = gdUpdateProvider;
			_stVisuUpdates = stVisuUpdates;
			_stLibUpdates = stLibUpdates;
			_bDoCodeConversion = bDoCodeConversion;
			_stLanguageModelVersion = stLanguageModelVersion;
		}// LibraryPropertiesInformation

		public bool DevicePlaceholdersUsed
		{
			get
			{
				return _bDevicePlaceholderUsed;
			}// get
		}// DevicePlaceholdersUsed

		public Guid UpdateProviderGuid
		{
			get
			{
				return _gdUpdateProvider;
			}// get
		}// UpdateProviderGuid

		public string VersionConstraintsAttributeValue
		{
			get
			{
				return _stVersionConstraints;
			}// get
		}// VersionConstraintsAttributeValue

		public string NecessaryVisuUpdates
		{
			get
			{
				return _stVisuUpdates;
			}// get
		}// NecessaryVisuUpdates

		public string NecessaryLibUpdates
		{
			get
			{
				return _stLibUpdates;
			}// get
		}// NecessaryLibUpdates

		public bool DoCodeConversion
		{
			get
			{
				return _bDoCodeConversion;
			}// get
		}// DoCodeConversion

		public string LanguageModelVersion
		{
			get
			{
				return _stLanguageModelVersion;
			}// get
		}// LanguageModelVersion
	}// class LibraryPropertiesInformation

	/// <summary>
	/// Definition of a placeholder and the resolution which is the actual library version number.
	/// </summary>
	internal class LibraryPlaceholderDefinition
	{
		private string _stPlaceHolder;
		private String _stResolution;
		/// <summary>
		/// Both values are required, so Placeholder and Resolution are never null.
		/// </summary>
		public LibraryPlaceholderDefinition(string stPlaceholder, string stResolution)
		{
			if (stPlaceholder == null)
			{
				throw new ArgumentNullException("stPlaceholder");
			}// if
			if (stResolution == null)
			{
				throw new ArgumentNullException("stResolution");
			}// if
			_stPlaceHolder = stPlaceholder;
			_stResolution = stResolution;
		}// LibraryPlaceholderDefinition

		public string Placeholder
		{
			get
			{
				return _stPlaceHolder;
			}// get()
		}// Placeholder

		public string Resolution
		{
			get
			{
				return _stResolution;
			}// get
		}// Resolution
	}// class LibraryPlaceholderDefinition
}// namespace
