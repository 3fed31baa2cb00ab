namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Text.RegularExpressions;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Controls;

using PELTELOR.ElreVia.Core.Commands;

	#endregion

	//------------------------------------------------------------------------------
	// Description:	This class is a generic object.
	//------------------------------------------------------------------------------
	public abstract class AlarmConfigurationChildObject : GenericObject2
	{
		//--------------------------------------------------------------------------
		// Members
		//--------------------------------------------------------------------------

		protected IMetaObject						_metaObject;

		//--------------------------------------------------------------------------
		// Properties
		//--------------------------------------------------------------------------
		public IMetaObject MetaObject 
		{ 
			get { return _metaObject; }
			set
			{ 
				// The handler is detached from the previous object's project structure and
				// attached again on every non-null assignment.
				if(null != _metaObject)
				{
					IObjectManager8 oldOm = SystemInstances.ObjectMgr as IObjectManager8;
					IProjectStructure oldPs = (null != oldOm) ? oldOm.GetProjectStructure(_metaObject.ProjectHandle) : null;
					if(null != oldPs)
					{
						oldPs.Changed -= new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);
					}
				}
				_metaObject = value;
				if(null != _metaObject)
				{
					// Change notifications come only when the object manager implements
					// IObjectManager8 and has a project structure for this handle. Otherwise the
					// object gets no Add, Remove or Modified callbacks.
					IObjectManager8 om = SystemInstances.ObjectMgr as IObjectManager8;
					if(null != om)
					{
						IProjectStructure ps = om.GetProjectStructure(_metaObject.ProjectHandle);
						if(null != ps)
						{
							ps.Changed += new EventHandler<PSChangedEventArgs>(ProjectStructure_OnProjectChanged);							
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------------
		// Methods
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		/// <summary>
		/// Check name.
		/// </summary>
		/// <param name="stName">New name.</param>
		/// <returns>True if name is allowed.</returns>
		//--------------------------------------------------------------------------
		/// <responsibility>
		/// AlarmConfigurationChildObject
		/// </responsibility>
		public virtual bool CheckName(string stName)
		{
			// Derived objects can add rules, but the base rule allows only letters, digits and
			// underscore.
			return IsValidObjectName(stName);
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Button for Rename in context menu is enabled.
		/// </summary>
		//--------------------------------------------------------------------------
		/// <responsibility>
		/// AlarmConfigurationChildObject
		/// </responsibility>
		public virtual bool CanRename
		{
			get
			{
				// Rename is enabled unless a derived object overrides this.
				return true;
			}
		}

		//------------------------------------------------------------------------------
		/// <summary>
		/// Called after the object is renamed.
		/// </summary>
		//------------------------------------------------------------------------------
		public void HandleRenamed()
		{
		}

	    //--------------------------------------------------------------------------
        //                        Local objects inherits

		//--------------------------------------------------------------------------
		/// <summary>
		/// Get the text for position nPosition in Editor.
		/// </summary>
		/// <param name="nPosition">Position.</param>
		/// <returns>Text.</returns>
		//--------------------------------------------------------------------------
		public virtual string GetPositionText(long nPosition)
		{
            // Only use the great position (without position id)
            EditorPosition position = (EditorPosition)(nPosition & 0xff);
            
            StringBuilder positionText = new StringBuilder();

            EmbeddedSubelement subElement = default(EmbeddedSubelement);
            int iRowIdentifier = 0;
            byte byCol = 0;

            // The full value is decoded here, while the switch below uses only its low byte
            // (0x1234 gives 0x34). The higher bits reach the text only through the subelement, row
            // and column this call returns.
            if (EditorPositionCalculator.DetermineEditorPosition((EditorPosition)nPosition, out subElement, out iRowIdentifier, out byCol))
            {
                string stSubElement = null;

                switch (subElement)
                {
                    case EmbeddedSubelement.AlarmNotificationActions:
                        stSubElement = Strings.PositionTextSubelementAlarmNotificationActions_Text;
                        break;

                    case EmbeddedSubelement.DisplayOptions:
                        stSubElement = Strings.PositionTextSubelementDisplayOptions_Text;
                        break;

                    case EmbeddedSubelement.Alarms:
                        stSubElement = Strings.PositionTextSubelementAlarms_Text;
                        break;

                    case EmbeddedSubelement.AdditonalParameterStructure:
                        // For this subelement the index in the text comes from the low byte itself
                        // and not from the row identifier.
                        stSubElement = string.Format(Strings.PositionTextOfNotificationAction_Text, Strings.PositionTextSubelementAdditionalParameterStructure_Text, ((int)position + 1));
                        // These bits are cleared so that the None check and the switch below see
                        // only the remaining position. The number shown above is the low byte plus
                        // one, taken before the bits are cleared.
                        position &= ~EditorPosition.AlarmGroupParameterStruct_AdditionalParametersX;
                        break;

                    default:
                        // Subelements not listed show their enum name, which is not localized.
                        stSubElement = subElement.ToString();
                        break;
                }

                string stRowIdentifier = RowIdentifierToString(iRowIdentifier, subElement);

                // The column is shown one-based, so byCol 0 appears as 1.
                positionText.Append(string.Format(Strings.PositionTextRowColumn_Text, stRowIdentifier, byCol + 1, stSubElement));

                // When only the embedded cell is addressed, the text ends after the row and
                // column. Otherwise ", " and the field name follow.
                if (EditorPosition.None == position)
                {
                    return positionText.ToString();
                }

                positionText.Append(", ");
            }

            string stPositionText = null;
            switch (position)
            {
                case EditorPosition.AlarmClassPriority:
                    stPositionText = Strings.PositionTextAlarmClassPriority_Text;
                    break;
	
                case EditorPosition.AlarmClassArchiving:
                    stPositionText = Strings.PositionTextAlarmClassArchiving_Text;
                    break;
	
                case EditorPosition.AlarmClassAcknowledgeMethod:
                    stPositionText = Strings.PositionTextAlarmClassAcknowledgeMethod_Text;
                    break;
	
                case EditorPosition.AlarmClassAcknowledgeSeparately:
                    stPositionText = Strings.PositionTextAlarmClassAcknowledgeSeparately_Text;
                    break;
	
                case EditorPosition.MessageNotifiableMessage:
                    stPositionText = Strings.PositionTextMessageNotifiableMessage_Text;
                    break;
	
                case EditorPosition.ExecuteNotifiableExecutable:
                    stPositionText = Strings.PositionTextExecuteNotifiableExecutable_Text;
                    break;
	
                case EditorPosition.ExecuteNotifiableParameters:
                    stPositionText = Strings.PositionTextExecuteNotifiableParameters_Text;
                    break;
	
                case EditorPosition.VariableNotifiableLValue:
                    stPositionText = Strings.PositionTextVariableNotifiableLValue_Text;
                    break;
	
                case EditorPosition.VariableNotifiableRValue:
                    stPositionText = Strings.PositionTextVariableNotifiableRValue_Text;
                    break;
	
                case EditorPosition.CallNotifiableFBInstance:
                    stPositionText = Strings.PositionTextCallNotifiableFBInstance_Text;
                    break;
	
                case EditorPosition.AlarmGroupDeactivation:
                    stPositionText = Strings.PositionTextAlarmGroupDeactivation_Text;
                    break;
	
                case EditorPosition.AlarmGroupAlarmExpression:
                case EditorPosition.AlarmGroupErrorExpression:
                    // The alarm and error variants share one text, so the result does not say
                    // which of the two is meant.
                    stPositionText = Strings.PositionTextExpression_Text;
                    break;
                    
                case EditorPosition.AlarmGroupAlarmExpressionToCompareWith:
                case EditorPosition.AlarmGroupErrorExpressionToCompareWith:
                    stPositionText = Strings.PositionTextExpressionToCompareWith_Text;
                    break;


                case EditorPosition.AlarmGroupAlarmLowerBoundExpression:
                case EditorPosition.AlarmGroupErrorLowerBoundExpression:
                    stPositionText = Strings.PositionTextLowerBoundExpression_Text;
                    break;
                    
                case EditorPosition.AlarmGroupAlarmUpperBoundExpression:
                case EditorPosition.AlarmGroupErrorUpperBoundExpression:
                    stPositionText = Strings.PositionTextUpperBoundExpression_Text;
                    break;
		
                case EditorPosition.AlarmGroupAlarmComparisonMethod:
                case EditorPosition.AlarmGroupErrorComparisonMethod:
                    stPositionText = Strings.PositionTextComparison_Text;
                    break;
	
                case EditorPosition.AlarmGroupAlarmHysteresis:
                case EditorPosition.AlarmGroupErrorHysteresis:
                    stPositionText = Strings.PositionTextHysteresis_Text;
                    break;
	
                case EditorPosition.AlarmGroupAlarmStorage:
                case EditorPosition.AlarmGroupErrorStorage:
                    stPositionText = Strings.PositionTextAlarmGroupAlarmStorage_Text;
                    break;

                case EditorPosition.TextListName:
                    stPositionText = Strings.PositionTextTextList_Text;
                    break;

                case EditorPosition.TextListMaxRowCount:
                    stPositionText = Strings.PositionTextMaxRowCount_Text;
                    break;

                case EditorPosition.TextListMaxFileSize:
                    stPositionText = Strings.PositionTextMaxFileSize_Text;
                    break;

                default:
                    // Any position not listed falls back to the object name, so MetaObject must be
                    // set before this runs. Otherwise this line throws NullReferenceException.
                    stPositionText = _metaObject.Name;					// Better than empty text...
                    break;
            }

            if (!string.IsNullOrEmpty(stPositionText))
            {
                positionText.Append(stPositionText);
            }

            return positionText.ToString();
		}
		//-------------------------------------------------------------------------
		/// <summary>
		/// Get construct for certain positon.
		/// </summary>
		/// <param name="position">Position of construct.</param>
		/// <returns>Construct string.</returns>
		//-------------------------------------------------------------------------
		protected virtual string GetContentString(EditorPosition position)
		{
			return string.Empty;
		}
		//-------------------------------------------------------------------------
		/// <summary>
		/// Get the construct for a certain position in a subelement, row and column.
		/// </summary>
		/// <param name="subElement">Subelement.</param>
		/// <param name="iRowIdentifier">Row identifier.</param>
		/// <param name="byCol">Column.</param>
		/// <param name="position">Position.</param>
		/// <returns>Construct string.</returns>
        //------------------------------------------------------------------------
        protected virtual string GetContentString(EmbeddedSubelement subElement, int iRowIdentifier, byte byCol, EditorPosition position)
		{
			return string.Empty;
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Get the construct for a certain position.
		/// </summary>
		/// <param name="nPosition">Position.</param>
		/// <param name="nLength">Length.</param>
		/// <param name="bWord">If true a full word should be returned.</param>
		/// <returns>Construct.</returns>
		//--------------------------------------------------------------------------
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{			
            // Only use the great position (without position id)
            EditorPosition position = (EditorPosition)(nPosition & 0xff);

            EmbeddedSubelement subElement = default(EmbeddedSubelement);
            int iRowIdentifier = 0;
            byte byCol = 0;

            if (EditorPositionCalculator.DetermineEditorPosition((EditorPosition)nPosition, out subElement, out iRowIdentifier, out byCol))
            {
                // The overrides get the masked low byte as position. Row, column and subelement
                // come from the full value.
                return GetContentString(subElement, iRowIdentifier, byCol, position);
            }
            else
            {
                // Values that do not decode into a subelement are resolved by the low byte alone.
                return GetContentString(position);
            }
        }

		//--------------------------------------------------------------------------
		/// <summary>
		/// Replaces a certain portion of the source document backing the object with the supplied string. 
		/// </summary>
		/// <param name="nPosition">Position of node which should be replaced.</param>
		/// <param name="nLength">Length of the subnode to replace (word); 0 replace node.</param>
		/// <param name="stReplacement">Replacement text.</param>
		/// <returns>null if success; or IMessage</returns>
		//--------------------------------------------------------------------------
		public IMessage Replace2(long nPosition, int nLength, string stReplacement) 
		{
			long nRealPosition = 0; short nPositionOffset = 0;
			// The offset is packed into nPosition, so it is split off before masking and decoding.
			// Otherwise the offset bits would be read as part of the position.
			PositionHelper.SplitPosition(nPosition, out nRealPosition, out nPositionOffset);

            // Only use the great position (without position id)
            EditorPosition position = (EditorPosition)(nRealPosition & 0xff);

            EmbeddedSubelement subElement = default(EmbeddedSubelement);
            int iRowIdentifier = 0;
            byte byCol = 0;

            // Decoding uses the position without the offset. The overrides get that position
            // together with the offset split out of it.
            if (EditorPositionCalculator.DetermineEditorPosition((EditorPosition)nRealPosition, out subElement, out iRowIdentifier, out byCol))
            {
                // A null result means the replacement succeeded. Any message returned describes
                // why it failed.
                return Replace(nRealPosition, subElement, iRowIdentifier, byCol, position, nPositionOffset, nLength, stReplacement);
            }
            else
            {
                return Replace(nRealPosition, position, nPositionOffset, nLength, stReplacement);
            }
        }

		//------------------------------------------------------------------
		/// <summary>
		/// Replaces a certain portion of the source document backing the object with the supplied string. 
		/// </summary>
		/// <param name="nPosition">Position of node which should be replaced (includes the position id without the offset).</param>
		/// <param name="position">The great position in the object.</param>
		/// <param name="nPositionOffset">Position offset in the string above.</param>
		/// <param name="nLength">Length of the subnode to replace (word); 0 replace node.</param>
		/// <param name="stReplacement">Replacement text.</param>
		/// <returns>null if success; or IMessage</returns>
		protected virtual IMessage Replace(long nPosition, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            // The base class replaces nothing and still reports success.
            return null;
        }
        /// <summary>
        /// Replaces a certain portion of the source document backing the object with the supplied string in a certain row and column. 
        /// </summary>
        /// <param name="nPosition">Position of node which should be replaced (includes the position id without the offset).</param>
        /// <param name="subElement">Subelement.</param>
        /// <param name="iRowIdentifier">Row identifier.</param>
        /// <param name="byCol">Column.</param>
        /// <param name="position">The great position in the object.</param>
        /// <param name="nPositionOffset">Position offset in the string above.</param>
        /// <param name="nLength">Length of the subnode to replace (word); 0 replace node.</param>
        /// <param name="stReplacement">Replacement text.</param>
        /// <returns>null if success; or IMessage</returns>
        protected virtual IMessage Replace(long nPosition, EmbeddedSubelement subElement, int iRowIdentifier, byte byCol, EditorPosition position, short nPositionOffset, int nLength, string stReplacement)
        {
            return null;
        }

		//--------------------------------------------------------------------
		/// <summary>
		/// Gets the embedded objects within this container.
		/// </summary>
		/// <returns>Always null.</returns>
		//--------------------------------------------------------------------
		public virtual IEmbeddedObject[] EmbeddedObjects 
		{
			// This returns null and not an empty array, so callers must check for null before
			// iterating.
			get { return null; } 
		}

		//--------------------------------------------------------------------
		/// <summary>
		/// Gets the sequential node Id generator of this object.
		/// </summary>
		/// <returns>A reference to the object's node Id generator</returns>
		//--------------------------------------------------------------------
		public virtual IUniqueIdGenerator UniqueIdGenerator 
		{ 
			// Each instance has its own generator, created with the object, so IDs are unique only
			// within this object.
			get { return _idGen; } 
		}

		//--------------------------------------------------------------------------
		/// <summary>
		/// Determines if this type of object can become a child of the parent object.
		/// </summary>
		/// <param name="parentObject">Parent object.</param>
		/// <returns>Flag.</returns>
		//--------------------------------------------------------------------------
		public virtual bool AcceptsParentObject(IObject parentObject)
		{
		    // The allowed parents are decided by the shared alarm rule, not by this class.
		    return AlarmCommon.AcceptsParentObject(parentObject);
		}
		
		//--------------------------------------------------------------------------
		/// <summary>
		/// Determines if a certain type of object can become a child of this object.
		/// </summary>
		/// <param name="childObjectType">Child object's type.</param>
		/// <returns>Flag.</returns>
		//--------------------------------------------------------------------------
		public virtual bool AcceptsChildObject(Type childObjectType)
		{
            // The base class accepts every child type. Derived objects restrict this by
            // overriding.
            return true;
		}
		
		//--------------------------------------------------------------------------
		/// <summary>
		/// Executes the relationship check against an arbitrary set of children/parentobject variables.
		/// </summary>
		/// <param name="parentObject">Parent object interface.</param>
		/// <param name="childObjects">Array of child objects.</param>
		/// <returns>Flag.</returns>
		//--------------------------------------------------------------------------
		public int CheckRelationships(IObject parentObject, IObject[] childObjects) 
		{
			// This always returns 0, whatever the parent and children are.
			return 0;
		}


		//------------------------------------------------------------------------------
		/// <summary>
		/// Gets the editor position calculator
		/// </summary>
		private IEditorPositionCalculator EditorPositionCalculator
		{
			get 
			{
				// The calculator is created on first use and reused after that.
				if (null == _editorPositionCalculator)
				{
					_editorPositionCalculator = new EditorPositionCalculator();
				}
				return _editorPositionCalculator;
			}
		}
		//------------------------------------------------------------------------------
		/// <summary>
		/// Gets language specific string for RowIdentifier for the alarm list columns in in the header
		/// </summary>
		/// <param name="iRowIdentifier">Row identifier of the header column.</param>
		/// <param name="subElement">Subelement.</param>
		/// <returns>localized string</returns>
		//------------------------------------------------------------------------------
		protected virtual string RowIdentifierToString(int iRowIdentifier, EmbeddedSubelement subElement)
		{
            // The row is shown one-based, so identifier 0 appears as row 1. Overrides can word
            // this differently for each subelement.
            return string.Format(Strings.PositionTextRow_Text, iRowIdentifier + 1);
		}

		//------------------------------------------------------------------
		/// <summary>
		/// Add searchable text block
		/// </summary>
		/// <param name="searchableTextBlocks">Add to this list of searchable text blocks.</param>
		/// <param name="stText">Text of searchable text block</param>
		/// <param name="position">Position in language object.</param>
		/// <param name="tablePosition">Position of the header in language object.</param>
		internal static void AddSearchableTextBlock(List<SearchableTextBlock> searchableTextBlocks, string stText, EditorPosition position, EditorPosition tablePosition)
		{
			// Both positions are merged with a bitwise OR into one position id. They have to use
			// separate bits, or the decoder cannot tell the header part from the cell part.
			AddSearchableTextBlock(searchableTextBlocks, stText, position | tablePosition);
		}
		
		//------------------------------------------------------------------
		/// <summary>
		/// Add searchable text block
		/// </summary>
		/// <param name="searchableTextBlocks">Add to this list of searchable text blocks.</param>
		/// <param name="stText">Text of searchable text block</param>
		/// <param name="position">Position in language object.</param>
		internal static void AddSearchableTextBlock(List<SearchableTextBlock> searchableTextBlocks, string stText, EditorPosition position)
		{
			SearchableTextBlock textBlock = new SearchableTextBlock();
			textBlock.Text = stText;
            // One position id with offset 0 means the block starts at the beginning of the text
            // stored at that position.
            textBlock.PositionIds = new long[] { (long)position };
			textBlock.PositionOffsets = new int[] { 0 };

			searchableTextBlocks.Add(textBlock);
		}

		//------------------------------------------------------------------
		/// <summary>
		/// Checks whether the name is a valid object name.
		/// </summary>
		/// <param name="stName">Name to check.</param>
		/// <returns>Returns true if the name is valid.</returns>
		internal static bool IsValidObjectName(string stName)
		{
			// Only ASCII letters, digits and underscore are allowed: "Alarm_1" passes, while
			// "Alarm 1" and names with umlauts fail. Because of the star quantifier, an empty
			// string also counts as valid. A null name makes IsMatch throw ArgumentNullException.
			Regex objectNameRegex = new Regex(@"^[a-zA-Z0-9_]*$");
			return objectNameRegex.IsMatch(stName);
		}

		//--------------------------------------------------------------------------
        // Members

        private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
        private IEditorPositionCalculator _editorPositionCalculator;

        private void ProjectStructure_OnProjectChanged(object sender, PSChangedEventArgs e)
        {
            // A missing listener manager counts as enabled. Only a manager that is present and
            // switched off suppresses the derived callbacks.
            IProjectStructureEventListenerManager edlm = Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.AlarmConfigurationObjects.EventListener).FullName) as IProjectStructureEventListenerManager;
            bool enableProjectStructureEvents = true;
            if (null != edlm)
            {
                enableProjectStructureEvents = edlm.EnableProjectStructureEvents;
            }
            
            if (enableProjectStructureEvents)
            {
                // Changes are forwarded one by one in the order the event delivers them.
                foreach (IPSChange change in e.Changes)
                {
                    IPSNode node = change.AffectedNode;
                    PSChangeAction action = change.Action;
                    // Actions other than Add, Remove and Modified are ignored.
                    switch (action)
                    {
                        case PSChangeAction.Add:
                            {
                                OnObjectMgr_ObjectAdded(node.ProjectHandle, node.ObjectGuid);
                                break;
                            }
                        case PSChangeAction.Remove:
                            {
                                // A removed node may have no parent. In that case Guid.Empty is
                                // passed as the parent GUID.
                                IPSNode parent = node.ParentNode;
                                Guid parentGuid = Guid.Empty;
                                if (null != parent)
                                {
                                    parentGuid = parent.ObjectGuid;
                                }
                                OnObjectMgr_ObjectRemoved(node.ObjectType, node.ProjectHandle, node.ObjectGuid, parentGuid, node.GetName(false));
                                break;
                            }
                        case PSChangeAction.Modified:
                            {
                                OnObjectMgr_ObjectModified(node.ProjectHandle, node.ObjectGuid);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// These are empty by default. Derived objects override only the changes they need to react
        /// to.
        /// </summary>
        protected virtual void OnObjectMgr_ObjectAdded(int iProjectHandle, Guid objectGuid)
        {
        }

        protected virtual void OnObjectMgr_ObjectModified(int nProjectHandle, Guid objectGuid)
        {
        }

        /// <summary>
        /// The name is read from the node before it is forwarded, so derived objects get it even
        /// though the object itself is gone.
        /// </summary>
        protected virtual void OnObjectMgr_ObjectRemoved(Type objectType, int iProjectHandle, Guid objectGuid, Guid parentObjectGuid, string objectName)
        {
        }
    }
}
