// Part of the stand-in for the platform: the frame's knowledge of the view and editor view factories
// of the loaded parts (IFrame.ViewFactoryManager); the stand-in is in MainFrame.
using System;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IViewFactoryManager
    {
        /// <summary>The TypeGuid of the first editor view factory that accepts the object type, or Guid.Empty.</summary>
        Guid GetDefaultEditorViewFactory(Type objectType, Type[] embeddedObjectTypes);

        /// <summary>The TypeGuids of all editor view factories that accept the object type.</summary>
        Guid[] GetEditorViewFactories(Type objectType, Type[] embeddedObjectTypes);

        /// <summary>The editor view factory with the TypeGuid; throws where none is loaded.</summary>
        IEditorViewFactory GetEditorViewFactory(Guid factoryGuid);

        /// <summary>The TypeGuids of the view factories of the loaded parts.</summary>
        Guid[] ViewFactories { get; }
    }
}
