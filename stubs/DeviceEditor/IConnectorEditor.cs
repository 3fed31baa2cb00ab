// Part of the stand-in for the platform: the connector editors of the device editor (the pages that a
// factory, the best match for one connector of the device, makes for it) and the frame they edit in.
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    /// <summary>Whether the parameter (id, path of its sub element) is hidden from the generic editor.</summary>
    public delegate bool HideParameterDelegate(int nParameterId, string[] componentPath);

    public interface IConnectorEditor
    {
        /// <summary>The frame of the device editor; set before Reload.</summary>
        IConnectorEditorFrame ConnectorEditorFrame { get; set; }

        /// <summary>The id of the connector whose parameters the editor edits.</summary>
        int ConnectorId { get; set; }

        /// <summary>Whether the generic (parameter) pages of the connector are left out.</summary>
        bool HideGenericEditor { get; }

        IEditorPage[] Pages { get; }

        HideParameterDelegate GetParameterFilter();

        void Reload();

        void Save(bool bCommit);
    }

    public interface IConnectorEditorFactory
    {
        /// <summary>How well the factory fits the connector: -1 not at all, higher is better.</summary>
        int GetMatch(IDeviceObject deviceObject, IConnector connector);

        IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter);
    }

    /// <summary>The frame of an editor of parameters, which tells when a parameter of its device changed.</summary>
    public interface IParameterSetEditorFrame
    {
        /// <summary>After a parameter of the editor's device changed.</summary>
        event ParameterChangedEventHandler ParameterChanged;
    }

    /// <summary>A frame that can build the pages of one of its editors again (after the editor's page layout changed).</summary>
    public interface IParameterSetEditorFrame2 : IParameterSetEditorFrame
    {
        void UpdatePages(IBaseDeviceEditor editor);
    }

    public interface IConnectorEditorFrame : PELTELOR.ElreVia.Core.Views.IView, IParameterSetEditorFrame
    {
        /// <summary>The connector of the id of the editor's device (to modify: taken for change), null where there is none.</summary>
        IConnector GetConnector(int nConnectorId, bool bToModify);

        IDeviceObject GetAssociatedDeviceObject(bool bToModify);

        PELTELOR.ElreVia.Core.Objects.IEditor Editor { get; }

        event System.EventHandler OnlineStateChanged;

        /// <summary>After a parameter was added to a connector of the editor's device.</summary>
        event ParameterEventHandler ParameterAdded;

        /// <summary>After a parameter was removed from a connector of the editor's device.</summary>
        event ParameterEventHandler ParameterRemoved;
    }
}
