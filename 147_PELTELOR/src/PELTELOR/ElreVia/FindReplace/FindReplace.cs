/*
 * Implements a single shared find-and-replace engine that searches the text blocks of project
 * objects and can replace matches in them. The active filter builds a SearchSet of objects and
 * their blocks. A cursor of object index, block index and offset walks that set through Find,
 * DoFindNext and AdvanceToNextBlock, using a matcher that is rebuilt from the current options.
 * Setting an option discards the cached matcher or search set. Project change events refresh the
 * set incrementally and reset the wrap-around tracking used by FindNext. Each replacement goes
 * first to the editor's own undoable replace and otherwise through the object's IFindReplace on a
 * modify copy, which is then stored with ObjectMgr.SetObject.
 */
#region using
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.OnlineUI;

#endregion

namespace PELTELOR.ElreVia.FindReplace
{
	internal class FindReplace
	{
		#region Attributes
		private bool _bMatchCase;
		private bool _bMatchWholeWord;
		private bool _bSearchUp;
		private bool _bUseRegularExpressions;
		/// <summary>
		/// Read only by ReplaceAll: when set, an object that has no open editor view gets one
		/// opened before its match is replaced.
		/// </summary>
		private bool _bKeepModifiedObjectsOpen;
		#endregion

		/// <summary>
		/// Cached matcher; null means the Matcher getter rebuilds it from the current options on
		/// next use.
		/// </summary>
		private ISearchMatcher		_matcher;
		/// <summary>
		/// Cached search set; null means the SearchSet getter rebuilds it from Filter on next
		/// access, which also discards all block texts the cursor refers to.
		/// </summary>
		private SearchSet			_searchSet;
		/// <summary>
		/// Non-null exactly when AttachToEvents found a project structure, and DetachFromEvents
		/// uses it to decide which set of handlers to remove.
		/// </summary>
		IProjectStructure2			_projectStructure2;
		/// <summary>
		/// True only while Replace modifies an object, so that OnTransactionCompleted keeps
		/// _nInitialPosition and the following FindNext can still detect that it has wrapped back
		/// to its start.
		/// </summary>
		private bool _bIsReplaceActionInProgress = false;
		/// <summary>
		/// Private, so instances come only from Singleton; it tracks primary project switches for
		/// its whole lifetime.
		/// </summary>
		private FindReplace()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched	+= OnPrimaryProjectSwitched;
			if (SystemInstances.Engine.Projects.PrimaryProject != null)
			{
				// The primary project may be already open at this point.
				// In this case we have to attach to the events explicitly.
				OnPrimaryProjectSwitched(null, SystemInstances.Engine.Projects.PrimaryProject);
			}
		}
		#region Handling changes
		/// <summary>
		/// Handlers move from the old project to the new one, so at most one project's change
		/// events refresh the search set.
		/// </summary>
		void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (oldProject != null)
				DetachFromEvents(oldProject.Handle);
			if (newProject != null)
				AttachToEvents(newProject.Handle);
		}
		void AttachToEvents(int nProjectHandle)
		{
			IObjectManager8 om8 = SystemInstances.ObjectMgr as IObjectManager8;
			// The cast can fail in two places, and either failure falls back to the object
			// manager's added, modified and removed events.
			_projectStructure2 = (om8 != null) ? om8.GetProjectStructure(nProjectHandle) as IProjectStructure2 : null;
            if (_projectStructure2 != null)
            {
				_projectStructure2.TransactionCompleted += OnTransactionCompleted;
            }
            else
            {
                SystemInstances.ObjectMgr.ObjectModified += OnObjectModified;
                SystemInstances.ObjectMgr.ObjectRemoved += OnObjectRemoved;
                SystemInstances.ObjectMgr.ObjectAdded += OnObjectAdded;
            }
		}
		void DetachFromEvents(int nProjectHandle)
		{
			// The handle argument is not consulted; the branch follows whichever subscription
			// AttachToEvents made.
			if (_projectStructure2 != null)
			{
				_projectStructure2.TransactionCompleted -= OnTransactionCompleted;
				_projectStructure2 = null;
			}
			else
			{
				SystemInstances.ObjectMgr.ObjectModified -= OnObjectModified;
				SystemInstances.ObjectMgr.ObjectRemoved -= OnObjectRemoved;
				SystemInstances.ObjectMgr.ObjectAdded -= OnObjectAdded;
			}
		}
        /// <summary>
        /// Applies each reported change to the search set, so blocks stay current without
        /// rebuilding the whole set.
        /// </summary>
        void OnTransactionCompleted(object sender, PSChangedEventArgs e)
        {
            if (e == null) throw new ArgumentNullException("e");

            if (e.Changes != null)
            {
                IMetaObjectStub stub;
                foreach (IPSChange change in e.Changes)
                {
                    // An object that still exists gets its blocks refilled; one that no longer
                    // exists is removed from the set by its project handle and GUID.
                    if (SystemInstances.ObjectMgr.ExistsObject(change.AffectedNode.ProjectHandle, change.AffectedNode.ObjectGuid))
                    {
                        stub = SystemInstances.ObjectMgr.GetMetaObjectStub(change.AffectedNode.ProjectHandle, change.AffectedNode.ObjectGuid);
                        Filter.Fill(stub, SearchSet);
                    }
                    else
                    {
                        Filter.Unfill(change.AffectedNode.ProjectHandle, change.AffectedNode.ObjectGuid, SearchSet);
                    }
                }
            }
            // Outside a replace, any change invalidates wrap detection: _nCurrentPosition 0 and
            // _nInitialPosition -1 make the next FindNext record a new starting match.
            if (!_bIsReplaceActionInProgress)
            {
                _nCurrentPosition = 0L;
                _nInitialPosition = -1L;
            }
        }
        #endregion
		#region Singleton

		private static FindReplace	s_singleton	= null;
		/// <summary>
		/// Created on the first access of this getter; later accesses return the same instance.
		/// </summary>
		public static FindReplace	Singleton
		{
			get
			{
				if (s_singleton == null)
					s_singleton	= new FindReplace();
				Debug.Assert(s_singleton != null);
				return s_singleton;
			}
		}

		#endregion
		
		#region Properties
		
		private string	_stFindWhat	= String.Empty;
		/// <summary>
		/// Rejects null. A changed value drops the matcher and _nInitialPosition, so the next
		/// FindNext starts a new wrap cycle.
		/// </summary>
		public string FindWhat
		{
			get{return _stFindWhat;}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (value != _stFindWhat)
				{
					_stFindWhat	= value;
					_matcher	 = null;
					_nInitialPosition = -1L;
					
					OnPropertyChanged(new PropertyChangedEventArgs("FindWhat"));
				}
			}
		}
		
		private string	_stReplaceWith	= String.Empty;
		/// <summary>
		/// Only the matcher is dropped here, because the replacement text does not change where
		/// matches are, so wrap tracking survives.
		/// </summary>
		public string ReplaceWith
		{
			get{return _stReplaceWith;}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				if (value != _stReplaceWith)
				{
					_stReplaceWith	= value;
					_matcher		= null;
					
					OnPropertyChanged(new PropertyChangedEventArgs("ReplaceWith"));
				}
			}
		}
		
		public bool MatchCase
		{
			get{return _bMatchCase;}
			set
			{
				if (value != _bMatchCase)
				{
					_bMatchCase	= value;
					_matcher	= null;
					_nInitialPosition = -1L;
					OnPropertyChanged(new PropertyChangedEventArgs("MatchCase"));
				}
			}
		}
		
		public bool MatchWholeWord
		{
			get{return _bMatchWholeWord;}
			set
			{
				if (value != _bMatchWholeWord)
				{
					_bMatchWholeWord	= value;
					_matcher			= null;
					_nInitialPosition = -1L;
					OnPropertyChanged(new PropertyChangedEventArgs("MatchWholeWord"));
				}
			}
		}
		
		/// <summary>
		/// Direction feeds both the simple matcher and the cursor stepping in AdvanceToNextBlock
		/// and _DoFindNext.
		/// </summary>
		public bool SearchUp
		{
			get{return _bSearchUp;}
			set
			{
				if (value != _bSearchUp)
				{
					_bSearchUp	= value;
					_matcher	= null;
					_nInitialPosition = -1L;
					OnPropertyChanged(new PropertyChangedEventArgs("SearchUp"));
				}
			}
		}
		
		public bool UseRegularExpressions
		{
			get{return _bUseRegularExpressions;}
			set
			{
				if (value != _bUseRegularExpressions)
				{
					_bUseRegularExpressions	= value;
					_matcher				= null;
					_nInitialPosition = -1L;
					OnPropertyChanged(new PropertyChangedEventArgs("UseRegularExpressions"));
				}
			}
		}
		
		/// <summary>
		/// Does not affect matching, so neither the matcher nor the wrap tracking is reset.
		/// </summary>
		public bool KeepModifiedObjectsOpen
		{
			get{return _bKeepModifiedObjectsOpen;}
			set
			{
				if (value != _bKeepModifiedObjectsOpen)
				{
					_bKeepModifiedObjectsOpen	= value;
					OnPropertyChanged(new PropertyChangedEventArgs("KeepModifiedObjectsOpen"));
				}
			}
		}

		/// <summary>
		/// Starts with the whole-project filter; the filter decides which objects and blocks enter
		/// the search set.
		/// </summary>
		private ISearchFilter	_filter	= new EntireProjectSearchFilter();
		public ISearchFilter Filter
		{
			get{return _filter;}
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				// A different filter instance discards the search set; the SearchSet getter
				// rebuilds it from the new filter.
				if (value != _filter)
				{
					_filter		= value;
					_searchSet	= null;
					_nInitialPosition = -1L;
					OnPropertyChanged(new PropertyChangedEventArgs("Filter"));
				}
			}
		}
		
		/// <summary>
		/// Regex mode builds RegexSearchMatcher, which is not given the search direction; only
		/// SimpleSearchMatcher receives _bSearchUp.
		/// </summary>
		public ISearchMatcher Matcher
		{
			get
			{
				if (_matcher == null)
				{
					if (_bUseRegularExpressions)
						_matcher	= new RegexSearchMatcher(_stFindWhat, _stReplaceWith, _bMatchCase, _bMatchWholeWord);
					else
						_matcher	= new SimpleSearchMatcher(_stFindWhat, _stReplaceWith, _bMatchCase, _bMatchWholeWord, _bSearchUp);
				}
				Debug.Assert(_matcher != null);
				return _matcher;
			}
		}
		/// <summary>
		/// Built lazily by letting the current filter fill an empty set.
		/// </summary>
		public SearchSet SearchSet 
		{
            get
            {
                if (_searchSet == null)
                {
					Debug.Assert(_filter != null);
					_searchSet	= new SearchSet();
					Filter.Fill(_searchSet);
                }
				Debug.Assert(_searchSet != null);
				return _searchSet;
            }
		}

		

		#endregion

		#region Commands
		/// <summary>
		/// Wrap detection uses _nCurrentPosition, which Find leaves at 0 when nothing is found. For
		/// example, the first hit at position P stores P as initial, and when a later FindNext
		/// lands on P again the user is told the search returned to its start.
		/// </summary>
		public void FindNext()
		{
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);
			Find(true, false, null);
			if (_nInitialPosition == -1L && _nCurrentPosition > 0L)
			{
				_nInitialPosition = _nCurrentPosition;
			}
			else if (_nInitialPosition == _nCurrentPosition)
			{
				SystemInstances.Engine.MessageService.Information(Strings.SearchReachedInitialPosition);
			}
		}
		//Finds all occurrences of SearchSet.
		public void FindAll()
		{
			// Find All always starts from the first block and clears any FindNext wrap cycle.
			_nCurrentPosition = 0;
			_nInitialPosition = -1L;
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);
			FindReplaceAll(false);
		}
		/// <summary>
		/// Replaces the current selection only if the matcher finds a match inside it, then moves
		/// on with FindNext whether or not anything was replaced.
		/// </summary>
		public void Replace()
		{
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);

			IEditorView editorView	= SystemInstances.Engine.Frame.EditorViewInFront;
			// Only editors showing an object of the primary project are eligible for replacement.
			if (editorView != null && editorView.Editor.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
			{
				long nPosition;
				int nOffset = 0;
				int nLength;
				editorView.GetSelection(out nPosition, out nLength);

				string stReplacement;
				IMetaObject mo			 = SystemInstances.ObjectMgr.GetObjectToRead(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
				Debug.Assert(mo != null);
				// Position and length are passed by reference, so the content call may adjust them
				// to the text it actually returns.
				string text = mo.Object.GetContentString(ref nPosition, ref nLength, true);
				// A negative length means the selection runs backwards from nPosition. For
				// example, column 10 with length -4 becomes column 6 with length 4. If the column
				// would go below 0 the values stay as they are, nLength remains negative, and the
				// check below skips the replace.
				if (nLength < 0)
				{
					long nLineId;
					short nColumn;
					PositionHelper.SplitPosition(nPosition, out nLineId, out nColumn);
					nColumn += (short)nLength;
					if (nColumn >= 0)
					{
						nPosition	= PositionHelper.CombinePosition(nLineId, nColumn);
						nLength		= -nLength;
					}
				}

				// Matching starts at offset 0 of the selected text; nLength is overwritten with
				// the match length, and an empty match replaces nothing.
				if (nLength > 0 && Matcher.NextMatch(text, ref nOffset, out nLength, out stReplacement) && nLength > 0)
				{
					// A match that starts inside the selection moves the column forward by its
					// offset, for example column 6 plus offset 2 gives column 8.
					if (nOffset != 0)
					{
						long nLineId;
						short nColumn;
						PositionHelper.SplitPosition(nPosition, out nLineId, out nColumn);
						nPosition	= PositionHelper.CombinePosition(nLineId, (short)(nColumn + nOffset));
					}
					
					// The editor window may have already a replace method
					bool bReplaceHandled	= false;
					// Replacement is tried in three stages: the editor's own undoable replace,
					// then a generic "UndoableReplace" extension function called with XML
					// parameters, then the object's IFindReplace.
					if (editorView.Editor is IEditorBasedFindReplace)
						bReplaceHandled	= ((IEditorBasedFindReplace)editorView.Editor).UndoableReplace(nPosition, nLength, stReplacement);
					if (! bReplaceHandled && editorView.Editor is IGenericInterfaceExtensionProvider &&
							((IGenericInterfaceExtensionProvider)editorView.Editor).IsFunctionAvailable("UndoableReplace"))
					{
						XmlDocument paramDoc	= new XmlDocument();
						paramDoc.AppendChild(paramDoc.CreateElement("Input"));
						paramDoc.DocumentElement.AppendChild(paramDoc.CreateElement("nPosition"));
						paramDoc.DocumentElement["nPosition"].InnerText		= nPosition.ToString();
						paramDoc.DocumentElement.AppendChild(paramDoc.CreateElement("nLength"));
						paramDoc.DocumentElement["nLength"].InnerText		= nLength.ToString();
						paramDoc.DocumentElement.AppendChild(paramDoc.CreateElement("stReplacement"));
						paramDoc.DocumentElement["stReplacement"].InnerText	= stReplacement;

						XmlDocument resultDoc	= ((IGenericInterfaceExtensionProvider)editorView.Editor).CallFunction("UndoableReplace", paramDoc);
						// The result document's text must parse as a boolean; bool.Parse throws on
						// any other text.
						bReplaceHandled			= (resultDoc != null && bool.Parse(resultDoc.DocumentElement.InnerText));
					}
					if (! bReplaceHandled)
					{
						try
						{
							_bIsReplaceActionInProgress = true;
							// Cleared first so that if GetObjectToModify throws, the finally block
							// does not store a stale read copy.
							mo					= null;
							mo					= SystemInstances.ObjectMgr.GetObjectToModify(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
							Debug.Assert(mo != null);
							IFindReplace fr		= mo.Object as IFindReplace;
							if (fr is IFindReplace3)
							{
								// Replace2 can report a problem as a message, which is shown as a
								// warning without undoing the replacement.
								IMessage result	= ((IFindReplace3)fr).Replace2(nPosition, nLength, stReplacement);
								if (result != null)
								{
									SystemInstances.Engine.MessageService.Warning(result.Text);
								}
							}
							else if (fr != null)
							{
								fr.Replace(nPosition, nLength, stReplacement);
							}
						}
						finally
						{
							_bIsReplaceActionInProgress = false;
							if (mo != null)
							{
								// The modified copy is stored, then the original editor view is
								// brought back to the front.
								SystemInstances.ObjectMgr.SetObject(mo, true, null);
								SystemInstances.Engine.Frame.EditorViewInFront = editorView;
							}
							IMetaObjectStub mos	= SystemInstances.ObjectMgr.GetMetaObjectStub(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
							Debug.Assert(mos != null);
                            // Refreshing the blocks and selecting exactly the replacement text
                            // means the following FindNext, through the selection logic in Find,
                            // resumes just past the new text.
                            Filter.Fill(mos, SearchSet);
							SelectExclusively(editorView, nPosition, stReplacement.Length);
						}
					}
				}
			}
			FindNext();
		}
		/// <summary>
		/// Saves editors first so that the search reads the same content the editors show.
		/// </summary>
		public void ReplaceAll()
		{
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);
			FindReplaceAll(true);
		}
		#endregion
		#region Methods
		
		/// <summary>
		/// Index into SearchSet of the object the cursor is in.
		/// </summary>
		private int	_nCurrentObject	= -1;	// can be negative (indicates start of search) or ObjectCount (after end of property search)
		private int	_nCurrentBlock	= -1;	// can be negative (indicates start of search) or blocks length (after end of property search)
		private int	_nCurrentOffset	= -1;	// can be negative (indicates start of search) or text length (after end of property search)
		/// <summary>
		/// Editor position of the last match Find selected, or 0 when Find found nothing.
		/// </summary>
		private long _nCurrentPosition = -1L;
		/// <summary>
		/// Position of the first match in the current FindNext cycle, or -1 when no cycle is
		/// active.
		/// </summary>
		private long _nInitialPosition = -1L;
		/// <summary>
		/// Locates and selects one match. With bConsiderSelection it starts from the front editor's
		/// selection; otherwise it restarts at the first block, or the last block when searching
		/// up. bRecursiveCall marks the single wrap-around retry.
		/// </summary>
		private bool Find(bool bConsiderSelection, bool bRecursiveCall, IProgressCallback2 callback)
		{
			bool bFoundCandidate				= false;
			bool bFoundPosition					= false;
			_nCurrentPosition 					= 0L;
			if (bConsiderSelection) // Find next (considers selection and updates _nCurrentObject, _nCurrentBlock, _nCurrentOffset)
			{
				IEditorView editorView	= SystemInstances.Engine.Frame.EditorViewInFront;
				if (editorView != null)
				{
					long nPosition;
					int nLength;
					editorView.GetSelection(out nPosition, out nLength);

					IMetaObjectStub mos			= SystemInstances.ObjectMgr.GetMetaObjectStub(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
					Debug.Assert(mos != null);
					// Succeeds only if the edited object is in the search set and the selection
					// position maps to one of its blocks.
					if (ConvertFromPosition(mos, nPosition, out _nCurrentObject, out _nCurrentBlock, out _nCurrentOffset))
					{
						// Try to advance the search position by selection.
						int nMin						= Math.Min(_nCurrentOffset, _nCurrentOffset + nLength);
						// A selection is skipped so the same match is not found again. For
						// example, offset 20 with length -5 gives a range of 15 to 20, so a
						// downward search resumes at 20 and an upward search at 14.
						int nMax						= Math.Max(_nCurrentOffset, _nCurrentOffset + nLength);

						if (nMin != nMax)
						{
							if (_bSearchUp)
							{
								_nCurrentOffset				= nMin-1;
								if (_nCurrentOffset < 0)	// selection at block beginning -> search backwards until block beginning
									_nCurrentOffset				= 0;
							}
							else
								_nCurrentOffset				= nMax;	// selection at block end -> search forwards till block end
						}

						bFoundCandidate						= true;
					}
				}
			}
			// Without a usable selection the cursor is reset and the search set is rebuilt before
			// moving to the first block.
			if (! bFoundCandidate)	// Find all (updates _nCurrentObject, _nCurrentBlock, _nCurrentOffset)
			{
				_nCurrentObject						= -1;
				_nCurrentBlock						= -1;
				_nCurrentOffset 					= -1;
				_searchSet							= null;
				if (AdvanceToNextBlock(callback))	// advances to the block to start to search
					bFoundCandidate						= true;
			}
			if (bFoundCandidate)
			{
				int nObject;
				int nBlock;
				int nOffset;
				int nLength;
				string stReplacement;
				if (DoFindNext(callback, out nObject, out nBlock, out nOffset, out nLength, out stReplacement))
				{
					IMetaObjectStub mos		= SearchSet.GetObject(nObject);
					_nCurrentPosition		= ConvertToPosition(nObject, nBlock, nOffset);
					// Opens or reuses a view of the object holding the match; without a view the
					// match counts as not found.
					IEditorView editorView	= OpenBestEditorView(mos);

					if (editorView != null)	// select the match
					{
						SystemInstances.Engine.Frame.EditorViewInFront = editorView;
                        SelectExclusively(editorView, _nCurrentPosition, nLength);
						bFoundPosition	= true;
					}
				}
			}
			// A miss on the first pass wraps around once with a fresh start; only a miss on that
			// retry reports that the text was not found.
			if (! bFoundPosition)
			{
				if (! bRecursiveCall)						// start the search at block beginning when searched till end
				{
					_nCurrentObject		 = -1;
					_nCurrentBlock		 = -1;
					_nCurrentOffset		 = -1;
					return Find(false, true, callback);	// start a recursive search without considering selections
				}
				else
				{
					string stMessage		= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SpecifiedTextNotFound");
					SystemInstances.Engine.MessageService.Information(stMessage);
				}
			}
			return bFoundPosition;
		}
		/// <summary>
		/// Runs in two phases. First an abortable search records every match as a message and, when
		/// replacing, applies the replacement. Then every modify copy collected in toReplace is
		/// stored inside one compound undo action of the primary project.
		/// </summary>
		private void FindReplaceAll(bool bReplace)
		{
            _nCurrentObject      = -1;
			_nCurrentBlock		 = -1;
			_nCurrentOffset 	 = -1;
			_nCurrentPosition	 = 0L;
			_nInitialPosition	 = -1L;
			_searchSet           = null;

			string stParamDesc		= GetSearchParamDesc(bReplace);	// cache message category name since it may change during search
			IMessageCategory mc		= FindResultsMessageCategory.GetCategory(stParamDesc);
			SystemInstances.MessageStorage.ClearMessages(mc);
			int nTotalOccurrenceCount	= 0;
			int nTotalObjectCount		= 0;
			int nLastObject				= -1;
			// Maps each object stub to its single modify copy, so several matches in one object
			// edit the same copy and it is stored only once.
			LDictionary<IMetaObjectStub, IMetaObject> toReplace	= new LDictionary<IMetaObjectStub, IMetaObject>();
			bool bSuccess				= true;
			IProgressCallback2 callback	= null;
			try
			{
				callback			= SystemInstances.Engine.StartLengthyOperation() as IProgressCallback2;
				if (callback != null)
				{
					callback.Abortable		= true;
					callback.NextTask(Strings.Searching, SearchSet.ObjectCount, string.Empty);
				}
				if (AdvanceToNextBlock(callback))	// advances to the block to start to search
				{
					int nObject;
					int nBlock;
					int nOffset;
					int nLength;
					string stReplacement;
					while (DoFindNext(callback, out nObject, out nBlock, out nOffset, out nLength, out stReplacement))
					{
						IMetaObjectStub mosToModify	= SearchSet.GetObject(nObject);
						// Find All lists matches in every project, but replacement is limited to
						// objects of the primary project.
						if (! bReplace || mosToModify.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
						{
							// Replace occurrence
							IMetaObject mo		= null;
							long nPosition		= ConvertToPosition(nObject, nBlock, nOffset);
							IMessage message	= new FindResultsMessage(mosToModify, nPosition, nLength);
							SystemInstances.MessageStorage.AddMessage(mc, message);
							nTotalOccurrenceCount++;
							// The cursor visits objects one after another, so counting changes of
							// nObject counts the objects that have at least one match.
							if (nObject != nLastObject)
							{
								nTotalObjectCount++;
								nLastObject	= nObject;
							}
							if (bReplace)
							{
								try
								{
									IEditorView editorView	= null;
									IEditorView[] editorViews	= SystemInstances.Engine.Frame.GetEditorViews(mosToModify);
									// An already open view is preferred; a new view is opened only
									// when KeepModifiedObjectsOpen is set.
									if (editorViews != null && editorViews.Length > 0)
									{
										editorView	= editorViews[0];
									}
									else if (KeepModifiedObjectsOpen)
									{
										editorView	= OpenBestEditorView(mosToModify);
									}

									bool bReplaceHandled		= false;
									if (editorView != null && editorView.Editor is IEditorBasedFindReplace)
									{
										bReplaceHandled		= ((IEditorBasedFindReplace)editorView.Editor).UndoableReplace(nPosition, nLength, stReplacement);
										// This read copy serves only the search-set refresh in the
										// finally block.
										mo					= editorView.Editor.GetObjectToRead();
									}
									else if (editorView != null && editorView.Editor is IGenericInterfaceExtensionProvider &&
										((IGenericInterfaceExtensionProvider)editorView.Editor).IsFunctionAvailable("UndoableReplace"))
									{
										XmlDocument paramDoc	= new XmlDocument();
										paramDoc.AppendChild(paramDoc.CreateElement("Input"));
										paramDoc.DocumentElement.AppendChild(paramDoc.CreateElement("nPosition"));
										paramDoc.DocumentElement["nPosition"].InnerText		= nPosition.ToString();
										paramDoc.DocumentElement.AppendChild(paramDoc.CreateElement("nLength"));
										paramDoc.DocumentElement["nLength"].InnerText		= nLength.ToString();
										paramDoc.DocumentElement.AppendChild(paramDoc.CreateElement("stReplacement"));
										paramDoc.DocumentElement["stReplacement"].InnerText	= stReplacement;

										XmlDocument resultDoc	= ((IGenericInterfaceExtensionProvider)editorView.Editor).CallFunction("UndoableReplace", paramDoc);
										bReplaceHandled			= (resultDoc != null && bool.Parse(resultDoc.DocumentElement.InnerText));
										mo						=  editorView.Editor.GetObjectToRead();
									}

									if (! bReplaceHandled)
									{
										if (toReplace.ContainsKey(mosToModify))
										{
											// A copy taken for an earlier match in the same object
											// is reused, so earlier replacements in that object
											// are kept.
											mo	= toReplace[mosToModify];
											Debug.Assert(mo.IsToModify);
										}
										else
										{
											mo					= SystemInstances.ObjectMgr.GetObjectToModify(mosToModify.ProjectHandle, mosToModify.ObjectGuid);
											Debug.Assert(mo != null);
											toReplace[mosToModify]=mo;
										}
										IFindReplace fr		= mo.Object as IFindReplace;
										Debug.Assert(fr != null);
										if (fr is IFindReplace3)
										{
											IMessage result	= ((IFindReplace3)fr).Replace2(nPosition, nLength, stReplacement);
											if (result != null)
											{
												SystemInstances.MessageStorage.AddMessage(mc, result);
											}
										}
										else
										{
											fr.Replace(nPosition, nLength, stReplacement);
										}

									}
									// Replacing shifts the text that follows, so a downward cursor
									// in the same block moves by the length difference. For
									// example, replacing 2 characters with 3 moves the cursor from
									// 6 to 7. Upward searches continue before the match, where the
									// text is unchanged.
									if (! _bSearchUp && nBlock == _nCurrentBlock)
										_nCurrentOffset		+= stReplacement.Length - nLength;
								}
								catch (Exception exc)
								{
									// A failed replacement is logged for that object and the loop
									// continues with the next match.
									message	= new ReplaceErrorMessage(mosToModify, exc.Message);
									SystemInstances.MessageStorage.AddMessage(mc, message);
								}
								finally
								{
								    if (mo != null)
								    {
									    Filter.Fill(mo, SearchSet);
								    }
								}
							}
						}
					}
				}
				// The summary reports matches, objects with matches, and the total number of
				// objects searched.
				FindResultsOccurrencesMessage msg	= new FindResultsOccurrencesMessage(nTotalOccurrenceCount, nTotalObjectCount, SearchSet.ObjectCount);
				SystemInstances.MessageStorage.AddMessage(mc, msg);
			}
			catch (OperationCanceledException)
			{
				// On cancel, bSuccess is false. The collected copies are still passed to SetObject
				// below, with bSuccess as its second argument, and no progress dialog is shown for
				// that step.
				bSuccess				= false;
				if (bReplace)
				{
					SystemInstances.Engine.MessageService.Information(Strings.ReplaceCancelled);
				}
				else
				{
					SystemInstances.Engine.MessageService.Information(Strings.SearchCancelled);
				}
			}
			finally
			{
				if (callback != null)
				{
					callback.Finish();
				}
				callback = null;
			}
			// All stores in this phase share one compound undo action; the action is ended in the
			// finally block even if a store throws.
			IUndoManager um			= SystemInstances.ObjectMgr.GetUndoManager(SystemInstances.Engine.Projects.PrimaryProject.Handle);
			um.BeginCompoundAction(string.Empty);
			try
			{
				if (bSuccess)
				{
					callback			= SystemInstances.Engine.StartLengthyOperation() as IProgressCallback2;
					if (callback != null)
					{
						callback.Abortable		= false;
						callback.NextTask(Strings.StoringReplacements, toReplace.Count, string.Empty);
					}
				}
				foreach (KeyValuePair<IMetaObjectStub, IMetaObject> kvp in toReplace)
				{
					IMetaObject mo			= kvp.Value;
					Debug.Assert(mo != null);
					if (callback != null)
					{
						callback.TaskProgress(mo.Name);
					}
					SystemInstances.ObjectMgr.SetObject(mo, bSuccess, null);
				}
			}
			finally
			{
				if (callback != null)
				{
					callback.Finish();
				}
				um.EndCompoundAction();
			}
		}
		
		/// <summary>
		/// Returns the default editor factory only if it can be resolved; any exception, or a null
		/// stub, yields Guid.Empty.
		/// </summary>
		private static Guid FindEditorViewFactory(IMetaObjectStub mos)
		{
			if (mos != null)
			{
				try
				{
					Guid guidDefaultEditor			= SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);
					// This call will throw an exception if the object provides no editor factory for the view:
					SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactory(guidDefaultEditor);
					return guidDefaultEditor;
				}
				catch
				{
				}
			}
			return Guid.Empty;
		}
		
		// Advances the search position to the next match. Advances block and object when necessary.
		private bool DoFindNext(IProgressCallback2 callback, out int nObject, out int nBlock, out int nOffset, out int nLength, out string stReplacement)
		{
			// Searching up at offset 0 leaves nothing to search in the current block, so the
			// search moves straight to the next block. Otherwise the current block is tried first,
			// then blocks are advanced one by one until one matches or the set is exhausted.
			stReplacement = string.Empty;
			if (_nCurrentOffset == 0 && _bSearchUp || ! _DoFindNext(callback, out nObject, out nBlock, out nOffset, out nLength, out stReplacement))
			{
				while (AdvanceToNextBlock(callback))
				{
					if (_DoFindNext(callback, out nObject, out nBlock, out nOffset, out nLength, out stReplacement))
						return true;
				}
				nObject					= -1;
				nBlock					= -1;
				nOffset					= -1;
				nLength					= -1;
				return false;
			}
			return true;
		}
		
		// Advances the search position to the next match
		private bool _DoFindNext(IProgressCallback2 callback, out int nObject, out int nBlock, out int nOffset, out int nLength, out string stReplacement)
		{
			// Runs the matcher on the current block from _nCurrentOffset. A block index out of
			// range, or a null text, is searched as an empty string.
			IMetaObjectStub mos            = SearchSet.GetObject(_nCurrentObject);
			Debug.Assert(mos != null);
            SearchableTextBlock[] blocks  = SearchSet.GetBlocks(mos);
			string stBlock				   = string.Empty;
			if (blocks != null && _nCurrentBlock >= 0 && _nCurrentBlock < blocks.Length)
				stBlock			= blocks[_nCurrentBlock].Text;
			if (stBlock == null) stBlock = string.Empty;

			if (Matcher.NextMatch(stBlock, ref _nCurrentOffset, out nLength, out stReplacement))
			{
				nObject						= _nCurrentObject;
				nBlock						= _nCurrentBlock;
				nOffset						= _nCurrentOffset;
				// After a hit the cursor steps one character before the match when searching up,
				// or past the match when searching down.
				if (_bSearchUp)
					_nCurrentOffset--;
				else
					_nCurrentOffset += nLength;
				// An offset equal to the block length still counts as inside the block; only
				// offsets beyond it, or below 0, move on to the next block at once.
				if (_nCurrentOffset < 0 || _nCurrentOffset > stBlock.Length)
					AdvanceToNextBlock(callback);
				return true;
			}
            else
            {
			    nObject						= -1;
			    nBlock						= -1;
			    nOffset						= -1;
			    nLength						= -1;
			    return false;
            }
		}

		// Advances the search position to the next block
		private bool AdvanceToNextBlock(IProgressCallback2 callback)
		{
			// Moves the cursor to the next existing block in the search direction, skipping
			// objects that have no blocks. A negative object index starts at the first object, or
			// at the last one when searching up. For example, going down from block 3 of an object
			// with 4 blocks leads to block 0 of the next object.
			int nObject	= _nCurrentObject;
			int nBlock	= _nCurrentBlock;
			if (nObject < 0)
				nObject			= _bSearchUp ? SearchSet.ObjectCount - 1 : 0;
			while (nObject >= 0 && nObject < SearchSet.ObjectCount)
			{
				IMetaObjectStub mos           = SearchSet.GetObject(nObject);
				Debug.Assert(mos != null);
				SearchableTextBlock[] blocks	= SearchSet.GetBlocks(mos);
				Debug.Assert(blocks != null);
				if (callback != null)
				{
					// The abort check runs once per object visited, so cancelling throws
					// OperationCanceledException out of any search loop.
					if (callback.Aborting)
						throw new OperationCanceledException();
					// When searching up, progress is counted from the end of the set, so it still
					// grows as the search runs.
					callback.TaskProgressAbsolute(mos.Name, _bSearchUp ? SearchSet.ObjectCount - nObject : nObject);
				}
				if (nBlock < 0)
					nBlock			= _bSearchUp ? blocks.Length - 1 : 0;
				else if (_bSearchUp)
					nBlock--;
				else
					nBlock++;
				if (nBlock >= 0 && nBlock < blocks.Length)
				{
					_nCurrentObject	= nObject;
					_nCurrentBlock	= nBlock;
					// Upward searches start at the last character of the block; downward searches,
					// and empty blocks, start at offset 0.
					if (_bSearchUp && ! String.IsNullOrEmpty(blocks[nBlock].Text))
						_nCurrentOffset	= blocks[nBlock].Text.Length - 1;
					else
						_nCurrentOffset	= 0;
					return true;
				}
				if (_bSearchUp)
					nObject--;
				else
					nObject++;
				nBlock			= -1;
			}
			return false;
		}

		/// <summary>
		/// Builds the result category name from the filter name and the active options. SearchUp is
		/// left out in regex mode, matching the Matcher getter, which passes the direction only to
		/// the simple matcher.
		/// </summary>
		private string GetSearchParamDesc(bool bReplace)
		{
			string stFilter	= Filter.PersistentName;
			if (_bMatchCase)
				stFilter	+= ", " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MatchCase");
			if (_bMatchWholeWord)
				stFilter	+= ", " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "MatchWholeWord");
			if (_bSearchUp && !_bUseRegularExpressions)
				stFilter	+= ", " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "SearchUp");
			if (_bUseRegularExpressions)
				stFilter	+= ", " + SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "UseRegularExpressions");
			if (bReplace)
			{
				string stFormat	= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ReplaceAll");
				return string.Format(stFormat, _stFindWhat, _stReplaceWith, stFilter);
			}
			else
			{
				string stFormat	= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FindAll");
				return string.Format(stFormat, _stFindWhat, stFilter);
			}
		}

		/// <summary>
		/// Each block is split into segments, each with a position id and a start offset; the
		/// segment used is the last one starting at or before nOffset. For example, with offsets 0,
		/// 12 and 30 and nOffset 17, the second segment is used with column 5. A block without
		/// segments yields 0.
		/// </summary>
		private long ConvertToPosition(int nObject, int nBlock, int nOffset)
		{
			IMetaObjectStub mos	= SearchSet.GetObject(nObject);
			Debug.Assert(mos != null);
			SearchableTextBlock stb	= SearchSet.GetBlocks(mos)[nBlock];
			for (int i=1; i<=stb.PositionOffsets.Length; i++)
			{
				if (i == stb.PositionOffsets.Length || stb.PositionOffsets[i] > nOffset)
				{
					long nPositionId	= stb.PositionIds[i-1];
					short nColumn		= (short)(nOffset - stb.PositionOffsets[i-1]);
					return PositionHelper.CombinePosition(nPositionId, nColumn);
				}
			}
			return 0L;
		}
		/// <summary>
		/// Maps an editor position back to a cursor. The object is found by reference identity with
		/// the set's entries, and the block by a segment whose position id matches.
		/// </summary>
		private bool ConvertFromPosition(IMetaObjectStub mos, long nPosition, out int nObject, out int nBlock, out int nOffset)
		{
			if (mos == null)		 throw new ArgumentNullException("mos");
			// get nObject
			nObject = -1;
			nBlock = -1;
			nOffset = -1;
			for (int i = 0; i < SearchSet.ObjectCount; i++)
			{
				IMetaObjectStub mosSearchSet = SearchSet.GetObject(i);
				if (mos == mosSearchSet)
				{
					nObject = i;
					break;
				}
			}
			if (nObject < 0)
				return false;
			long nPositionId;
			short nColumn;
			PositionHelper.SplitPosition(nPosition, out nPositionId, out nColumn);
			// get blocks
			SearchableTextBlock[] blocks	= SearchSet.GetBlocks(mos);
			for (int i=0; i<blocks.Length; i++)
			{
				for (int j=0; j<blocks[i].PositionIds.Length; j++)
				{
					// The break leaves only the inner loop, so the scan goes on through the
					// remaining blocks and a later block with the same id replaces the result.
					if (blocks[i].PositionIds[j] == nPositionId)
					{
						nBlock		= i;
						nOffset		= blocks[i].PositionOffsets[j] + nColumn;
						break;
					}
				}
			}
			// Valid only when a block was found and the column did not produce a negative offset.
			return (nBlock >= 0) && !(nOffset<0);
		}
        /// <summary>
        /// Positions the editor onto a specified position.
        /// </summary>
        /// <param name="editorView">The view on which to select the position.</param>
        /// <param name="nPosition">The position to select.</param>
        /// <param name="nLength">The length of the selection.</param>
        private void SelectExclusively(IEditorView editorView, long nPosition, int nLength)
        {
			// Every other view is given position -1 with length 0, so only the target view shows a
			// selection.
			IEditorView[] views			= SystemInstances.Engine.Frame.GetEditorViews();
			Debug.Assert(views != null);
            foreach (IEditorView view in views)
            {
                if (view == editorView)
                    view.Select(nPosition, nLength);
                else
                    view.Select(-1L, 0);
            }
        }

		#endregion

		#region Property change & project events
		
		WeakMulticastDelegate _ehPropertyChanged;
		/// <summary>
		/// Handlers are held in a WeakMulticastDelegate and invoked with the sender and the event
		/// arguments.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (_ehPropertyChanged != null)
				_ehPropertyChanged.Invoke(new object[] { this, e });
		}
		public event PropertyChangedEventHandler PropertyChanged
		{
			// CombineUnique is used when adding, so registering the same handler twice keeps a
			// single entry.
			add		{_ehPropertyChanged	= WeakMulticastDelegate.CombineUnique(_ehPropertyChanged, value);}
			remove	{_ehPropertyChanged	= WeakMulticastDelegate.Remove(_ehPropertyChanged, value);}
		}

		/// <summary>
		/// Fallback path used when no project structure is available: the new object's blocks are
		/// filled and wrap tracking is reset.
		/// </summary>
		private void OnObjectAdded(object sender, ObjectEventArgs e)
		{
			if (e == null) throw new ArgumentNullException("e");

			IMetaObjectStub mos	= SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			Debug.Assert(mos != null);
            Filter.Fill(mos, SearchSet);
			this._nInitialPosition = -1L;
			this._nCurrentPosition = 0L;
		}
		private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
		{
			if (e == null) throw new ArgumentNullException("e");

			IMetaObjectStub mos	= SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			Debug.Assert(mos != null);
            Filter.Fill(mos, SearchSet);
			this._nInitialPosition = -1L;
			this._nCurrentPosition = 0L;
		}
		/// <summary>
		/// A removal discards the whole search set rather than one object, so the next access
		/// rebuilds it from the filter.
		/// </summary>
		private void OnObjectRemoved(object sender, ObjectRemovedEventArgs e)
		{
			_searchSet = null;
            this._nInitialPosition = -1L;
            this._nCurrentPosition = 0L;
		}
		private void OnProjectClosed(object sender, ProjectClosedEventArgs e)
		{
			_searchSet = null;
			this._nInitialPosition = -1L;
            this._nCurrentPosition = 0L;
		}

		#endregion	// Property change & project events

		#region Helper
		/// <summary>
		/// Prefers the front view if it shows the object, then any open view of the object, and
		/// only then opens a new view with the default factory.
		/// </summary>
		private static IEditorView OpenBestEditorView(IMetaObjectStub mos)
		{
			if (SystemInstances.Engine.Frame.EditorViewInFront != null &&
					SystemInstances.Engine.Frame.EditorViewInFront.Editor.ProjectHandle == mos.ProjectHandle &&
					SystemInstances.Engine.Frame.EditorViewInFront.Editor.ObjectGuid == mos.ObjectGuid)
			{
				return SystemInstances.Engine.Frame.EditorViewInFront;
			}
			IEditorView[] editorViews	= SystemInstances.Engine.Frame.GetEditorViews(mos);
			if (editorViews != null && editorViews.Length > 0)
			{
				return editorViews[0];
			}
			else
			{
				IOnlineUIServices onlineUI	= (IOnlineUIServices)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName);
                try
                {
                    OnlineState none;	// none of both online applications
                    none.OnlineApplication  = Guid.Empty;
                    none.InstancePath       = null;
					// The online state is preselected as none while the new view is opened, and
					// the finally block ends the preselection even if opening throws.
					onlineUI.BeginPreselectOnlineState(none);

					Guid editorViewFactory	= FindEditorViewFactory(mos);
					return SystemInstances.Engine.Frame.OpenEditorView(mos, editorViewFactory, null);
				}
                finally
                {
                    onlineUI.EndPreselectOnlineState();
                }
			}
		}
		#endregion	// Helper
	}
}
