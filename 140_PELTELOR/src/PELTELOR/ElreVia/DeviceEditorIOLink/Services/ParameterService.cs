/*
 * Describes one IO-Link parameter request by index and subindex, with optional data bytes. It
 * writes its payload into the handler's request and turns the handler's raw answer into a
 * ParameterServiceCallback call. The handler reads Service and Callback when it sends a request
 * and when the answer arrives.
 */
using System;

using PELTELOR.ElreVia.Core.Online;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorIOLink.Messages;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;


namespace PELTELOR.ElreVia.DeviceEditorIOLink.Services
{
	/// <summary>
	/// <para>Parameter Service</para>
	/// </summary>
	public partial class ParameterService : IIOLinkService
	{
		private IOLinkServices service;
		private int index;
		private int subindex;
		private object sender;
		private byte[] data;
		private ParameterServiceCallback callback;


        #region IIOLinkService Members

        public IOLinkServices Service
        {
            get { return service; }
            set { service = value; }
        }
        
        public Int32 Index
	    {
		    get { return index; }
	    }

	    public Int32 Subindex
	    {
		    get { return subindex; }
	    }

	    public object Sender
	    {
		    get { return sender; }
            set { sender = value; }
	    }

	    public byte[] Data
	    {
            get { return data; }
            set { data = value; }
	    }

	    public IIOLinkServiceCallback Callback
	    {
		    // Returns a new delegate bound to cb on every read. cb casts the result byte to
		    // ParameterServiceResult and passes the stored sender along.
		    get { return new IIOLinkServiceCallback(cb); }
	    }

        #endregion

		public ParameterService(IOLinkServices service, int index, int subindex, object sender, ParameterServiceCallback callback)
		{
			this.service = service;
			this.index = index;
			this.subindex = subindex;
			this.sender = sender;
			this.callback = callback;
            this.Data = null;
		}

        #region IIOLinkService Members

        /// <summary>
		/// Fill the writer. 
		/// </summary>
		/// <param name="dnw">Writer.</param>
		public void GetService(IDataNodeWriter dnw)
	    {
		    // Payload: index as 2 bytes, subindex as 1 byte, data length as 1 byte, then the data.
		    // Convert.ToUInt16 and Convert.ToByte throw OverflowException for an index outside
		    // 0..65535, a subindex outside 0..255, or more than 255 data bytes.
		    dnw.Write(System.Convert.ToUInt16(index));
		    dnw.Write(System.Convert.ToByte(subindex));
            if ((Data != null) && (Data.Length > 0))
		    {
			    dnw.Write(System.Convert.ToByte(Data.Length));
			    dnw.Write(Data);
		    }
		    else
		    {
			    // Null data and empty data both send length 0 with no data bytes.
			    dnw.Write(System.Convert.ToByte(0));
		    }
	    }

	    public void cb(byte result, byte[] values)
        {
            callback(((ParameterServiceResult)result), sender, values);
	    }

        #endregion
    }
}
