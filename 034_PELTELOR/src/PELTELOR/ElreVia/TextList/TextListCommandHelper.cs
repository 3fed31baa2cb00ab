/*
 * Shared static helpers for the text-list commands: finding the active text-list editor, building
 * a bulleted message text, and checking that text IDs used in visualizations and in visualization
 * user-management groups still match the default text stored for that ID in a text list.
 * CheckTextIdsInVisualizations walks every object of the project and calls CheckTextIdInVisualElem
 * for each flattened element and each text/ID member pair. That method recurses into sub-elements,
 * and every mismatch or caught exception lands in one problem list. The list is then either saved
 * to a text file chosen by the user or, if empty, replaced by a success message.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Resources;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Engine;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;




namespace PELTELOR.ElreVia.TextList
{
	#region TextListCommandHelper

	internal abstract class TextListCommandHelper
	{
		public static bool IsVisualEditorCommandVisible(bool bContextMenu)
		{
			if (SystemInstances.Engine.Frame.ActiveView is IVisualEditor ||
				SystemInstances.Engine.Frame.ActiveView is ICompoundVisualEditor)
				return true;
			return false;
		}

		public static bool TextListEditorActive
		{
			get { return (CurrentTextListEditor != null); }
		}

		public static TextListEditor CurrentTextListEditor
		{
			// Null whenever the active view is not a TextListEditor, including when no view is
			// active; TextListEditorActive and the commands' Enabled checks rely on that null.
			get { return (SystemInstances.Engine.Frame.ActiveView as TextListEditor); }
		}

		/// <summary>
		/// Liefert einen Text für die MessageBox aus den übergebene Messages.
		/// </summary>
		/// <param name="alMessages">Enthält Meldungen als string.</param>
		public static string BuildMessageBoxText(ArrayList alMessages, string stTitle, int iMaxExplicitMessages)
		{
			if(alMessages == null)
				throw new ArgumentNullException("alMessages");
			// Rejects an empty list and a list whose first entry is not a string; later entries
			// are not type-checked and are appended as objects.
			if(alMessages.Count == 0 || !(alMessages[0] is string))
				throw new ArgumentException("alMessages");
			if (stTitle == null)
				throw new ArgumentNullException("stTitle");
			StringBuilder stb = new StringBuilder();
			// AppendFormat with no arguments still parses the title as a format string, so a
			// literal brace in it must be doubled.
			stb.AppendFormat(stTitle);
			stb.Append(Environment.NewLine);
			stb.Append(Environment.NewLine);
			// Example: with 5 messages and iMaxExplicitMessages 3, the first 3 get a bullet line
			// and then "<...>" stands for the 2 left out; a limit of zero or less lists none.
			for(int i = 0; i < Math.Min(alMessages.Count, iMaxExplicitMessages); i++)
			{
				stb.Append("• ");
				stb.Append(alMessages[i]);
				stb.Append(Environment.NewLine);
			}
			if(alMessages.Count > iMaxExplicitMessages)
			{
				stb.Append("<...>");
				stb.Append(Environment.NewLine);
			}
			stb.Append(Environment.NewLine);

			return stb.ToString();
		}


		public static void CheckTextIdsInVisualizations(ITextListObject textList, IMetaObject metaObject)
		{
			ResourceManager resourceMgr = new ResourceManager(typeof(Strings));
			IObjectManager objectMgr = SystemInstances.ObjectMgr;
			// Alle Visualisierungen abfragen.
			Guid[] guids = objectMgr.GetAllObjects(metaObject.ProjectHandle);
			// Holds one string per mismatch or caught exception; its count alone decides between
			// the save dialog and the success message.
			ArrayList alProblems = new ArrayList();
			// Member paths looked up on each element: the text and tooltip display members, and
			// the members holding their text IDs.
			string VisElemTextFormat = "m_StaticTexts.pstText";
			string VisElemTextIdFormat = "_pstTextId";
			string VisElemTooltipFormat = "m_StaticTexts.pstToolTip";
			string VisElemTooltipIdFormat = "_pstTooltipId";
			// The two element formats receive text ID, text, object name and element instance
			// name; the user-management format receives text ID and group name.
			string CheckTextIdsTitleFormat = resourceMgr.GetString("TextListInvalidTextIdsText");
			string CheckTooltipIdsTitleFormat = resourceMgr.GetString("TextListInvalidTextIdsTooltip");
			string CheckUserMgmtTextIdsTitle = resourceMgr.GetString("TextListInvalidVisuUserMgmtGroupNames");

			Guid guidParent = metaObject.ParentObjectGuid;

			foreach (Guid guid in guids)
			{
				IMetaObjectStub stub = objectMgr.GetMetaObjectStub(metaObject.ProjectHandle, guid);
				// Visual manager objects: each user-management group whose GroupNameIndex is found
				// in the text list must have that row's Default equal to the group name. This
				// check and the visual-object check below are independent, so one object can go
				// through both.
				if (typeof(IVisualManagerObject).IsAssignableFrom(stub.ObjectType))
				{
					IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(metaObject.ProjectHandle, stub.ObjectGuid);
					IVisualManagerObject5 vmgrObj = metaObj.Object as IVisualManagerObject5;
					if (vmgrObj != null && vmgrObj.VisuUserMgmt != null)
					{
						IVisuGroupList groups = vmgrObj.VisuUserMgmt.GetGroups();
						foreach (IVisuGroup group in groups)
						{
							string stTextId = group.GroupNameIndex;
							int rowIndex;
							if (textList.ContainsText(stTextId, 0, out rowIndex))
							{
								ITextListRow row = textList.GetTextListRowAt(rowIndex);
								if (!row.Default.Equals(group.Name))
								{
									string stMessage = string.Format(CheckUserMgmtTextIdsTitle, stTextId, group.Name);
									alProblems.Add(stMessage);
								}
							}
						}
					}
				}
				// Visual objects are checked only when the text list has no parent or shares its
				// parent with the visual object; objects under another parent are skipped.
				if (typeof(IVisualObject).IsAssignableFrom(stub.ObjectType))
				{
					// Falscher Parent -> übergeordnete z.B. Profile
					if ((guidParent == Guid.Empty) || (stub.ParentObjectGuid == guidParent))
					{
						try
						{
							// Alle Objekte aus der VisuList holen, welche IVisualObject supporten.
							IMetaObject metaObj = objectMgr.GetObjectToRead(metaObject.ProjectHandle, guid);
							if (metaObj != null)
							{
								try
								{
									IVisualObject visObj = (IVisualObject)metaObj.Object;
									IVisualElemList2 visElemList = (IVisualElemList2)visObj.VisualElemList;
									// Elements come from a flat list built by the component
									// registered under FlatVisualElemList; CheckTextIdInVisualElem
									// additionally descends into sub-elements itself.
									IFlatVisualElementList flatVisualElemList = (IFlatVisualElementList)ComponentManager.Singleton.CreateInstance(FlatVisualElemList);
									flatVisualElemList.Initialize(visElemList);
									foreach (IVisualElem visElem in flatVisualElemList)
									{
										// Standard StaticText member
										CheckTextIdInVisualElem(textList, visElem, VisElemTextFormat, VisElemTextIdFormat, CheckTextIdsTitleFormat, metaObj.Name, alProblems);
										// The tooltip pair is checked like the text pair but
										// reported with the tooltip format.
										CheckTextIdInVisualElem(textList, visElem, VisElemTooltipFormat, VisElemTooltipIdFormat, CheckTooltipIdsTitleFormat, metaObj.Name, alProblems);
									

										// Alle weiteren Textmember holen
										IVisualElem13 visualElem = visElem as IVisualElem13;
										if (visualElem != null)
										{
											// Extra text/ID path pairs exposed through
											// IVisualElem13 are reported with the text format.
											ICollection<ILocalizableTextPaths> localizableTexts = visualElem.AdditionalLocalizableTexts;
											if (localizableTexts != null)
											{
												foreach (ILocalizableTextPaths localizableText in localizableTexts)
												{
													CheckTextIdInVisualElem(
															textList,
															visElem,
															localizableText.TextPath,
															localizableText.TextIDPath,
															CheckTextIdsTitleFormat,
															metaObj.Name,
															alProblems);
												}
											}
										}
									}
								}
								catch(Exception ex)
								{
									// An exception inside one object, such as a failed cast,
									// becomes a problem entry and the scan moves on to the next
									// object.
									alProblems.Add(ex.Message);
								}
							}
						}
						catch(Exception exc)
						{
							// Catches failures of GetObjectToRead itself, again recording only the
							// message.
							alProblems.Add(exc.Message);
						}
					}
				}
			}
			// Prüfung beendet. Wenn das ArrayList nicht leer ist -> Fehler gefunden. 
			if (alProblems.Count > 0)
			{
				// Problems are written only if the user picks a file; cancelling drops them
				// without any further message.
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "Textdateien (*.txt)|*.txt";
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					if (saveFileDialog.FileName != "")
					{
						string FileName = saveFileDialog.FileName;
						// FileMode.Create overwrites an existing file; each problem becomes one
						// line written with Encoding.Default.
						FileStream file = new FileStream(FileName, FileMode.Create);
						StreamWriter strWriter = new StreamWriter(file, Encoding.Default);
						foreach (string strMessage in alProblems)
						{
							strWriter.WriteLine(strMessage);
						}
						strWriter.Flush();
						file.Flush();
						strWriter.Close();
						file.Close();
					}
				}
				saveFileDialog.Dispose();
			}
			else
			{
				// Reached only when no problem at all was collected.
				string stMessage = Strings.CheckTextIdOK;
				SystemInstances.Engine.MessageService.Information(stMessage);
			}
		}

		/// <summary>
		/// Prüft die TextIDs eines VisualElement.
		/// </summary>
		/// <param name="textList">Aktuelle TextListe</param>
		/// <param name="elem">Zu prüfendes Visual-Element.</param>
		/// <param name="stOutputFormat">Format für die Ausgabe der Probleme</param>
		/// <param name="stObjectName">Name des Objektes, in welchem die Prüfung ausgeführt wird.</param>
		/// <param name="alProblems">Arraylist mit allen Problemen.</param>
		private static void CheckTextIdInVisualElem(ITextListObject textList, IVisualElem elem, string stTextMember, string stTextIdMember, string stOutputFormat, string stObjectName, ArrayList alProblems)
		{
			// Without the text member there is nothing to compare, but sub-elements are still
			// visited below.
			IVisualElemMember textMember = elem.GetVisualElemMember(stTextMember);

			if (textMember != null)
			{
				IVisualElemMember textIdMember = elem.GetVisualElemMember(stTextIdMember);
				string stTextId = string.Empty;
				string stText = (string)textMember.Value;
				if (textIdMember != null)
				{
					stTextId = (string)textIdMember.Value;
					int rowIndex;
					// A mismatch is reported only when the ID exists in the list; an ID missing
					// from the list, or an element without the ID member, produces no message.
					if (textList.ContainsText(stTextId, 0, out rowIndex))
					{
						ITextListRow row = textList.GetTextListRowAt(rowIndex);
						// Example: ID "T1" whose row default is "Start" while the element shows
						// "Run" adds one message built from T1, Run, the object name and the
						// element's instance name.
						if (!row.Default.Equals(stText))
						{
							string stMessage = string.Format(stOutputFormat, stTextId, stText, stObjectName, elem.InstanceName);
							alProblems.Add(stMessage);
						}
					}
				}
			}
			// Im VisuElem rekursiv auch die SubElemente holen.
			if (elem is IVisualElem8)
			{
				// Sub-elements from IVisualElem8 are checked with the same member paths and
				// format, recursing to any depth.
				IVisualElemList subElements = ((IVisualElem8)elem).GetSubElements();
				if (subElements != null && subElements.Count > 0)
				{
					foreach (IVisualElem subVisuElem in subElements)
					{
						CheckTextIdInVisualElem(
							textList, 
							subVisuElem,
							stTextMember, 
							stTextIdMember, 
							stOutputFormat,
							stObjectName, 
							alProblems);
					}
				}
			}
		}

		#region private

		/// <summary>
		/// Component GUID used to create the flat element list in CheckTextIdsInVisualizations.
		/// </summary>
		public static readonly Guid FlatVisualElemList = new Guid("{E9944537-8140-42d4-AEA4-CE359EE646D6}");

		#endregion private
	}

	#endregion
}
