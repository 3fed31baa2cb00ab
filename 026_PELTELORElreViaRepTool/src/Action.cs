/*
 * Lists the operations the tool can be asked to carry out, one member per operation. The members
 * cover library, device, visual element and visual style repositories and their contents. None is
 * the first member.
 */
using System;

namespace PELTELOR.ElreVia.RepTool
{
	enum Action
	{
		/// <summary>
		/// None is the first member and so has value zero, which means an Action field that was
		/// never assigned holds None.
		/// </summary>
		None,
		CreateLibRepos,
		RemoveLibRepos,
		DestroyLibRepos,
		MoveLibRepos,
		CheckLibRepos,
		DumpLibsAsCSV,
		InstallLib,
		InstallLibsRecurs,
		AdaptLibsRecurs,
		CompileLib,
		CompileLibsRecurs,
		CalculateReducedListOfLibraries,
		CalculateReducedListOfDevices,
		CheckLibraryAndDeviceRepository,
		UninstallLib,
		CreateVisuElemRepos,
		ClearVisuElemRepos,
		RemoveVisuElemRepos,
		DestroyVisuElemRepos,
		MoveVisuElemRepos,
		InstallVisuElements,
		UninstallVisuElements,
		InstallDevice,
		ImportDevice,
		UninstallDevice,
		InstallDevicesRecurs,
		CheckVisualElementInterface,
		CreateVisualElementInterface,
		CheckLibAttributesSvn,
		CheckVisualElementProfile,
		CreateVisuStylesRepos,
		RemoveVisuStylesRepos,
		DestroyVisuStylesRepos,
		MoveVisuStylesRepos,
		InstallVisuStyle,
		UninstallVisuStyle,
		ExportImportElementTextLists,
		InstallVisuElementsToExtension,
		UninstallVisuElementsFromExtension
	}
}
