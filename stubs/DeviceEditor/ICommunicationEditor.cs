// Part of the stand-in for the platform: the communication pages of the device editor, which a factory
// (found by its TypeGuid, the best match for the device) makes for a device that allows direct
// communication, and the events of the active path they set.
using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor
{
    public interface ICommunicationEditor
    {
        /// <summary>The frame of the device editor; set before Pages is read.</summary>
        IDeviceEditorFrame DeviceEditorFrame { get; set; }

        /// <summary>Whether the generic (parameter) pages of the device are left out.</summary>
        bool HideGenericEditor { get; }

        IEditorPage[] Pages { get; }

        void Reload();

        void Save(bool bCommit);
    }

    public interface IDeviceCommunicationEditorFactory
    {
        /// <summary>How well the factory fits the device: -1 not at all, higher is better.</summary>
        int GetMatch(IDeviceObject deviceObject);

        ICommunicationEditor Create(IDeviceObject deviceObject);
    }

    /// <summary>Before the active path changes; a handler vetoes by setting the exception.</summary>
    public delegate void BeforeActivePathChangedEventHandler(object sender, CancelEventArgsEx e);

    public delegate void ActivePathChangedEventHandler(object sender, EventArgs e);

    public interface IDeviceCommunicationEditor
    {
        event BeforeActivePathChangedEventHandler BeforeActivePathChanged;

        event ActivePathChangedEventHandler ActivePathChanged;
    }

    public interface IDeviceCommunicationEditor2 : IDeviceCommunicationEditor { }

    /// <summary>The editor of a device editor view, which knows its page in front.</summary>
    public interface IEditorFrameBase
    {
        IEditorPage GetActiveEditorPage();
    }
}
