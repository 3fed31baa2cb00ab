/*
 * Provides trace editor views: the factory accepts object types that implement ITraceObject,
 * creates a fresh TraceEditor on request, and supplies the localized name, the description and the
 * large and small icons from the engine's resource manager.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.Views;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Trace
{
    [TypeGuid("{591287C5-97F7-4387-8FB8-40F36EFD07CC}")]
    public class TraceFactory : IModelessEditorViewFactory, IEditorViewFactory
    {
        #region IEditorViewFactory Members

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // Only the object type is tested and the embedded types are ignored, so derived types
            // implementing ITraceObject also match.
            return typeof(ITraceObject).IsAssignableFrom(objectType);
        }

        public IEditorView Create(IMetaObjectStub mos)
        {
            // The stub is not used; each call returns a new editor, like the parameterless
            // overload.
            return new TraceEditor();
        }

        public IEditorView Create()
        {
            return new TraceEditor();
        }

        public string Description
        {
            get { return Strings.TraceDescription; }
        }

        public string Name
        {
            get { return Strings.Trace; }
        }

        public Icon LargeIcon
        {
            // GetType() passes the runtime type, so a subclass would pass its own type along with
            // this resource name.
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceLarge.ico"); }
        }

        public Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceSmall.ico"); }
        }

        #endregion
    }
}
