using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.TextList
{
	#region CreateGlobalTextListCommand Implementierung

	/// <summary>
	/// Kommando für das Erzeugen der globalen Textliste im Projekt.
	/// Es geht hier um Textlistenkommandos.
	/// </summary>
	[TypeGuid("{3B079581-EC53-400c-88CB-79E702354D5B}")]
	[AssociatedOnlineHelpTopic("core.Textlist.Textlistcommands.chm::/Create_Global_Text_List.htm")]
	public class CreateGlobalTextListCommand : IStandardCommand
	{
		#region Fields

		#region fieldsGlobalTextListObject
		/// <summary>
		/// Die Guid des globalen Textlistenobjektes und die Guid seines Typs.
		/// </summary>
		private static readonly Guid GUID_GLOBALTEXTLISTOBJECT = new Guid("{B5430773-3042-47d6-A6D3-28650A6CE532}");
		private static readonly Guid GUID_GLOBALTEXTLISTOBJECTTYPE = new Guid("{63784CBB-9BA0-45e6-9D69-BABF3F040511}");
		/// <summary>
		/// Die Wörter, die dieses Kommando in einem Befehlsbatch kennzeichnen.
		/// </summary>
		private static readonly String[] BATCH_COMMAND = new String[] { "textlist", "createglobaltextlist" };
	#endregion
	#endregion
	#region ICommand Members

	public string[] CreateBatchArguments()
		{
			// No arguments are produced, because ExecuteBatch accepts exactly zero.
			return new string[] {};
		}

		public string ToolTipText { get { return this.Name; } }

		public bool IsVisible(bool bContextMenu)
		{
			return (TextListCommandHelper.IsVisualEditorCommandVisible(bContextMenu) && !Utilities.NoPoolObjects);
		}

		public Icon LargeIcon { get { return this.SmallIcon ; } }
		#endregion
		#region IStandardCommand Members

		public string Description { get { return Strings.CreateGlobalTextList_Description; } }
		public string Name { get { return Strings.CreateGlobalTextList_Name; } }
		/// <summary>
		/// The command is enabled only while a primary project is open. ExecuteBatch relies on this
		/// for a valid handle.
		/// </summary>
		public bool Enabled { get { return (null!=SystemInstances.Engine.Projects.PrimaryProject ? true : false); } }
		
		/// <summary>
		/// Führt das Kommando über einen Befehlsbatch aus.
		/// </summary>
		/// <param name="arguments">Die für das Kommando spezifika.</param>
		/// <exception cref="System.ArgumentNullException"><i>arguments</i> ist null.</exception>
		/// <exception cref="BatchTooManyArgumentsException">Argumentanzahl des Kommandos und aktueller Argumente sind ungleich.</exception>
		public void ExecuteBatch(string[] arguments)
		{
			if (arguments == null)
				throw new ArgumentNullException("arguments");
			
			// The words in BatchCommand identify the command. Any further argument is rejected.
			if (arguments.Length != 0)
				throw new BatchTooManyArgumentsException(this.BatchCommand, arguments.Length, 0);
			
			// When there are no pool objects, nothing is done and no message is shown, consistent
			// with IsVisible hiding the command.
			if (Utilities.NoPoolObjects)
				return;
			
			// The handle is -1 when no primary project is open. The assert below catches this only
			// in debug builds.
			int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject != null ? SystemInstances.Engine.Projects.PrimaryProject.Handle : -1;
			System.Diagnostics.Debug.Assert(iProjectHandle >= 0);
			try 
			{
				// Used as an existence test. If the lookup succeeds, the command does nothing, so
				// running it twice never adds a second global list. Any exception is taken to mean
				// the list is missing.
				SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, GUID_GLOBALTEXTLISTOBJECT);
			}
			catch
			{
				try
				{
					IGlobalTextListObject globalTextListObject = (IGlobalTextListObject)ComponentManager.Singleton.CreateInstance(GUID_GLOBALTEXTLISTOBJECTTYPE);
					// The object is added at project level with the fixed object Guid, so the
					// lookup above finds it on the next run.
					SystemInstances.ObjectMgr.AddObject(iProjectHandle, System.Guid.Empty, GUID_GLOBALTEXTLISTOBJECT, globalTextListObject, "GlobalTextList", -1);
				}
				catch
				{
					// Any failure while creating or adding is reported to the user, and the
					// command ends without rethrowing.
					String strMessage = Strings.GlobalTextListNotAvailable;
					PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(strMessage);
					return;
				}
			}
		}



		/// <summary>
		/// Array mit den Wörtern, die das Kommando in einem Befehlsbatch kennzeichnen.
		/// </summary>
		public string[] BatchCommand { get { return BATCH_COMMAND; } }

		/// <summary>
		/// Wird aufgerufen, wenn das Kommando in die Benutzeroberfläche eingefügt wird.
		/// </summary>
		public void AddedToUI()
		{
		}

		/// <summary>
		/// Ruft das kleine Icon für die Verwendung in einer Benutzeroberfläche ab.
		/// </summary>
		public Icon SmallIcon { get { return PELTELOR.ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.TextList.Resources.GlobalTextListSmall.ico"); } }


		/// <summary>
		/// Wird aufgerufen, wenn das Kommando aus der Benutzeroberfläche entfernt wird.
		/// </summary>
		public void RemovedFromUI()
		{
		}

		/// <summary>
		/// Ruft die Kategorie des Kommandos ab.
		/// </summary>
		public Guid Category
		{
			get { return TextListCommandCategory.Guid; }
		}

		#endregion

	}
	#endregion
}
