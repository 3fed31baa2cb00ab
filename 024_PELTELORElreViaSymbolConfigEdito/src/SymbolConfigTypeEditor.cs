/*
 * Hosts a SymbolConfigEditor widget in a dialog for editing the members of a type below one
 * variable node. The internal constructor binds the widget to that node, builds a type-editor
 * model around the widget and its tree table view, and initializes the widget with that model and
 * the shared type tree model. On load the widget is reloaded and expanded. Edits reach the type
 * tree model only through SaveResultToTypeTreeModel, and disposing the form disposes the model.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.SymbolConfigObject;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
  [AssociatedOnlineHelpTopic("ELREVIA.chm::/core_symbolconfigeditor_editor_home.htm")]
  public partial class SymbolConfigTypeEditor : Form
  {

    private readonly SymbolConfigVariableTreeTableNode _parentVariableNode;
    private readonly SymbolConfigTypeEditorModel _typeEditorModel;
    private readonly SymbolConfigTypeTreeModel _typeTreeModel;


    /// <summary>
    /// Leaves both models null and does not subscribe to Disposed, so only the widget and its
    /// layout exist.
    /// </summary>
    public SymbolConfigTypeEditor()
    {
      InitializeComponent();
      _parentVariableNode = null;
    }

    internal SymbolConfigTypeEditor(SymbolConfigVariableTreeTableNode parentVariableNode, SymbolConfigTypeTreeModel typeTreeModel,
      SymbolConfigEditor parentEditor)
    {
      InitializeComponent();

      _parentVariableNode = parentVariableNode;
      _symbolConfigEditorWidget.ParentVariableNode = parentVariableNode;

      _typeEditorModel = new SymbolConfigTypeEditorModel(_symbolConfigEditorWidget, _symbolConfigEditorWidget.TreeTableView, parentVariableNode, typeTreeModel);
      _typeTreeModel = typeTreeModel;
      _symbolConfigEditorWidget.Initialize(_typeEditorModel, _typeTreeModel, parentEditor);

      Disposed += SymbolConfigTypeEditor_Disposed;
    }


    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      _symbolConfigEditorWidget.Reload();

      // Runs after Reload so that the freshly loaded nodes are the ones expanded.
      _symbolConfigEditorWidget.ExpandAll();
    }

    private void SymbolConfigTypeEditor_Disposed(object sender, EventArgs e)
    {
      _typeEditorModel.Dispose();
    }

    internal void SaveResultToTypeTreeModel()
    {
      _typeEditorModel.SaveResultToTypeTreeModel();
    }
  }
}
