/*
 * Picks a concrete editor for each property-view cell, based on the row's IPropertyViewItem, and
 * delegates to it. BeginEdit resolves the item from the view node's PropertyNode. It chooses an
 * editor from the item's EditorFactory or, without one, from its PropertyViewType, stores it in
 * the static _editor field and delegates. AcceptEdit, the decimal-separator retry and the
 * position-offset methods then use that stored editor, so BeginEdit must run for a cell before
 * AcceptEdit reaches the matching editor. Because _editor is static, all users of this class share
 * one current editor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PropertyView
{
	public class GenericPropertyViewEditor : ITreeTableViewEditor2
	{
		#region Properties

		/// <summary>
		/// The shared editor instance.
		/// </summary>
        public static GenericPropertyViewEditor Control
		{
			get
			{
				return _control;
			}
		}

		#endregion

		#region Operations

		/// <summary>
		/// Starts the editing operation.
		/// </summary>
		/// <see cref="PELTELOR.ElreVia.Controls.Controls.ITreeTableViewEditor.BeginEdit"/>
		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			// Throws ArgumentNullException or ArgumentException when the node has no view, no
			// model node, or a model node that is not a PropertyNode.
			IPropertyViewItem propertyViewItem = GetPropertyItemFromNode(node);
			
			// Stored so that AcceptEdit and the offset methods later talk to the same editor. A
			// null result, such as a ColorFontView ArrayList tag with neither one nor two entries,
			// falls back to the plain text box.
			_editor = GetEditorFromPropertyItem(propertyViewItem);
			if (_editor == null)
			{
				_editor = TextBoxTreeTableViewEditor.TextBox;
			}
			return _editor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
			
		}


		/// <summary>
		/// Finishes the edit operation.
		/// </summary>
		/// <see cref="PELTELOR.ElreVia.Controls.Controls.ITreeTableViewEditor.AcceptEdit"/>
        public object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
		{
			if (_editor != null)
			{
				object obj = null;
				// The retry applies only when the inner exception is a FormatException and the
				// edit control itself is a TextBox; every other failure is rethrown.
				try
				{
					obj = _editor.AcceptEdit(node, control);
				}
				catch (Exception exc)
				{
					// Retry with the other decimal separator, so that both '.' and ',' are accepted.
					if (exc.InnerException != null && exc.InnerException is System.FormatException && control != null && control is TextBox)
					{
						TextBox textBox = (TextBox)control;
						string strInput = textBox.Text;
						if ((strInput != null && strInput.Length > 0) && (IsValidFloatingPointNumber(ref strInput)))
						{
							// Writes the swapped text back into the box before retrying, because
							// the delegate reads the box again: if "2,5" failed, the box now holds
							// "2.5". A failure of the retry propagates out of the catch block.
							textBox.Text = strInput;
							obj = _editor.AcceptEdit(node, control);
						}
						else
						{
							throw exc;
						}
					}
					else
					{
						throw exc;
					}	
				}
				return obj;
				
			}

			IPropertyViewItem propertyViewItem = GetPropertyItemFromNode(node);
			
			_editor = GetEditorFromPropertyItem(propertyViewItem);
			if (_editor == null)
			{
				_editor = TextBoxTreeTableViewEditor.TextBox;
			}
			return _editor.AcceptEdit(node, control);
		}

        /// <summary>
        /// Tries the input with ',' swapped for '.' and, if that fails, with '.' swapped for ','. Both parses
        /// use Single.Parse with the current culture. Returns true if either variant parsed, and
        /// stText holds the variant that did. Example: for "1,5", step one yields "1.5"; if
        /// that parses, it is kept and step two is skipped. Text
        /// without either separator returns false. Only FormatException is caught, so an
        /// OverflowException from Single.Parse escapes.
        /// </summary>
        private bool IsValidFloatingPointNumber(ref string stText)
        {
            bool bCommaCorrect = false, bPointCorrect = false;
            string stChanges = null;
            if (stText.IndexOf(',') >= 0)
            {
                stChanges = stText.Replace(',', '.');
                try
                {
                    Single.Parse(stChanges);
                    bCommaCorrect = true;
                    stText = stChanges;
                }
                catch (FormatException)
                {
                }
            }
            // Runs only when the first step did not parse, so it cannot undo the first.
            if (!bCommaCorrect && stText.IndexOf('.') >= 0)
            {
                stChanges = stText.Replace('.', ',');
                try
                {
                    Single.Parse(stChanges);
                    bPointCorrect = true;
                    stText = stChanges;
                }
                catch (FormatException)
                {
                }
            }
            if (!(bCommaCorrect) && !(bPointCorrect))
            {
                return false;
            }
            return true;
        }
		/// <summary>
		/// Determines whether a single click starts editing the cell.
		/// </summary>
		/// <param name="node">The <see cref="TreeTableViewNode"/> to edit.</param>
		/// <param name="nColumnIndex">The index of the column to edit.</param>
		/// <returns>Whether editing should be started.</returns>
		/// <see cref="PELTELOR.ElreVia.Controls.Controls.ITreeTableViewEditor.OneClickEdit"/>
		public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			IPropertyViewItem propertyViewItem = GetPropertyItemFromNode(node);
			
			ITreeTableViewEditor editor = null;
			// Mirrors the factory branch of GetEditorFromPropertyItem but keeps the wrapper local,
			// so asking about single-click editing never replaces the editor that AcceptEdit will
			// use.
			if (propertyViewItem.EditorFactory != null)
			{
				editor = new GenericPropertyViewEditorWrapper(propertyViewItem.EditorFactory.CreatePropertyViewEditor(propertyViewItem.EditorGuid));
				
				return editor.OneClickEdit(node, nColumnIndex);
			}
			
			editor = GetEditorFromPropertyItem(propertyViewItem);
			if (editor != null)
			{
				return editor.OneClickEdit(node, nColumnIndex);
			}

			// Reached only when no editor was found; then only check-box items start editing on a
			// single click.
			return (propertyViewItem.Type == PropertyViewType.CheckBox);
		}
		#endregion
		#region ITreeTableViewEditor2 Members

		public void SetPositionOffset(long lPositionOffset, Control control)
		{
			// Offsets are forwarded only when the current editor implements ITreeTableViewEditor2;
			// otherwise SetPositionOffset does nothing and GetPositionOffset returns 0.
			if (_editor != null && _editor is ITreeTableViewEditor2)
			{
				((ITreeTableViewEditor2)_editor).SetPositionOffset(lPositionOffset, control);
			}
		}

		public long GetPositionOffset(Control control)
		{
			if (_editor != null && _editor is ITreeTableViewEditor2)
			{
				return ((ITreeTableViewEditor2)_editor).GetPositionOffset(control);
			}
				
			return 0;
		}

		#endregion
		#region Methods
		/// <summary>
		/// Returns the associated <see cref="IPropertyViewItem"/> of <paramref name="node"/>.
		/// </summary>
		/// <param name="node">A <see cref="TreeTableViewNode"/>.</param>
		/// <returns>The <see cref="IPropertyViewItem"/> of <paramref name="node"/>.</returns>
		private IPropertyViewItem GetPropertyItemFromNode(TreeTableViewNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			ITreeTableNode modelNode = view.GetModelNode(node);
			
			if (modelNode == null)
				throw new ArgumentException("The node is not associated with a model node.");
			PropertyNode propertyNode = modelNode as PropertyNode;

			if (propertyNode == null)
				throw new ArgumentException("The model node is no property node.");

			// The cast throws InvalidCastException if the PropertyItem does not implement
			// IPropertyViewItem.
			return (IPropertyViewItem)propertyNode.PropertyItem;
		}
		
		/// <summary>
		/// Returns a default editor for the given type.
		/// </summary>
		private ITreeTableViewEditor GetEditorFromPropertyItem(IPropertyViewItem propertyViewItem)
		{
			ITreeTableViewEditor editor = null;
			// An editor factory on the item takes precedence over its Type. The factory's editor
			// for EditorGuid is wrapped in GenericPropertyViewEditorWrapper.
			if (propertyViewItem.EditorFactory != null)
			{
				editor = new GenericPropertyViewEditorWrapper(propertyViewItem.EditorFactory.CreatePropertyViewEditor(propertyViewItem.EditorGuid));
			}
			else
			{
				switch (propertyViewItem.Type)
				{
					case PropertyViewType.Expression:
						editor = ExpressionTextBoxTreeTableViewEditor.TextBox;
						break;

					#region Boolean

					case PropertyViewType.CheckBox:
						editor = CheckBoxTreeTableViewEditor.CheckBox;
						break;

                    #endregion
                    #region Color/Font

                    case PropertyViewType.ColorView:
                        object oTag = propertyViewItem.Tag;
                        // A jagged object array tag goes to the first constructor. Otherwise the
                        // editor starts without colors, and a non-null tag is cast to Color[],
                        // which throws if the tag has any other type.
                        object[][] colors = oTag as object[][];
                        if (colors != null)
                        {
                            editor = new ColorTreeTableViewEditor(colors, true);
                        }
                        else
                        {
                            editor = new ColorTreeTableViewEditor(false, false, true);
                            ((ColorTreeTableViewEditor)editor).Colors = null;
                            if (oTag == null)
                                break;
                            ((ColorTreeTableViewEditor)editor).Colors = (Color[])oTag;
                        }
                        break;

                    case PropertyViewType.ColorFontView:
                        // Named fonts come first. An ArrayList tag gives a target-font editor,
                        // with fonts from entry 0 and, for two entries, colors from entry 1; any
                        // other count leaves the editor null. Any other tag uses the shared
                        // ColorFontViewEditor.
                        IEnumerable<INamedFontDescription> namedFonts = propertyViewItem.Tag as IEnumerable<INamedFontDescription>;
                        if (namedFonts != null)
                        {
                            editor = new NamedFontEditor(namedFonts);
                        }
                        else if (propertyViewItem.Tag != null && propertyViewItem.Tag is ArrayList)
                        {
                            ArrayList targetFontTag = propertyViewItem.Tag as ArrayList;
                            if (targetFontTag.Count == 1)
                                editor = new TargetFontTreeTableViewEditor(targetFontTag[0] as IVisualTargetFonts, null);
                            else if (targetFontTag.Count == 2)
                                editor = new TargetFontTreeTableViewEditor(targetFontTag[0] as IVisualTargetFonts, targetFontTag[1] as Color[]);
                        }
                        else
                            editor = ColorFontViewEditor.ColorFontEditor;
                        break;
                    #endregion

					#region Lists

					case PropertyViewType.ComboBox:
						ArrayList arrayList = null;
						// The localized list is used when the wrapper provides one and it is
						// non-null; otherwise the wrapper's plain list is used.
						ILocalizablePropertyViewObjectWrapper localizedWrapper = propertyViewItem.ObjectWrapper as ILocalizablePropertyViewObjectWrapper;
						if (localizedWrapper != null)
						{
							arrayList = localizedWrapper.LocalizedArrayListObject;
						}
						if (arrayList == null)
						{
							arrayList = propertyViewItem.ObjectWrapper.ArrayListObject;
						}
						editor = new FixedChoiceTreeTableViewEditor(arrayList);
						break;
					case PropertyViewType.DynamicTextList:
						ArrayList dynamicTextLists = DynamicTextListProvider.GetDynamicTextLists();
						if (dynamicTextLists.Count > 0)
						{
							// Puts an empty string first among the choices. The insert goes into
							// the list object the provider returned; an empty provider list falls
							// back to free text.
							dynamicTextLists.Insert(0, string.Empty);
							editor = new StringChoiceTreeTableViewEditor(dynamicTextLists);
						}
						else
						{
							editor = TextBoxTreeTableViewEditor.TextBox;
						}
						break;
                    
					#endregion

					#region Language
					case PropertyViewType.LanguageMultiline:
						editor = MultiLineTextBoxTreeTableViewEditor.TextBox;
						break;

					#endregion

					#region Other
					case PropertyViewType.Gradient:
						editor = new GradientEditor();
						break;

					case PropertyViewType.SetValueRange:
						// A tag that is not a string gives a null conversion table.
						string conversionTable = propertyViewItem.Tag as string;
						editor = new SetValueRangeTextBoxTreeTableViewEditor(conversionTable);
						break;

					case PropertyViewType.DynamicImagePool:
						ArrayList dynamicImagePools = DynamicImagePoolListProvider.GetDynamicImagePools();
						if (dynamicImagePools.Count > 0)
						{
							// Same pattern as the text lists: an empty first choice, or free text
							// when no pools exist.
							dynamicImagePools.Insert(0, string.Empty);
							editor = new StringChoiceTreeTableViewEditor(dynamicImagePools);
						}
						else
						{
							editor = TextBoxTreeTableViewEditor.TextBox;
						}
						break;
						
					case PropertyViewType.AccessRights:
						Guid guidParent = Guid.Empty;
						// Without an IUserManagementTag the editor gets Guid.Empty as its owner.
						if (propertyViewItem.Tag != null && propertyViewItem.Tag is IUserManagementTag)
						{
							IUserManagementTag tagObject = propertyViewItem.Tag as IUserManagementTag;
							guidParent = tagObject.OwnerGuid;
						}
						editor = new AccessRightsEditor(guidParent);
						break;

					case PropertyViewType.DropDownEditable:
						// The tag is read as "count" or "count;maxLength": "5;20" gives 5 items
						// and max length "20". Three or more parts leave count 0 and an empty max
						// length. A non-numeric count makes Convert.ToInt16 throw, and a null Tag
						// throws NullReferenceException.
						string tag = (propertyViewItem.Tag).ToString();
						string[] tagsArray = tag.Split(';');
						short shNrOfItems = 0;
						string stMaxLength = string.Empty;

                        if (tagsArray.Length == 1)
                        {
                            shNrOfItems = Convert.ToInt16(tagsArray[0]);
                        }
                        else if (tagsArray.Length == 2)
                        {
                            shNrOfItems = Convert.ToInt16(tagsArray[0]);
                            stMaxLength = tagsArray[1];
                        }
                        editor = new DropDownEditableTreeTableViewEditor(shNrOfItems, stMaxLength);
						break;

					case PropertyViewType.Folder:
					case PropertyViewType.Read:
					case PropertyViewType.ReadExpression:
					default:
						editor = TextBoxTreeTableViewEditor.TextBox;
						break;
					#endregion
				}
			}
			
			return editor;
		}
		
		#endregion
		#region Data Members
		
		/// <summary>
		/// Starts as the text-box editor and is reassigned on every BeginEdit.
		/// </summary>
		private static ITreeTableViewEditor _editor = TextBoxTreeTableViewEditor.TextBox;
		
		/// <summary>
		/// The shared instance.
		/// </summary>
        private static readonly GenericPropertyViewEditor _control = new GenericPropertyViewEditor();
		
		#endregion
	}
}
