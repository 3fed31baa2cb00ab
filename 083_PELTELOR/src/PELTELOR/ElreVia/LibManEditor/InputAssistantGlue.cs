/*
 * Connects Windows Forms controls to the single-line IEC text editor and the input assistant.
 * ReplaceControlsWithSingleLineIecTextEditor swaps a placeholder control for an editor in the same
 * place and with the same look. It can also wire a button whose click opens the input assistant,
 * and the editor reaches that click handler through the button's Tag.
 * GeneralIntellisenseCallbackHelper fills the icon, text and description arrays for an
 * intellisense callback. For an empty path it uses the expression categories; otherwise it uses
 * the subelements of the access path. EnableIecTextEditor switches the editor's enabled state and
 * background colour together.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.Controls;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// This GUID is used by OnButtonClick to create the input assistant service.
	/// </summary>
	internal abstract class InputAssistantGuids
	{
		/// <summary> guid of component Input Assistant Service </summary>		
		public static readonly Guid Service = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
	}

	/// <summary>
	/// Some utilites used by projectproperty-pages that use text editors/input assistant
	/// </summary>
	internal abstract class InputAssistantUtilities
	{
		public static ISingleLineIECTextEditor ReplaceControlsWithSingleLineIecTextEditor(Control controlToReplaceWithTextEd, Button btnToAttachInputAssistant, IInputAssistantCategory[] categories, IntelliSenseItemsCallback intelliSenseCallback)
		{
            if (controlToReplaceWithTextEd == null) 
                throw new ArgumentNullException("controlToReplaceWithTextEd");
            if(intelliSenseCallback == null)
                throw new ArgumentNullException("intelliSenseCallback");

			if (controlToReplaceWithTextEd.Tag != null)
				throw new ArgumentException("The tag of a control to be used with ReplaceControlsWithSingleLineIecTextEditor must be null", "controlToReplaceWithTextEd");

			ISingleLineIECTextEditor syntaxCalcTextEd = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);

			syntaxCalcTextEd.InputAssistantCategories = categories;
            // Copying bounds, text, font and colours makes the editor take the placeholder's exact
            // place and appearance.
            syntaxCalcTextEd.Bounds = controlToReplaceWithTextEd.Bounds;
			syntaxCalcTextEd.Text = controlToReplaceWithTextEd.Text;
            syntaxCalcTextEd.Font = controlToReplaceWithTextEd.Font;
            syntaxCalcTextEd.ForeColor = controlToReplaceWithTextEd.ForeColor;
            syntaxCalcTextEd.BackColor = controlToReplaceWithTextEd.BackColor;
            
			syntaxCalcTextEd.SetIntelliSenseItemsCallback(intelliSenseCallback);

			if (btnToAttachInputAssistant != null)
			{
				btnToAttachInputAssistant.FlatStyle = FlatStyle.Standard; // if the button has FlatStyle.Flat, no input is delivered
				btnToAttachInputAssistant.Text = "...";
				btnToAttachInputAssistant.Click += new EventHandler(OnButtonClick);
				// OnButtonClick is shared by every wired button and finds its editor only through
				// this Tag. Without the Tag, the click does nothing.
				btnToAttachInputAssistant.Tag = syntaxCalcTextEd;
			}

			// The editor joins the placeholder's parent before the placeholder is removed, so the
			// placeholder must already have a parent.
			controlToReplaceWithTextEd.Parent.Controls.Add(syntaxCalcTextEd.Control);
			controlToReplaceWithTextEd.Parent.Controls.Remove(controlToReplaceWithTextEd);
			return syntaxCalcTextEd;
		}

		/// <summary>
		/// Helper function for the intellisense callback of parameter
		/// and return value (IEC text editor controls)
		/// </summary>
		public static void GeneralIntellisenseCallbackHelper(string stAccessPath, out System.Drawing.Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate, int nProjectHandle, Guid gdObject)
		{
			// All outputs start as null or false. A non-empty path whose lookup returns null
			// therefore yields null arrays, and keywords are never requested.
			icons = null;
			texts = null;
			descriptions = null;
			bIncludeKeywordsIfAppropriate = false;

			if (stAccessPath == null || stAccessPath.Trim().Length == 0)
			{
				// when the user hits CTRL+Space into an empty or blank access path, show the expression categories

				LDictionary<string, IInputAssistantItem> names = new LDictionary<string, IInputAssistantItem>();

				IInputAssistantCategory[] inputAssistantCategories = CommonInputAssistantCategories.ExpressionCategories;

				foreach (IInputAssistantCategory category in inputAssistantCategories)
				{
					IInputAssistantItem[] items = category.GetItems(false, nProjectHandle, gdObject);

					if (items == null)
						continue;
					
					foreach (IInputAssistantItem item in items)
					{
						if (!item.Selectable)
							continue;

						// Only the part before the first dot is kept, so "Lib.Fb.Method" becomes
						// "Lib". Items sharing that prefix collapse into one entry, and the last
						// one seen supplies the icon.
						int dotIndex = item.QualifiedName.IndexOf('.');

						string name = (dotIndex < 0) ? item.QualifiedName : item.QualifiedName.Substring(0, dotIndex);

						names[name] = item;
					}
				}

				// The arrays are sized to the number of distinct names, not the number of items
				// read.
				int count = names.Count;
				int i = 0;

				icons = new Icon[count];
				texts = new string[count];
				descriptions = new string[count];

				foreach (KeyValuePair<string, IInputAssistantItem> entry in names)
				{
					string name = entry.Key;
					IInputAssistantItem item = entry.Value;

					// The icon is null whenever the item's icon is not a System.Drawing.Icon.
					icons[i] = item.Icon as System.Drawing.Icon;
					texts[i] = name;
					descriptions[i] = string.Empty; // we don't have a summary of the element

					i++;
				}
			}
			else
			{
				IPreCompileContext pcc = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);

				bool bDum;

				// The extra out flag from the lookup is not used.
				IIdentifierInfo[] list = pcc.FindSubelements(gdObject, stAccessPath, FindSubelementsFlags.Implicit | FindSubelementsFlags.ExcludeOnlyOOPlaceholder | FindSubelementsFlags.IncludeBaseInterfaces, out bDum);

				if (list != null)
				{
					icons = new Icon[list.Length];
					texts = new string[list.Length];
					descriptions = new string[list.Length];

					for (int i = 0; i < list.Length; i++)
					{
						icons[i] = null; // we don't have an icon
						texts[i] = list[i].Name;
						descriptions[i] = string.Empty; // we don't have a summary of the element
					}
				}
			}
		}
		
		/// <summary>
		/// Enables or disables the passed syntax calc text editor
		/// </summary>
		/// <param name="bEnable">true: editor will be enabled, false: editor will be disabled</param>
		/// <param name="editor">text editor</param>
		public static void EnableIecTextEditor(bool bEnable, ISingleLineIECTextEditor editor)
		{
			if(editor == null)
			{
				throw new ArgumentNullException("editor");
			}
			editor.Control.Enabled = bEnable;
			if(bEnable)
			{
				editor.BackColor = SystemColors.Window;
			}
			else
			{
				// Disabling also greys the background and clears the selection to position 0 with
				// length 0.
				editor.BackColor = SystemColors.Control;
				// deselect current selection
				editor.Select(0,0);
			}
		}

		static void OnButtonClick(object sender, EventArgs e)
		{
			ISingleLineIECTextEditor syntaxCalcTextEd = ((Control)sender).Tag as ISingleLineIECTextEditor;
			
			if (syntaxCalcTextEd == null)
				return;
			
			// Without a primary project there is no project handle to pass, so no assistant opens.
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return;

			IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);

			Debug.Assert(service != null);

			string stInsert = service.Invoke(CommonInputAssistantCategories.ExpressionCategories, null, null, null, null, null, SystemInstances.Engine.Projects.PrimaryProject.Handle, Guid.Empty, (Control)sender);

			if (stInsert != null)
			{
				// With no selection, the text is appended at the end whatever the caret position,
				// and the caret moves to the end. For example, "a+" plus "b" gives "a+b" with the
				// caret at 3.
				if (syntaxCalcTextEd.SelectionLength == 0)
				{
					syntaxCalcTextEd.Text = syntaxCalcTextEd.Text + stInsert;
					syntaxCalcTextEd.Select(syntaxCalcTextEd.Text.Length, 0);
				}
				else
				{
					int nSelectionStart = syntaxCalcTextEd.SelectionStart;
					// A selection is replaced and the inserted text stays selected. For example,
					// "x := y" with "y" selected (start 5, length 1) and "z" inserted gives "x :=
					// z" with (5, 1) selected.
					syntaxCalcTextEd.Text = syntaxCalcTextEd.Text.Substring(0, syntaxCalcTextEd.SelectionStart) + stInsert + syntaxCalcTextEd.Text.Substring(syntaxCalcTextEd.SelectionStart + syntaxCalcTextEd.SelectionLength);
					syntaxCalcTextEd.Select(nSelectionStart, stInsert.Length);
				}
			}

			// Focus returns to the editor even when the assistant was cancelled and nothing was
			// inserted.
			syntaxCalcTextEd.Control.Focus();
		}
	}

}
