// Part of the stand-in for the platform: the connector editors of the device editor. For each connector
// of the device the connector editor factory (found by TypeGuid among the loaded parts) with the highest
// match makes an editor, whose pages the device editor shows; this is the frame they read and write
// the device's connectors through.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public class ConnectorEditorFrame : IConnectorEditorFrame, IParameterSetEditorFrame2, IEditorView
    {
        private readonly IDeviceEditorFrame _frame;
        private readonly List<IConnectorEditor> _editors = new List<IConnectorEditor>();

        public ConnectorEditorFrame(IDeviceEditorFrame frame)
        {
            _frame = frame;
            _frame.OnlineStateChanged += (sender, e) => OnlineStateChanged?.Invoke(this, e);
        }

        /// <summary>The editors made for the device's connectors, in the connectors' order.</summary>
        public IConnectorEditor[] Editors
        {
            get { return _editors.ToArray(); }
        }

        public IEditorPage[] Pages
        {
            get { return _editors.SelectMany(editor => editor.Pages).ToArray(); }
        }

        /// <summary>For each connector, an editor of the factory with the highest match (0 or more) for it.</summary>
        public void CreateEditors()
        {
            IDeviceObject device = _frame.GetDeviceObject(false);
            if (device == null)
                return;
            IConnectorEditorFactory[] factories = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IConnectorEditorFactory).FullName, null)
                .Select(guid => ComponentManager.Singleton.CreateInstance(guid) as IConnectorEditorFactory)
                .Where(factory => factory != null).ToArray();
            foreach (IConnector connector in device.Connectors)
            {
                IConnectorEditorFactory best = null;
                int nBest = -1;
                foreach (IConnectorEditorFactory factory in factories)
                {
                    int nMatch = factory.GetMatch(device, connector);
                    if (nMatch > nBest)
                    {
                        best = factory;
                        nBest = nMatch;
                    }
                }
                IConnectorEditor editor = best == null ? null : best.Create(device, connector, null);
                if (editor == null)
                    continue;
                editor.ConnectorId = connector.ConnectorId;
                editor.ConnectorEditorFrame = this;
                _editors.Add(editor);
            }
        }

        /// <summary>After an editor's pages changed (UpdatePages, the editor the sender): the device editor shows the
        /// editors' pages again.</summary>
        public event EventHandler PagesChanged;

        public void UpdatePages(IBaseDeviceEditor editor)
        {
            PagesChanged?.Invoke(editor, EventArgs.Empty);
        }

        public void Reload()
        {
            foreach (IConnectorEditor editor in _editors)
                editor.Reload();
        }

        /// <summary>Hands the position to the editors with positions, in turn; the page of the first that shows it, or null.</summary>
        public IEditorPage Select(long lPosition, int nOffset, int nLength)
        {
            foreach (IBaseDeviceEditor2 editor in _editors.OfType<IBaseDeviceEditor2>())
            {
                IEditorPage page = editor.Select(lPosition, nOffset, nLength);
                if (page != null)
                    return page;
            }
            return null;
        }

        public void Save(bool bCommit)
        {
            foreach (IConnectorEditor editor in _editors)
                editor.Save(bCommit);
        }

        public IConnector GetConnector(int nConnectorId, bool bToModify)
        {
            IDeviceObject device = _frame.GetDeviceObject(bToModify);
            if (device == null)
                return null;
            foreach (IConnector connector in device.Connectors)
            {
                if (connector.ConnectorId == nConnectorId)
                    return connector;
            }
            return null;
        }

        public IDeviceObject GetAssociatedDeviceObject(bool bToModify)
        {
            return _frame.GetDeviceObject(bToModify);
        }

        public IEditor Editor
        {
            get { return _frame.Editor; }
        }

        public event EventHandler OnlineStateChanged;

        public event ParameterChangedEventHandler ParameterChanged;

        /// <summary>Like ParameterChanged, not raised: the stand-in frame doesn't watch the device's parameters.</summary>
        public event ParameterEventHandler ParameterAdded;

        public event ParameterEventHandler ParameterRemoved;

        public Control Control
        {
            get { return _frame.Control; }
        }

        public Control[] Panes
        {
            get { return _frame.Panes; }
        }

        public Icon SmallIcon
        {
            get { return _frame.SmallIcon; }
        }

        public Icon LargeIcon
        {
            get { return _frame.LargeIcon; }
        }

        public string Caption
        {
            get { return _frame.Caption; }
        }

        public string Description
        {
            get { return _frame.Description; }
        }

        public DockingPosition DefaultDockingPosition
        {
            get { return _frame.DefaultDockingPosition; }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return _frame.PossibleDockingPositions; }
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return _frame.CanExecuteStandardCommand(commandGuid);
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            _frame.ExecuteStandardCommand(commandGuid);
        }

        #region IEditorView: the frame stands for the device editor it belongs to

        Guid IEditor.ObjectGuid
        {
            get { return _frame.Editor.ObjectGuid; }
        }

        int IEditor.ProjectHandle
        {
            get { return _frame.Editor.ProjectHandle; }
        }

        void IEditor.SetObject(int nProjectHandle, Guid objectGuid)
        {
            _frame.Editor.SetObject(nProjectHandle, objectGuid);
        }

        IMetaObject IEditor.GetObjectToRead()
        {
            return _frame.Editor.GetObjectToRead();
        }

        IMetaObject IEditor.GetObjectToModify()
        {
            return _frame.Editor.GetObjectToModify();
        }

        void IEditor.Save(bool bCommit)
        {
            _frame.Editor.Save(bCommit);
        }

        void IEditor.Reload()
        {
            _frame.Editor.Reload();
        }

        void IEditorView.Select(long nPosition, int nLength)
        {
            ((IEditorView)_frame).Select(nPosition, nLength);
        }

        void IEditorView.Mark(long nPosition, int nLength, object tag)
        {
        }

        void IEditorView.UnmarkAll(object tag)
        {
        }

        void IEditorView.GetSelection(out long nPosition, out int nLength)
        {
            nPosition = -1;
            nLength = 0;
        }

        int IEditorPositionComparer.ComparePositions(long nPosition1, long nPosition2)
        {
            return nPosition1.CompareTo(nPosition2);
        }

        #endregion
    }
}
