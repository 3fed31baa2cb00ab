/*
 * Keeps a visual element painter type that can still be found by its type GUID, but it performs no
 * drawing. Its only method, DrawElement, always throws NotImplementedException and never returns a
 * paint command stream, whatever element type or description it is given.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.POUImage;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.WorkspaceObject;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    [Obsolete("This class is obsolete and only included for compatibility reasons. The implementation will simply thrown an exception.")]
    [TypeGuid("{5C073473-4FDE-41E6-95C9-4B37A75CF494}")]
    public class VisualElementPainter : IVisualElementPainter
    {
        /// <summary>
        /// Neither argument is read. Any call, including one with null arguments, ends in the same
        /// NotImplementedException, so callers must not expect a stream back.
        /// </summary>
        public IOfflinePaintCommandStream DrawElement(string stElementType, ITypeNodeTree elemDesc)
        {
            throw new NotImplementedException("The method DrawElement is not implemented because the feature of drawing visualizations for the editor now uses a different mechanism");
        }
    }
}
