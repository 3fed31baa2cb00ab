/*
 * Provides a property-grid cell editor for image references. The editor is a panel holding a text
 * box and a "..." button: typing letters pops up a completion list of image IDs, and the button
 * opens an input-assistant dialog that lists image pools as categories. Both paths ask an
 * image-pool searcher for pools in search order and prefix each pool name with its project's
 * namespace. Names in the project's own global pool are shortened to bare IDs. The completion list
 * is built once per editor and cached, while the key handler keeps the typed token in fields until
 * the popup raises Done. A factory hands out one editor instance built with a "<default>" list
 * item, which compares ahead of every other item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualElem.InputAssistant;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.VisualObject;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// The editor keeps the project handle and object guid it was built for, and passes them to
    /// every searcher, cache and service call; an instance made with the parameterless constructor
    /// needs Initialize before any of those calls.
    /// </summary>
    [TypeGuid("{1BA3A6F6-3831-4FEA-8B62-1610BA6FB0C2}")]
    public class InputAssistantImagePoolTreeTableViewEditor : IPropertyViewEditor3, IPropertyViewEditor2, IPropertyViewEditor, IInputAssistantTarget, IImagePoolInputAssistantHelper
    {
        /// <summary>
        /// Component id passed to ComponentManager to create the image-pool searcher in
        /// FillIntellisense and HandleInputAssistantDialog.
        /// </summary>
        public static readonly Guid ImagePoolSearcher = new Guid("{9FA073FA-1519-4c3e-9695-624712FC4C88}");

        private Guid _gdObject;
        private int _nProjectHandle;
        /// <summary>
        /// Text box of the most recent BeginEdit; the key handler, popup placement and Done handler
        /// all act on this one field.
        /// </summary>
        private TextBox _textBox;
        private IntelliSenseView _intellisense;
        /// <summary>
        /// Lazily built set of completion texts (keys only, values are null); once filled it is
        /// never rebuilt for this instance.
        /// </summary>
        private Hashtable _htIntellisense;
        private Icon _ImagePoolIcon;
        private string _stStandardTextFile = string.Empty;
        /// <summary>
        /// Caret index the popup was opened at, or -1 while no popup is open.
        /// </summary>
        private int _intellisensePosition = -1;
        /// <summary>
        /// Absolute character index where the current token starts in the text box, or -1 after the
        /// popup closes.
        /// </summary>
        private int _nStartIndex = -1;
        /// <summary>
        /// Text typed since the popup opened; each accepted keystroke appends or prepends to it.
        /// </summary>
        private string _stIntellisenseToken = string.Empty;

        public InputAssistantImagePoolTreeTableViewEditor()
        {
        }

        public InputAssistantImagePoolTreeTableViewEditor(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _gdObject = objectGuid;
            // Same setup as Initialize, for callers that know the project and object at
            // construction time.
            _ImagePoolIcon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ImagePoolSmall.ico");
        }

        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (nodeDescription == null)
            {
                throw new ArgumentNullException("nodeDescription");
            }
            object value = nodeDescription.Value;

            // The panel is the control handed back to the grid, and later calls find the text box
            // as its first child (Controls[0]), so the text box must be added before the button.
            Panel panel = new Panel();
            panel.Bounds = nodeDescription.Bounds;
            panel.GotFocus += new EventHandler(OnPanelGotFocus);

            Button button = new Button();
            button.FlatStyle = FlatStyle.Standard;
            button.Text = "...";
            // The button is 24 px wide on the right edge and the text box fills the rest; for a
            // 200 px cell the button sits at x 176 and the text box is 176 px wide.
            button.Size = new Size(24, panel.Bounds.Height);
            button.Location = new Point(panel.Bounds.Width - button.Size.Width, 0);
            button.Font = nodeDescription.Font;
            button.Click += new EventHandler(OnButtonClick);

            TextBox textBox = new TextBox();
            textBox.BackColor = nodeDescription.BackColor;
            textBox.BorderStyle = BorderStyle.FixedSingle;
            textBox.Bounds = new Rectangle(0, 0, panel.Bounds.Width - button.Bounds.Width, panel.Bounds.Height);
            textBox.Font = nodeDescription.Font;
            textBox.ForeColor = nodeDescription.ForeColor;
            textBox.Multiline = false;
            textBox.ScrollBars = ScrollBars.Horizontal;
            // A zero cImmediate means editing began without a keystroke, so the current value is
            // shown and fully selected; otherwise the typed character replaces the text and the
            // caret goes after it.
            if (cImmediate == 0)
            {
                textBox.Text = value != null ? value.ToString() : string.Empty;
            }
            else
            {
                textBox.Text = cImmediate.ToString();
            }
            textBox.TextAlign = nodeDescription.Alignment;
            // The text box Tag records the original value's type, or null when the cell had no
            // value.
            textBox.Tag = value != null ? value.GetType() : null;
            if (cImmediate == 0)
            {
                textBox.SelectAll();
            }
            else
            {
                textBox.Select(1, 0);
            }

            // Each BeginEdit replaces the shared text box and hooks the completion key handler
            // onto the new one.
            _textBox = textBox;
            _textBox.KeyPress += new KeyPressEventHandler(_textBox_KeyPress);

            // The panel Tag carries the original value and is overwritten by a dialog result; the
            // button Tag points back to the panel so PerformButtonClick can reach both.
            panel.Tag = value;
            button.Tag = panel;
            panel.Controls.Add(_textBox);
            panel.Controls.Add(button);
            return panel;
        }

        /// <summary>
        /// The edited text is returned only when the panel Tag is a string, which is the case when
        /// the original value was a string or a dialog result was stored; otherwise the result is
        /// null.
        /// </summary>
        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            string stValue = control.Tag as string;
            TextBox textBox = control.Controls[0] as TextBox;
            if (stValue != null && textBox != null)
            {
                return textBox.Text;
            }
            return null;
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Unpacks a selection start and length from one long through ControlPositionHelper and
        /// applies it to the text box; GetPositionOffset packs the same pair the other way.
        /// </summary>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            TextBox textBox = control.Controls[0] as TextBox;
            int nStart = 0;
            int nLength = 0;
            ControlPositionHelper.SplitPosition(lPositionOffset, out nStart, out nLength);
            if (textBox != null)
            {
                textBox.Select(nStart, nLength);
            }
        }

        public long GetPositionOffset(Control control)
        {
            TextBox textBox = control.Controls[0] as TextBox;
            int nStart = 0;
            int nLength = 0;
            if (textBox != null)
            {
                nStart = textBox.SelectionStart;
                nLength = textBox.SelectionLength;
            }
            return ControlPositionHelper.CombinePosition(nStart, nLength);
        }

        /// <summary>
        /// Focus that lands on the panel is passed on to its text box so typing goes straight into
        /// the text.
        /// </summary>
        private void OnPanelGotFocus(object sender, EventArgs e)
        {
            TextBox textBox = ((Control)sender).Controls[0] as TextBox;
            if (textBox != null)
            {
                textBox.Focus();
            }
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            // The button is passed as both the dialog owner and the control, because
            // PerformButtonClick reads the panel from the button's Tag.
            PerformButtonClick(sender as Control, sender as Control);
        }

        private void EditorIntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            // Forwards to the shared input-assistant helper for this editor's project and object,
            // with the last flag set to false.
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdObject, false);
        }

        /// <summary>
        /// All the argument formatters below return null.
        /// </summary>
        public IInputAssistantArgumentsFormatter FunctionBlockArgumentsFormatter
        {
            get { return null; }
        }

        public IInputAssistantCategory[] GetInputAssistantCategories()
        {
            // Categories are the common expression categories for this editor's project and
            // object.
            return CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(_nProjectHandle, _gdObject);
        }

        public void InputAssistantCompleted(string stText)
        {
        }

        public IInputAssistantArgumentsFormatter ActionArgumentsFormatter
        {
            get { return null; }
        }

        public IInputAssistantArgumentsFormatter ProgramArgumentsFormatter
        {
            get { return null; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public IInputAssistantArgumentsFormatter MethodArgumentsFormatter
        {
            get { return null; }
        }

        public IInputAssistantArgumentsFormatter FunctionArgumentsFormatter
        {
            get { return null; }
        }

        /// <summary>
        /// Builds the completion set on the first call only. Pools are qualified by namespace: with
        /// namespace "lib", pool "Images" and ID "Logo" the entry is "lib.Images.Logo". When the
        /// pool's name equals the global pool name found below, the entry is just "Logo". Empty IDs
        /// are skipped, and repeated entries are added once.
        /// </summary>
        public void FillIntellisense()
        {
            if (_htIntellisense != null)
            {
                return;
            }
            _htIntellisense = new Hashtable();

            IImagePoolSearcher2 searcher = (IImagePoolSearcher2)ComponentManager.Singleton.CreateInstance(ImagePoolSearcher);
            searcher.Initialize(_nProjectHandle, _gdObject, false);
            searcher.LookInGlobalImagePool = true;
            searcher.LookInLibraries = true;
            IMetaObjectStub[] stubs = searcher.GetImagePoolStubsInSearchOrder();

            string stGlobalPoolName = string.Empty;
            // The global pool name is taken only from the first stub in search order, and only if
            // that pool is a global image pool in this editor's own project; otherwise it stays
            // empty.
            if (stubs.Length > 0)
            {
                IMetaObject firstPool = SystemInstances.ObjectMgr.GetObjectToRead(stubs[0].ProjectHandle, stubs[0].ObjectGuid);
                if (firstPool != null && firstPool.Object is IGlobalImagePoolObject && firstPool.ProjectHandle == _nProjectHandle)
                {
                    stGlobalPoolName = firstPool.Name;
                }
            }

            // Maps a project id to the namespace prefix used for that project's pools within this
            // application.
            Dictionary<string, string> namespaces = NamespacesCache.GetNamespacesTable(Utilities.GetApplicationGuid(_nProjectHandle, _gdObject));

            bool bTargetVisuLight = false;
            ITargetVisuLight targetVisuLight = Utilities.TargetVisuLight;
            if (targetVisuLight != null)
            {
                targetVisuLight.Initialize(_nProjectHandle, _gdObject);
                bTargetVisuLight = targetVisuLight.IsTargetVisuLight();
            }

            Hashtable htNames = new Hashtable();
            foreach (IMetaObjectStub stub in stubs)
            {
                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(stub.ProjectHandle);
                string stPoolName = stub.Name;
                string stNamespace = string.Empty;
                if (namespaces.TryGetValue(project.Id, out stNamespace))
                {
                    stPoolName = stNamespace + "." + stPoolName;
                }
                // For a light visualization target, style pools (any name containing
                // "__visualizationstyle", compared in lower case) and stubs with no parent object
                // are left out.
                if (bTargetVisuLight && (stPoolName.ToLowerInvariant().Contains("__visualizationstyle") || stub.ParentObjectGuid == Guid.Empty))
                {
                    continue;
                }
                if (htNames.ContainsKey(stPoolName))
                {
                    continue;
                }
                IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
                // Stubs whose object is not an image pool add nothing.
                IImagePoolObject imagePool = metaObject.Object as IImagePoolObject;
                if (imagePool != null)
                {
                    for (int i = 0; i < imagePool.Count; i++)
                    {
                        string stId = imagePool[i].ID;
                        string stEntry = stPoolName + "." + stId;
                        if (stPoolName.Equals(stGlobalPoolName))
                        {
                            stEntry = stId;
                        }
                        if (!string.IsNullOrEmpty(stId) && !_htIntellisense.ContainsKey(stEntry))
                        {
                            _htIntellisense.Add(stEntry, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the input-assistant dialog with one category per pool and returns the chosen text.
        /// It returns null when objectValue is null or there is no primary project.
        /// </summary>
        private string HandleInputAssistantDialog(IWin32Window owner, Control control, string objectValue)
        {
            int nDefaultProjectHandle = 0;
            Guid defaultObjectGuid = Guid.Empty;
            Image defaultImage = null;
            IImagePoolItem3 defaultItem = null;

            if (objectValue == null)
            {
                return null;
            }
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
            {
                return null;
            }

            IImagePoolSearcher2 searcher = (IImagePoolSearcher2)ComponentManager.Singleton.CreateInstance(ImagePoolSearcher);
            searcher.Initialize(_nProjectHandle, _gdObject, false);
            searcher.LookInGlobalImagePool = true;
            searcher.LookInLibraries = true;
            IMetaObjectStub[] stubs = searcher.GetImagePoolStubsInSearchOrder();

            string stGlobalPoolName = string.Empty;
            if (stubs.Length > 0)
            {
                IMetaObject firstPool = SystemInstances.ObjectMgr.GetObjectToRead(stubs[0].ProjectHandle, stubs[0].ObjectGuid);
                if (firstPool != null && firstPool.Object is IGlobalImagePoolObject && firstPool.ProjectHandle == _nProjectHandle)
                {
                    stGlobalPoolName = firstPool.Name;
                }
            }

            Dictionary<string, string> namespaces = NamespacesCache.GetNamespacesTable(Utilities.GetApplicationGuid(_nProjectHandle, _gdObject));
            IInputAssistantService service = (IInputAssistantService)ComponentManager.Singleton.CreateInstance(InputAssistantGuids.Service);
            List<IInputAssistantCategory> categories = new List<IInputAssistantCategory>();

            bool bTargetVisuLight = false;
            ITargetVisuLight targetVisuLight = Utilities.TargetVisuLight;
            if (targetVisuLight != null)
            {
                targetVisuLight.Initialize(_nProjectHandle, _gdObject);
                bTargetVisuLight = targetVisuLight.IsTargetVisuLight();
            }

            Hashtable htNames = new Hashtable();
            foreach (IMetaObjectStub stub in stubs)
            {
                IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(stub.ProjectHandle);
                string stPoolName = stub.Name;
                string stNamespace = string.Empty;
                if (namespaces.TryGetValue(project.Id, out stNamespace))
                {
                    stPoolName = stNamespace + "." + stPoolName;
                }
                // Style pools from projects other than the primary one are left out of the dialog.
                // FillIntellisense has no such test.
                if (stPoolName.ToLowerInvariant().EndsWith("__visualizationstyle") && stub.ProjectHandle != SystemInstances.Engine.Projects.PrimaryProject.Handle)
                {
                    continue;
                }
                if (bTargetVisuLight && (stPoolName.ToLowerInvariant().Contains("__visualizationstyle") || stub.ParentObjectGuid == Guid.Empty))
                {
                    continue;
                }
                // Pool names are made unique through htNames, so the first stub in search order
                // wins for each name.
                if (htNames.ContainsKey(stPoolName))
                {
                    continue;
                }
                categories.Add(new AvailableImagePoolsInputAssistantCategory(stub.ProjectHandle, stub.ObjectGuid, stPoolName));
                htNames.Add(stPoolName, "");
                // Only a pool whose qualified name is exactly "__VisualizationStyle"
                // (case-sensitive, with no namespace prefix) supplies the default image. The base
                // hook returns nulls, so the "Default" category appears only when a subclass
                // supplies both values.
                if (stPoolName.Equals("__VisualizationStyle"))
                {
                    nDefaultProjectHandle = stub.ProjectHandle;
                    defaultObjectGuid = stub.ObjectGuid;
                    GetDefaultImageForDefaultCategory(nDefaultProjectHandle, defaultObjectGuid, out defaultImage, out defaultItem);
                }
            }

            if (defaultImage != null && defaultItem != null)
            {
                // When the default category is added, it goes to the front of the list.
                categories.Insert(0, new DefaultImagePoolInputAssistantCategory(nDefaultProjectHandle, defaultObjectGuid, "Default", defaultImage, defaultItem));
            }

            string stResult = service.Invoke(categories.ToArray(), null, null, null, null, null, _nProjectHandle, _gdObject, owner);
            // Strips the global pool prefix, so "Pool.Icon1" becomes "Icon1" and matches the bare
            // IDs in the completion list. When no global pool was found the prefix is just ".", so
            // only results that begin with a dot are trimmed.
            if (stResult != null && stResult.StartsWith(stGlobalPoolName + "."))
            {
                stResult = stResult.Substring(stResult.IndexOf(".") + 1);
            }
            return stResult;
        }

        /// <summary>
        /// Expects a control whose Tag is the editor panel, such as the "..." button. If the panel
        /// Tag is not a string, the dialog returns null at once and the text is left as it was.
        /// </summary>
        public Control PerformButtonClick(IWin32Window owner, Control control)
        {
            if (control == null)
            {
                return null;
            }
            Panel panel = control.Tag as Panel;
            TextBox textBox = panel.Controls[0] as TextBox;
            string stValue = panel.Tag as string;
            string stResult = HandleInputAssistantDialog(owner, control, stValue);
            if (stResult != null)
            {
                // A dialog result replaces the text, selects all of it and becomes the panel Tag,
                // so AcceptEdit then returns the text.
                textBox.Text = stResult;
                textBox.Select(0, textBox.Text.Length);
                panel.Tag = stResult;
            }
            textBox.Focus();
            // Returns null on every path; the text box keeps focus instead.
            return null;
        }

        /// <summary>
        /// Hook for subclasses to supply the image and item for the "Default" category; the base
        /// gives null for both, which hides that category.
        /// </summary>
        protected virtual void GetDefaultImageForDefaultCategory(int projectHandleForDefault, Guid objectGuidForDefault, out Image defaultImage, out IImagePoolItem3 defaultItem)
        {
            defaultImage = null;
            defaultItem = null;
        }

        public bool IsTextEditable(Control control)
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string unless the panel's first child is a TextBox.
        /// </summary>
        public string ConvertToString(Control control)
        {
            Panel panel = control as Panel;
            TextBox editor = panel != null && panel.Controls.Count > 0 ? panel.Controls[0] as TextBox : null;
            if (editor == null)
            {
                return string.Empty;
            }
            return editor.Text;
        }

        /// <summary>
        /// Does nothing when the control is not a panel whose first child is a text box.
        /// </summary>
        public void ConvertFromString(string stText, Control control)
        {
            Panel panel = control as Panel;
            TextBox editor = panel != null && panel.Controls.Count > 0 ? panel.Controls[0] as TextBox : null;
            if (editor != null)
            {
                editor.Text = stText;
            }
        }

        /// <summary>
        /// Splits the line on single spaces and returns the token whose span contains nIndex,
        /// counting the position just after a token's last character as part of it. For "ab cd" and
        /// nIndex 4, the first token spans 0 to 2 and is passed over; at the end nTokenStart is 3
        /// and the length is 2, so "cd" is returned with nStartIndex 3. An index of 2 would return
        /// "ab".
        /// </summary>
        private string FindToken(string stLine, int nIndex, out int nStartIndex)
        {
            int nTokenStart = 0;
            int nTokenLength = 0;
            for (int i = 0; i < stLine.Length; i++)
            {
                if (stLine[i] == ' ')
                {
                    nStartIndex = nTokenStart;
                    if (nTokenStart <= nIndex && nTokenLength + nTokenStart >= nIndex)
                    {
                        return stLine.Substring(nTokenStart, nTokenLength);
                    }
                    nTokenStart = i + 1;
                    nTokenLength = 0;
                }
                else
                {
                    nTokenLength++;
                }
            }
            // nStartIndex is set on every path, and it holds the last token's start even when an
            // empty string is returned.
            nStartIndex = nTokenStart;
            if (nTokenStart <= nIndex && nTokenLength + nTokenStart >= nIndex)
            {
                return stLine.Substring(nTokenStart, nTokenLength);
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces any open popup with a new one anchored 15 px below the character at nPosition.
        /// The width is the smaller of nMaxWidth and the active view's screen x origin; a view at x
        /// 300 with a maximum of 800 gives 300. The result is false on every path, so callers test
        /// _intellisense to see whether a popup opened.
        /// </summary>
        private bool OpenIntelliSense(int nPosition, IntelliSenseItem[] isits, int nMaxWidth)
        {
            try
            {
                if (_intellisense != null)
                {
                    _intellisense.Close(true);
                }
                _intellisense = new IntelliSenseView();
                _intellisensePosition = nPosition;
                _intellisense.Initialize(_textBox, isits);
                Point location = _textBox.GetPositionFromCharIndex(nPosition);
                location.Y += 15;
                Control activeControl = SystemInstances.Engine.Frame.ActiveView.Control;
                Point screenOrigin = activeControl.PointToScreen(new Point(0, 0));
                int nWidth = Math.Min(screenOrigin.X, nMaxWidth);
                _intellisense.Show(location, nWidth);
                // Done is hooked after Show; OnIntelliSenseDone unhooks it and clears the popup
                // state.
                _intellisense.Done += new IntelliSenseEventHandler(OnIntelliSenseDone);
            }
            catch
            {
                _intellisense = null;
                _intellisensePosition = -1;
            }
            return false;
        }

        /// <summary>
        /// A non-empty selection replaces the whole text and is selected, not spliced in at the
        /// token. All three tracking fields are then reset so the next accepted key opens a fresh
        /// popup.
        /// </summary>
        private void OnIntelliSenseDone(object sender, IntelliSenseEventArgs e)
        {
            try
            {
                Debug.Assert(_intellisense != null);
                if (_intellisense == null)
                {
                    return;
                }
                _intellisense.Done -= new IntelliSenseEventHandler(OnIntelliSenseDone);
                if (e.SelectedItem != null && !string.IsNullOrEmpty(e.SelectedItem.MainText))
                {
                    _textBox.Text = e.SelectedItem.MainText;
                    _textBox.Select(0, e.SelectedItem.MainText.Length);
                }
                _intellisense = null;
                _intellisensePosition = -1;
                _nStartIndex = -1;
            }
            catch (Exception)
            {
                _intellisense = null;
                _intellisensePosition = -1;
                _nStartIndex = -1;
            }
        }

        /// <summary>
        /// Ignores the access path and the project arguments and lists every cached entry, in
        /// hashtable order, each with the image-pool icon and an empty description.
        /// </summary>
        public void TextIntellisenseCallbackHelper(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate, int nProjectHandle, Guid gdObject)
        {
            bIncludeKeywordsIfAppropriate = false;
            icons = null;
            texts = null;
            descriptions = null;
            FillIntellisense();
            int nCount = _htIntellisense.Count;
            int nIndex = 0;
            icons = new Icon[nCount];
            texts = new string[nCount];
            descriptions = new string[nCount];
            foreach (DictionaryEntry entry in _htIntellisense)
            {
                icons[nIndex] = _ImagePoolIcon;
                texts[nIndex] = (string)entry.Key;
                descriptions[nIndex] = string.Empty;
                nIndex++;
            }
        }

        /// <summary>
        /// Letters, digits, underscore and space either open the popup or extend the current token;
        /// any other key closes an open popup.
        /// </summary>
        private void _textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            char ch = e.KeyChar;
            if (char.IsLetterOrDigit(ch) || ch == '_' || ch == ' ')
            {
                if (_intellisense == null)
                {
                    Icon[] icons;
                    string[] texts;
                    string[] descriptions;
                    bool bIncludeKeywords;
                    int nSelectionStart = _textBox.SelectionStart;
                    // KeyPress is raised before the character is inserted, so the token is built
                    // below by adding ch by hand.
                    int nLineStart = _textBox.GetFirstCharIndexOfCurrentLine();
                    int nLine = _textBox.GetLineFromCharIndex(nSelectionStart);
                    // A space opens the popup only when the caret is at the start of the current
                    // line.
                    if (ch == ' ' && nLineStart - nSelectionStart != 0)
                    {
                        return;
                    }
                    TextIntellisenseCallbackHelper(_stIntellisenseToken, out icons, out texts, out descriptions, out bIncludeKeywords, _nProjectHandle, _gdObject);

                    IntelliSenseItem[] items = null;
                    if (AdditionalDefaultEntry())
                    {
                        // When a subclass asks for a default entry, one extra slot at the end
                        // holds GetDefaultIntelliSenseItem.
                        items = new IntelliSenseItem[icons.Length + 1];
                    }
                    else
                    {
                        items = new IntelliSenseItem[icons.Length];
                    }

                    string[] lines = _textBox.Lines;
                    _stIntellisenseToken = string.Empty;
                    if (lines.Length > nLine)
                    {
                        // Looks up the token around the caret on the current line, with the caret
                        // given relative to the line start; FindToken returns the token start
                        // relative to the line.
                        _stIntellisenseToken = FindToken(lines[nLine], nSelectionStart - nLineStart, out _nStartIndex);
                    }
                    else
                    {
                        _nStartIndex = 0;
                    }
                    // Turns the line-relative token start into an absolute index in the text box.
                    _nStartIndex += nLineStart;
                    // Typing at the very start of an existing token puts ch in front of it;
                    // otherwise ch is appended to the token.
                    if (nSelectionStart == _nStartIndex && _stIntellisenseToken.Length > 0)
                    {
                        _stIntellisenseToken = ch + _stIntellisenseToken;
                    }
                    else
                    {
                        _stIntellisenseToken = _stIntellisenseToken + ch;
                    }

                    if (AdditionalDefaultEntry())
                    {
                        for (int i = 0; i < icons.Length; i++)
                        {
                            // Items are built as IntelliSenseItemDefault in this case so they
                            // compare with the "<default>" item ranked first.
                            items[i] = new IntelliSenseItemDefault(icons[i], texts[i], descriptions[i]);
                        }
                        items[items.GetLength(0) - 1] = GetDefaultIntelliSenseItem();
                    }
                    else
                    {
                        for (int i = 0; i < icons.Length; i++)
                        {
                            items[i] = new IntelliSenseItem(icons[i], texts[i], descriptions[i]);
                        }
                    }

                    OpenIntelliSense(nSelectionStart, items, 800);
                    if (_intellisense != null)
                    {
                        // Preselects the list entry that matches the token typed so far.
                        _intellisense.SetSelection(_stIntellisenseToken, false);
                    }
                }
                else
                {
                    // While the popup is open, each accepted key only extends the token and moves
                    // the selection.
                    _stIntellisenseToken = _stIntellisenseToken + ch;
                    _intellisense.SetSelection(_stIntellisenseToken, false);
                }
            }
            else if (_intellisense != null)
            {
                // Enter or newline closes the popup with false; any other non-token key closes it
                // with true.
                if (ch == '\r' || ch == '\n')
                {
                    _intellisense.Close(false);
                    return;
                }
                _intellisense.Close(true);
            }
        }

        /// <summary>
        /// Subclass hook: returning true reserves the last list slot for
        /// GetDefaultIntelliSenseItem.
        /// </summary>
        protected virtual bool AdditionalDefaultEntry()
        {
            return false;
        }

        protected virtual IntelliSenseItem GetDefaultIntelliSenseItem()
        {
            return null;
        }

        /// <summary>
        /// Sets the project, object and icon for an instance made with the parameterless
        /// constructor; this must happen before the completion or dialog code runs, since both use
        /// these fields.
        /// </summary>
        public void Initialize(int nProjectHandle, Guid objectGuid)
        {
            _nProjectHandle = nProjectHandle;
            _gdObject = objectGuid;
            _ImagePoolIcon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElem.Resources.ImagePoolSmall.ico");
        }

        /// <summary>
        /// Public entry point to the same pool dialog the "..." button uses.
        /// </summary>
        public string OpenImagePoolInputAssistantDialog(IWin32Window owner, Control control, string stValue)
        {
            return HandleInputAssistantDialog(owner, control, stValue);
        }
    }

    /// <summary>
    /// Creates at most one editor and returns that same instance on every call to
    /// CreatePropertyViewEditor.
    /// </summary>
    [TypeGuid("{D919E079-E78F-45A7-871A-6FD2904BC14D}")]
    public class InputAssistantImagePoolWithDefaultEditorFactory : IPropertyViewEditorFactory
    {
        public InputAssistantImagePoolWithDefaultEditorFactory()
        {
        }
        /// <summary>
        /// Builds the "&lt;default&gt;" item first so the editor created here receives it together
        /// with the description tree.
        /// </summary>
        public InputAssistantImagePoolWithDefaultEditorFactory(int nProjectHandle, Guid owningObjectGuid, ITypeNodeTree DescriptionTree)
        {
            _descriptionTree = DescriptionTree;
            FindDefaultEntryForImageIntellisenseList();
            _editor = new InputAssistantImagePoolDefaultValueTreeTableViewEditor(nProjectHandle, owningObjectGuid, _defaultListItem, _descriptionTree);
        }
        #region IPropertyViewEditorFactory Members

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            // With the parameterless constructor no editor exists yet. It is then created for the
            // primary project with the passed guid, while the default item and description tree
            // are still null.
            if (_editor == null)
            {
                int primaryHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                _editor = new InputAssistantImagePoolDefaultValueTreeTableViewEditor(primaryHandle, guid, _defaultListItem, _descriptionTree);
            }
            return _editor;
        }
        #endregion

        #region private variables

        /// <summary>
        /// Holds the editor built for the default-value case, which is stored as the base editor
        /// type.
        /// </summary>
        private InputAssistantImagePoolTreeTableViewEditor _editor;
        private ITypeNodeTree _descriptionTree;
        private IntelliSenseItemDefault _defaultListItem;
        #endregion private variables

        #region private methods
        private void FindDefaultEntryForImageIntellisenseList()
        {
            Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.VisualElem.Resources.TextListDefaultSmall.ico");
            // The "<default>" text here is the same string IntelliSenseItemDefault.CompareTo tests
            // for.
            _defaultListItem = new IntelliSenseItemDefault(icon, "<default>", "style image", String.Empty, String.Empty);
        }
        #endregion private methods
    }
    /// <summary>
    /// A completion item whose comparison puts the "&lt;default&gt;" text before any other item.
    /// </summary>
    public class IntelliSenseItemDefault : IntelliSenseItem
    {
        public IntelliSenseItemDefault(Icon icon, string mainText, string description)
            : base(icon, mainText, description)
        {
        }

        public IntelliSenseItemDefault(Icon icon, string mainText, string decorationText, string insertionText, string description)
            : base (icon, mainText, decorationText, insertionText, description)
        {
        }
        /// <summary>
        /// Null main texts compare as empty strings. An item whose own text is "&lt;default&gt;"
        /// returns -1, and one compared against "&lt;default&gt;" returns 1; all other pairs use
        /// ordinary string comparison.
        /// </summary>
        public override int CompareTo(Object obj)
        {
            string ownText = base.MainText ?? String.Empty;
            string otherText = ((IntelliSenseItem)obj).MainText ?? String.Empty;
            if (ownText.Equals("<default>"))
            {
                return -1;
            }
            else if (otherText.Equals("<default>"))
            {
                return 1;
            }
            return ownText.CompareTo(otherText);
        }
    }

}
