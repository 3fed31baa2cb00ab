/*
 * Declares the contracts of the alarm group editor, split into model and view: the model pushes
 * state to an IAlarmGroupObjectEditorModelListener, the view reports user edits through an
 * IAlarmGroupObjectEditorViewListener, and IAlarmGroupObjectModel exposes the data being edited.
 * Many notifications appear on both listeners with identical signatures, such as
 * DeactivationChanged, StorageObjectChanged and the observation expression and operator changes.
 * An edit can therefore flow from the view into the model and back out to the view. Both listeners
 * extend the common base listeners and add group-specific members to SetEnabled and the command
 * handling. SubObject names which detail view ActivateDetailView shows.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.IECTextEditor;

using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Adapter;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup
{
    #region SubObject
    /// <summary>
    ///     Enumeration of all sub-objects inside an alarm group object which can be visualised in the details view.
    /// </summary>
    public enum SubObject
    {
        /// <summary>
        /// SubObjectUndefined is the first member, so it has the value 0. As a result,
        /// default(SubObject) and an unset field both read as undefined.
        /// </summary>
        SubObjectUndefined,
        ObservationTypeDigital,
        ObservationTypeUpperLimit,
        ObservationTypeLowerLimit,
        ObservationTypeOutOfArea,
        ObservationTypeForbiddenArea,
        ObservationTypeChange
    }
    #endregion

    #region IAlarmGroupObjectEditorModelListener
    /// <summary>
    ///     The interface of a class which is able to receive information from the model.
    /// </summary>
    internal interface IAlarmGroupObjectEditorModelListener : IAlarmObjectEditorModelListener
    {
        #region Intellisense support
        /// <summary>
        /// Each Initialize method takes a project handle, the application object's Guid and two
        /// category arrays, one for input assistance and one for intellisense. Each one is specific
        /// to the deactivation text or to one kind of observation.
        /// </summary>
        void InitializeIntellisenseDeactivationAlarmGroup(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories);
        void InitializeIntellisenseDigitalObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories);
        void InitializeIntellisenseNumericObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories);
        void InitializeIntellisenseAnyTypeObservation(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories);
        #endregion

        void DeactivationChanged( string stDeactivation );
        void SetFocus( EditorPosition position );
        void FocusCell( int iRow, int iCol );
        /// <summary>
        /// The view receives the AlarmTreeTableModel here. BeginUpdate and EndUpdate take the same
        /// type, naming the table that is being changed between the two calls.
        /// </summary>
        void SetTableModel( AlarmTreeTableModel tableModel );
        void SelectAll();
        /// <summary>
        /// Pairs a SubObject value with the observation type it belongs to. SubObjectUndefined is
        /// the value that selects none of the observation kinds.
        /// </summary>
        void ActivateDetailView( SubObject detailView, IObservationType observationType );
        void SetTextListNames( ITextListAdapter[] textListAdapter );
        void SetTextListName( ITextListAdapter textListAdapter );
        void BeginUpdate( AlarmTreeTableModel tableModel );
        void EndUpdate( AlarmTreeTableModel tableModel );
        void SetStorageObjects( IAlarmStorageObject[] storageObjects );
        void StorageObjectChanged( IAlarmStorageObject storageObject );
        void StorageObjectNotFound( string stErrMsg );
        void ShowWaitCursor( bool bWaitCursor );
        void SetUserInputCallback( UserInputCallback callback );
        
        /// <summary>
        /// This overload serves expression observations with a single operator list. The overload
        /// below serves area observations with separate lists for the lower and upper bounds, and
        /// C# chooses between them by the static type of the first argument.
        /// </summary>
        void SetSupportedOperators( IExpressionObservation expressionObservation, OperatorAdapter[] operatorAdapter );
        /// <summary>
        /// Each change notification carries an ObservationType, so one listener can route the new
        /// expression or operator to the matching observation.
        /// </summary>
        void ObservedExpressionChanged( ObservationType observationType, string stExpression );
        void CompareOperatorChanged( ObservationType observationType, OperatorAdapter operatorAdapter );
        void CompareExpressionChanged( ObservationType observationType, string stExpression );
        void HysteresisExpressionChanged( ObservationType observationType, string stExpression );
        
        void SetSupportedOperators( IAreaObservation areaObservation
                                  , OperatorAdapter[] lowerBoundsOperators
                                  , OperatorAdapter[] upperBoundsOperators );
        void LowerBoundOperatorChanged( ObservationType observationType, OperatorAdapter operatorAdapter );
        void LowerBoundExpressionChanged( ObservationType observationType, string stExpression );
        void UpperBoundOperatorChanged( ObservationType observationType, OperatorAdapter operatorAdapter );
        void UpperBoundExpressionChanged( ObservationType observationType, string stExpression );
    }
    #endregion

    #region IAlarmGroupObjectEditorViewListener
    /// <summary>
    ///     The interface of a class which is able to receive information from the view.
    /// </summary>
    internal interface IAlarmGroupObjectEditorViewListener : IAlarmObjectEditorViewListener
    {        
        void DeactivationChanged( string stDeactivation );
        /// <summary>
        /// Reports the selection as an int array. IAlarmGroupObjectModel declares the same
        /// SelectedAlarmsChanged method, so the selection can be forwarded unchanged.
        /// </summary>
        void SelectedAlarmsChanged( int[] selection );
        void StorageObjectChanged( IAlarmStorageObject storageObject );
        void TextListChanged( ITextListAdapter textListAdapter );

        /// <summary>
        /// Only the sort column index is passed, and no sort direction is part of this call.
        /// </summary>
        void SortingChanged( int iSortColumn );
        
        void ObservedExpressionChanged( ObservationType observationType, string stExpression );
        void CompareOperatorChanged( ObservationType observationType, OperatorAdapter operatorAdapter );
        void CompareExpressionChanged( ObservationType observationType, string stExpression );
        void HysteresisExpressionChanged( ObservationType observationType, string stExpression );

        void LowerBoundOperatorChanged( ObservationType observationType, OperatorAdapter operatorAdapter );
        void LowerBoundExpressionChanged( ObservationType observationType, string stExpression );
        void UpperBoundOperatorChanged( ObservationType observationType, OperatorAdapter operatorAdapter );
        void UpperBoundExpressionChanged( ObservationType observationType, string stExpression );
    }
    #endregion

    #region IAlarmGroupObjectModel
    /// <summary>
    ///     The interface of a class which is able to provide information for the view.
    /// </summary>
    internal interface IAlarmGroupObjectModel
    {
        /// <summary>
        /// The model exposes the group through two separate accessors, one to modify and one to
        /// read, and both are typed IAlarmGroupObject.
        /// </summary>
        IAlarmGroupObject AlarmGroupObjectToModify { get; }
        IAlarmGroupObject AlarmGroupObjectToRead { get; }
        AlarmTreeTableModel AlarmTreeTableModel { get; }
        /// <summary>
        /// This is the only settable member of the model, so the text list in use can be replaced
        /// through it.
        /// </summary>
        ITextListAdapter TextListAdapter { get; set; }
        IUniqueIdGenerator AlarmIDGenerator { get; }
        /// <summary>
        /// Alarm IDs are held here as 64-bit signed integers.
        /// </summary>
        Int64[] AlreadyUsedAlarmIDs { get; }
        void SelectedAlarmsChanged( int[] selection );

        IAlarmStorageObject[] AlarmStorageObjects { get; }
    }

    #endregion
}
