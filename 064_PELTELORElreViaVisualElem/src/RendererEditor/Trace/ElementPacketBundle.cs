/*
 * Pairs a trace packet with the visual element it belongs to, as the object held in a
 * property-view cell and read by the trace renderer and the trace editor. Both fields are marked
 * for no duplication, and only the packet carries a serialization name.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem.Trace.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Trace
{
    [TypeGuid("{DF0AEF0C-343A-4E00-B688-501971292A8D}")]
    [StorageVersion("3.5.2.0")]
    public sealed class ElementPacketBundle : GenericObject2, ITraceMgrPacketContainer
    {
        [DefaultDuplication(DuplicationMethod.None)]
        private GenericVisualElem _element; 

        [DefaultSerialization("Packet")]
        [DefaultDuplication(DuplicationMethod.None)]
        [StorageVersion("3.5.2.0")]
        private TraceMgrPacket _packet;
        #region ITraceMgrPacketContainer Members

        public ElementPacketBundle()
        {
        }
        
        internal ElementPacketBundle(TraceMgrPacket packet)
        {
            _packet = packet;
        }   
        /// <summary>
        /// The setter casts with as, so assigning an ITraceMgrPacket that is not a TraceMgrPacket
        /// stores null.
        /// </summary>
        public ITraceMgrPacket Packet
        {
            get
            {
                return _packet as ITraceMgrPacket;
             }
            set
            {
                _packet = value as TraceMgrPacket;         
            }
        }      
        /// <summary>
        /// Likewise only a GenericVisualElem is kept; any other IVisualElem leaves the field null.
        /// </summary>
        public IVisualElem Element
        {
            get
            {
                return _element as IVisualElem;
            }
            set
            {
                _element = value as GenericVisualElem;
            }
        }
        #endregion
    }
}
