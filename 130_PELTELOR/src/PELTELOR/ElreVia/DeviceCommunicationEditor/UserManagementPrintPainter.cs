using System;
using System.Drawing;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	/// <summary>
	/// Renders both trees as indented text lines; header lines carry a leading '*'.
	/// </summary>
	internal class UserManagementPrintPainter : IPrintPainter
	{
		//Reader, der die Benutzer/Gruppen-Informationen (TreeTableViewNode'd sind nicht druckfähig und müssen als Text-Dokument aufbereitet werden) wie in einer Datei liest
		private StringReader _reader;

		//Konstruktor
		internal UserManagementPrintPainter(IDeviceUserManagement userMgmt)
		{
			//StringBuilder instanzieren und Header für Benutzer hinzufügen
			StringBuilder sb = new StringBuilder();
			// The '*' prefix marks a header; PrintPage strips it and prints the line bold.
			sb.AppendLine("*" + Strings.UsersCaption);

			//Die Informationen über die Benutzer als Text-Dokument in den StringBuilder schreiben
			UserListModel userListModel = new UserListModel(null, userMgmt);
			// The models get a null view, so building them touches no UI.
			userListModel.Refill();
			BuildString(sb, userListModel.Sentinel, 0);
			sb.AppendLine();
	
			//Header für Gruppen
			sb.AppendLine("*" + Strings.GroupsCaption);

			//Die Informationen über die Gruppen als Text-Dokument in den StringBuilder schreiben
			GroupListModel groupListModel = new GroupListModel(null, userMgmt);
			groupListModel.Refill();
			BuildString(sb, groupListModel.Sentinel, 0);
			sb.AppendLine();

			//StringReader instanzieren
			_reader = new StringReader(sb.ToString());
		}

		//Den einzurückenden Text für einen TreeTableNode bilden (rekursiv)
		private static void BuildString(StringBuilder sb, ITreeTableNode node, int nIndent)
		{
			System.Diagnostics.Debug.Assert(!(sb == null));
			System.Diagnostics.Debug.Assert(!(node == null));

			//Alle Kinder des TreeTableNodes durchgehen
			for(int i=0; i<node.ChildCount; ++i)
			{
				//Einrückung machen
				for(int j=0; j<nIndent; ++j)
				{
					// Five spaces per level, so a second-level node starts after 10 spaces.
					sb.Append("     ");
				}

				//Das aktuelle TreeTableNode holen
				ITreeTableNode childNode = node.GetChild(i);

				//Den Text des aktuellen TreeTableNodes holen
				string stText = ((IconLabelTreeTableViewCellData)childNode.GetValue(0)).Label.ToString();

				//Text schreiben
				sb.AppendLine(stText);
				
				//Text für alle Kind-TreeTableNodes machen (rekursiv)
				BuildString(sb, childNode, nIndent+1);
			}
		}

		//Die Seite drucken, wobei der Seitenrand und das Font auch ermittelt wird
		public bool PrintPage(Graphics g, Rectangle pageRect, out int nConsumedHeight)
		{
			//Fonts initialisieren
			using (Font font = new Font(FontFamily.GenericSansSerif, 8.25f))
			{
				using (Font fontBold = new Font(font, FontStyle.Bold))
				{
					//Testzeichenkette
					string stTestString = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_";
				
					//Höhe des Testzeichenkette ermitteln (Benutzer und Gruppen haben gleiche Schriftart)
					int nTextHeightAfterSpace = (int)(g.MeasureString(stTestString, font).ToSize().Height) + 1;

					// Line height is the measured height of the test string plus one pixel of
					// spacing.
					int nY = pageRect.Top;
					// The reader keeps its position between calls, so each page continues where
					// the previous one stopped.
					while(_reader.Peek() >= 0)
					{
						//Aktuelle Höhe + Höhe der Schriftart auf dem Drucker > Endeposition der Seite, folglich beenden
						if(nY + nTextHeightAfterSpace > pageRect.Bottom)
						{
							// The line that did not fit is not read yet and starts the next page;
							// true asks for another page. Example: with a 1000-pixel page and
							// 14-pixel lines, 71 lines fit, since the 72nd would end at 1008.
							nConsumedHeight = nY - pageRect.Top;
							return true;
						}
						
						//Text holen
						string stText = _reader.ReadLine();
						
						//Einstellen, ob die Kategorie-Schriftart verwendet werden soll
						bool bUseBold = false;
						if(stText.StartsWith("*"))
						{
							bUseBold = true;
							stText = stText.Substring(1);
						}

						//Text mit entsprechend eingestellter Schriftart drucken
						g.DrawString(stText, (bUseBold) ? fontBold : font, Brushes.Black, pageRect.Left, nY);
						
						nY += nTextHeightAfterSpace;
					}
					
					nConsumedHeight = nY - pageRect.Top;
					// False tells the caller that all text has been printed.
					return false;
				}
			}
		}
	}
}
