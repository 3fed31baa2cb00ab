/*
 * Builds a throwaway conversion application from every signature that carries the VisualElement
 * attribute, so the repository's visual elements are converted and checked without being installed
 * in the target system. It then runs a localization check over each element and over each input
 * type those elements allow. CreateBatchArguments runs first: it may offer to switch to the
 * greatest available visualization profile, and it returns null to cancel or an empty array to go
 * ahead. ExecuteBatch saves the editors, collects the elements, clears the repository message
 * category, and then calls ConvertAndCheck and CheckLocalization in that order. The device object
 * created by the conversion is removed again in its finally block, and all findings go to the
 * repository message category.
 */
namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter
{
	#region using...

	using System;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Linq;
	using System.Diagnostics;

	using PELTELOR.ElreVia.CodeMeter;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Commands;
	using PELTELOR.ElreVia.Core.Messages;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.LanguageModel;

	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.VisualElemRepository.Profiles;
	using PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.Constants;
	using PELTELOR.ElreVia.IECCodeConverter;
	using PELTELOR.ElreVia.ProjectArchive;
	#endregion

	#region CheckElementsCommand...
	/// <summary>
	/// This command packs an application containing all visual elements from the current repository.
	/// Thus the result allows us to check all visual elements (e.g. usage of Symbols in your repository elements).
	/// For this purpose the elements are not installed in the target system.
	/// </summary>
	[TypeGuid("{F7EDA3C8-0F6A-4138-B4BE-B8D84D40234E}")]
	public sealed class CheckElementsCommand : IStandardCommand
	{
		/// <summary>
		/// GUID of category of which this command is part
		/// </summary>
		static readonly Guid GUID_VISUAL_COMMAND_CATEGORY = new Guid("{A1E02DE2-F18A-4EA4-B2DC-56537264BC62}");

		#region ICommand members...

		public Guid Category
		{
			get
			{
				return GUID_VISUAL_COMMAND_CATEGORY;
			}
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region IStandardCommand members...

		public void AddedToUI()
		{
		}

		public bool Enabled
		{
			get
			{
				// The command is offered only while a primary project exists; ExecuteBatch later
				// needs that project's handle to remove the generated device.
				if(null == PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject)
					return false;

				return true;
			}
		}

		public string[] CreateBatchArguments()
		{
			bool bProfileNeedsUpdate = false;
			// A copy is sorted so the manager's array stays untouched. After sorting, the last
			// entry is the greatest profile by its CompareTo ordering.
			List<VisualizationProfile> lProfiles = new List<VisualizationProfile>(VisualProfileManager.Singleton._AvailableProfiles);
			lProfiles.Sort();
			// Having no active profile at all counts as out of date.
			if(VisualProfileManager.Singleton.ActiveProfile == null)
			{
				bProfileNeedsUpdate = true;
			}
			else
			{
				Debug.Assert(VisualProfileManager.Singleton._AvailableProfiles.Length > 0,
					"VisualProfileManager.Singleton._AvailableProfiles.Length > 0");

				// The active profile is out of date when it ranks below the greatest available
				// profile.
				if(VisualProfileManager.Singleton._ActiveProfile.CompareTo(lProfiles[lProfiles.Count - 1]) < 0)
				{
					bProfileNeedsUpdate = true;
				}
			}

			// The prompt needs at least one profile to switch to. With an empty list nobody is
			// asked, even when no profile is active.
			if(bProfileNeedsUpdate && lProfiles.Count > 0)
			{
				PromptResult res =
					SystemInstances.Engine.MessageService.Prompt(Strings.VisuProfileNotUpToDate_Question,
						PromptChoice.YesNoCancel, PromptResult.Yes);
				if (res == PromptResult.Yes)
				{
					try
					{
						// The wait cursor covers the profile switch, and the finally block
						// restores the default cursor even if the assignment throws.
						SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;
						VisualProfileManager.Singleton.ActiveProfile = lProfiles[lProfiles.Count - 1];
					}
					finally
					{
						SystemInstances.FrameForm.Cursor = Cursors.Default;
					}
				}
				else if (res == PromptResult.Cancel)
				{
					// Null tells the caller to cancel the command. Answering No keeps the current
					// profile and still runs the check.
					return null; // cancell command
				}
			}

			// An empty array means run ExecuteBatch without arguments, whatever was answered
			// above.
			return new string[0]; // always execute!
		}

		public string[] BatchCommand
		{
			get { return null; }
		}

		public string Description
		{
			get { return Strings.CheckElements_Description; }
		}

		public bool IsVisible(bool bContextMenu)
		{
			// The command is shown in normal menus only, never in a context menu.
			return (!bContextMenu);
		}

		public string ToolTipText
		{
			get { return Strings.CheckElements_Tooltip; }
		}

		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}

		public string Name
		{
			get { return Strings.CheckElements_Name; }
		}

		public System.Drawing.Icon SmallIcon
		{
			get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElemRepository.Resources.CheckSmall.ico"); }
		}

		public void ExecuteBatch(string[] arguments)
		{
			// Guid.Empty marks that no device was created yet; the finally block uses this to
			// decide whether cleanup is needed.
			Guid gdDevice = Guid.Empty;
			try
			{
				// Editors are saved before signatures are read, so the check uses the saved state
				// of the sources.
				PELTELOR.ElreVia.Core.SystemInstances.Engine.EditorManager.SaveAllEditors(true);

				List<InstallableVisualElement> tempList = new List<InstallableVisualElement>();
				IPreCompileContext ctx = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
				int i = 0;
				for(; i < ctx.AllSignatures.Length; i++)
				{
					if(ctx.AllSignatures[i].HasAttribute("VisualElement"))
					{
						tempList.Add(InstallableVisualElement.CreateInstance(ctx.AllSignatures[i]));
					}
				}

				// With no visual elements only an error is shown. Conversion and localization are
				// skipped, gdDevice stays empty, and nothing is removed.
				if(tempList.Count == 0)
				{
					string sMessage = PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings),
						"NoVisualElements_Error");
					SystemInstances.Engine.MessageService.Error(sMessage);
				}
				else
				{
				    // Earlier results are cleared so the category holds only the messages from
				    // this run.
				    SystemInstances.MessageStorage.ClearMessages(VisualElementRepositoryMessageCategory.Singleton);

					ConvertAndCheck(tempList, out gdDevice);
					CheckLocalization(tempList);
				}
			}
			finally
			{
				if(Guid.Empty != gdDevice)
				{
					// The primary project's handle is passed as the removal flags for the device
					// created during conversion.
					int iRemoveFlags = SystemInstances.Engine.Projects.PrimaryProject.Handle;
					SystemInstances.ObjectMgr.RemoveObject(iRemoveFlags, gdDevice);
				}
			}
		}

		/// <summary>
		/// Works in two phases, elements first and then the collected input types, and tracks the
		/// most severe severity seen. A lower Severity value is more severe, so sevMin starts at
		/// Text and only moves down. For example, a Warning from one element and an Error from
		/// another leave sevMin at Error.
		/// </summary>
		private void CheckLocalization(List<InstallableVisualElement> tempList)
		{
			Severity sevMin = Severity.Text; // use the least severe severity occured
			Dictionary<string, VisualElementInputInformation> allocatedInputs =
				new Dictionary<string, VisualElementInputInformation>();
			IProgressCallback progressCB = SystemInstances.Engine.StartLengthyOperation();
			try
			{
				progressCB.Abortable = false;
                progressCB.NextTask(Strings.CheckingLocalization_VisuElements, tempList.Count, Strings.Elements_Unit);
				foreach(InstallableVisualElement installable in tempList)
				{
					progressCB.TaskProgress(installable.TypeName);
					IPreCompileContext precompileContext = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
					// Each type name is looked up again. Zero matches and more than one match are
					// both reported as errors, and that element is skipped.
					ISignature[] signatures = precompileContext.FindSignature(installable.TypeName);
					if(signatures == null || signatures.Length == 0)
					{
						AddMessage(String.Format(Strings.SignatureNotFound, installable.TypeName), Severity.Error);
						if(Severity.Error < sevMin) sevMin = Severity.Error;
					}
					else if(signatures.Length != 1)
					{
						AddMessage(String.Format(Strings.SignatureAmbigous, installable.TypeName), Severity.Error);
						if(Severity.Error < sevMin) sevMin = Severity.Error;
					}
					else
					{
						VisualElementSignatureWrapper wrapper = new VisualElementSignatureWrapper(signatures[0]);
						if(!wrapper.Valid)
						{
							AddMessage(String.Format(Strings.NoValidVisualElement, installable.TypeName), Severity.Error);
							if(Severity.Error < sevMin) sevMin = Severity.Error;
						}
						else
						{
							foreach(VisualElementInputInformation information in wrapper.AllowedInputs)
							{
								// Inputs are keyed by type name, so an input type allowed by
								// several elements is checked only once, and the last occurrence
								// wins.
								allocatedInputs[information.TypeName] = information;
							}

							ITypeNodeTree targetGeneratorTypeNodeTree = PELTELOR.ElreVia.VisualElemRepository.Common.TypeNodeTreeGenerator.Generate(signatures[0]);
							if(targetGeneratorTypeNodeTree == null)
							{
								AddMessage(String.Format(Strings.CouldNotCreateTypenodeTree, installable.TypeName), Severity.Error);
								if(Severity.Error < sevMin) sevMin = Severity.Error;
							}
							else
							{
								CheckLocalization(targetGeneratorTypeNodeTree, signatures[0], precompileContext, ref sevMin);
							}
						}
					}
				}

                progressCB.NextTask(Strings.CheckingLocalization_InputConfigurations, allocatedInputs.Count, Strings.Elements_Unit);
				foreach(VisualElementInputInformation input in allocatedInputs.Values)
				{
					progressCB.TaskProgress(input.TypeName);
					IPreCompileContext ctx;
					// The signature is resolved in the input's own installation library, which
					// also returns the precompile context used for that check.
					ISignature sign = Utilities.FindSignatureInLibrary(input.InstallationLibrary, input.TypeName, out ctx);
					if(sign == null)
					{
						AddMessage(String.Format(Strings.SignatureNotFound, input.TypeName), Severity.Error);
						if(Severity.Error < sevMin) sevMin = Severity.Error;
					}
					else
					{
						CheckLocalization(input.GenericInputTree, sign, ctx, ref sevMin);
					}
				}

				// One Information summary closes the run: errors, then warnings, then success,
				// chosen from the most severe level reached.
				if(sevMin <= Severity.Error)
				{
					AddMessage(Strings.LocalizationCheck_Errors, Severity.Information);
				}
				else if(sevMin <= Severity.Warning)
				{
					AddMessage(Strings.LocalizationCheck_Warning, Severity.Information);
				}
				else
				{
					AddMessage(Strings.LocalizationCheck_Success, Severity.Information);
				}
			}
			finally
			{
				// Finish runs even if a check throws, so the lengthy operation is always closed.
				progressCB.Finish();
			}
		}

		private void CheckLocalization(ITypeNodeTree tnt, ISignature sign, IPreCompileContext pcc, ref Severity sevMin)
		{
			LocalizationChecker checker = new LocalizationChecker(tnt, sign.LibraryPath, sign, pcc);
			LocalizationCheckResult result = checker.Check();
			foreach(IMessage msg in result.GetResultingMessages())
			{
				AddMessage(msg);
			}
			// Only a more severe result lowers sevMin; a less severe one never raises it again.
			if(result.MostFatalSeverity < sevMin)
			{
				sevMin = result.MostFatalSeverity;
			}
		}

		private void AddMessage(string stText, Severity sev)
		{
			VisualElementRepositoryMessage msg = new VisualElementRepositoryMessage(stText, sev);
			AddMessage(msg);
		}

		private void AddMessage(IMessage msg)
		{
			PELTELOR.ElreVia.Core.SystemInstances.MessageStorage.AddMessage(VisualElementRepositoryMessageCategory.Singleton, msg);
		}

		private void ConvertAndCheck(List<InstallableVisualElement> elements, out Guid gdDevice)
		{
			// The flags switch off code export, validation and generated extras, and they ignore
			// conversion errors, so generation serves only to check the elements.
			ConversionFlags eConversionFlags =
				ConversionFlags.DisableAccessControlGeneration
				| ConversionFlags.DisableAesQuickAccess
				| ConversionFlags.DisableCommandQuickAccess
				| ConversionFlags.DisableConversionAdditions
				| ConversionFlags.DisableCrcQuickAccess
				| ConversionFlags.DisableGenerationForEntireLibrary
				| ConversionFlags.DisableIECCodeExport
				| ConversionFlags.DisableIecProjectValidation
				| ConversionFlags.DisableImageQuickAccess
				| ConversionFlags.DisablePublicLibraryUserInterfaceGeneration
				| ConversionFlags.DisableQuickAccessInterfaces
				| ConversionFlags.DisableUniqueBackgroundUpdates
				| ConversionFlags.DisableUsageOfRepositoryCopy
				| ConversionFlags.IgnoreConversionErrors
				;

			ConversionApplicationGenerator generator = new ConversionApplicationGenerator(null);
			string stGlobalArchive;
			// The temporary file is only an output target for the generator and is deleted
			// afterwards. gdDevice still reaches the caller for cleanup.
			string stTempFile = Path.GetTempFileName();
			try
			{
				generator.Generate(elements.ToArray(), null, stTempFile, string.Empty,
					string.Empty, PercentageLongRunningDummyCallback, true, false, eConversionFlags,
					false, false, true, out gdDevice, out stGlobalArchive);
			}
			finally
			{
				File.Delete(stTempFile);
			}
			
		}

		public int GetStatusCode()
		{
			// The status is always 0, whatever the check found.
			return 0;
		}

		/// <summary>
		/// Handed to the generator as its progress callback; it ignores the percentage.
		/// </summary>
		public void PercentageLongRunningDummyCallback(int iPercentFinished)
		{
			// no ui in batch mode...no need to display progress
		}

		#endregion
	}
	#endregion
}
