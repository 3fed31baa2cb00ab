using System;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualEditor;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Call method of Com-Object
    /// </summary>
    [TypeGuid("{74E4FCC5-7946-4ba7-8102-71A9FFE36FCC}"), StorageVersion("3.4.3.0")] 
    public class CallNativeControlMethodCommand : CommandBase
    {
        uint                    m_dwID;
        uint                    m_dwMethodID;
        string                  m_stMethodName;
        uint                    m_dwFlags;
        NativeControlParam[]    m_Paramters;
        NativeControlParam      m_ResultParameter;

        /// <summary>
        /// Default Ctor
        /// </summary>
        public CallNativeControlMethodCommand()
            : base()
        {
        }

        /// <summary>
        /// Filling Ctor
        /// </summary>
        /// <param name="rh">Read Helper from Byte array people</param>
        public CallNativeControlMethodCommand( ReadHelper rh)
            : base()
        {
            // fill general info
            m_dwID = rh.ReadDWord();
            m_dwMethodID = rh.ReadDWord();
            ushort length = rh.ReadWord();
            m_stMethodName = rh.ReadString( (int)length, System.Text.Encoding.Default);
            m_dwFlags = rh.ReadDWord();

            // get parameters
            ushort count = rh.ReadWord();
            m_Paramters =  new NativeControlParam[count];
            for( int i=0; i < count; i++)
            {
                m_Paramters[i].dwType = rh.ReadDWord();
                m_Paramters[i].dwSize = rh.ReadDWord();
                m_Paramters[i].obj = GetObjectFromTypeClass( ref m_Paramters[i], rh);
            }

            // if a result is requested, get result info
            if( m_dwFlags == 2)
            {            
                m_ResultParameter.dwType = rh.ReadDWord();
                m_ResultParameter.dwSize = rh.ReadDWord();
            }
        }

        /// <summary>
        /// Send result value to the symbol server
        /// </summary>
        /// <param name="result">result of the operation</param>
        /// <param name="rend">Online- or OfflineEditorRenderer</param>
        private void SendResult( object result, IVisualEditorRenderer rend)
        {
            if( m_dwFlags == 2 && rend is IOnlineEditorRenderer2)
            {
                IOnlineEditorRenderer2 ren = (IOnlineEditorRenderer2)rend;
                byte[] resultArray = GetByteArrayFromResult( result);
                ren.PostEvent( 515, m_dwID, m_dwMethodID, Rectangle.Empty, resultArray);
            }
        }

        /// <summary>
        /// Convert parameter value into byte array
        /// </summary>
        /// <param name="obj">the parameter value</param>
        /// <returns>the converted byte array</returns>
        private byte[] GetByteArrayFromResult( object obj)
        {
            byte[] param = null;

            switch( (TypeClass)m_ResultParameter.dwType)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                    param = BitConverter.GetBytes((bool)obj);
                    break;

                case TypeClass.Byte:
                case TypeClass.USInt:
                    param = BitConverter.GetBytes((byte)obj);
                    break;

                case TypeClass.SInt:
                    param = BitConverter.GetBytes((sbyte)obj);
                    break;

                case TypeClass.Word:
                case TypeClass.UInt:
                    param = BitConverter.GetBytes((ushort)obj);
                    break;

                case TypeClass.Int:
                    param = BitConverter.GetBytes((short)obj);
                    break;

                case TypeClass.DInt:
                    param = BitConverter.GetBytes((int)obj);
                    break;

                case TypeClass.LInt:
                    param = BitConverter.GetBytes((long)obj);
                    break;

                case TypeClass.DWord:
                case TypeClass.UDInt:
                    param = BitConverter.GetBytes((uint)obj);
                    break;

                case TypeClass.LWord:
                case TypeClass.ULInt:
                    param = BitConverter.GetBytes((ulong)obj);
                    break;

                case TypeClass.Real:
                    param = BitConverter.GetBytes((float)obj);
                    break;

                case TypeClass.LReal:
                    param = BitConverter.GetBytes((double)obj);
                    break;

                case TypeClass.String:
                    param = new byte[m_ResultParameter.dwSize];
                    byte[] strBytes = Encoding.Default.GetBytes(obj.ToString());
                    int strLen = Math.Max(0, Math.Min(strBytes.Length, param.Length - 1));
                    Array.Copy(strBytes, param, strLen);
                    if( strLen < param.Length)
                        param[strLen] = 0;
                    break;

                case TypeClass.WString:
                    param = new byte[m_ResultParameter.dwSize];
                    byte[] wstrBytes = Encoding.Unicode.GetBytes(obj.ToString());
                    int wstrLen = Math.Max(0, Math.Min(wstrBytes.Length, param.Length - 2)) & ~1;
                    Array.Copy(wstrBytes, param, wstrLen);
                    if( wstrLen < param.Length)
                        param[wstrLen] = 0;
                    break;
            }

            return param;
        }

        /// <summary>
        /// Add a warning message to the message storage
        /// </summary>
        /// <param name="msg">message text</param>
        private void AddErrorMessage( string msg)
        {
            IMessageCategory msgCat = (IMessageCategory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance( Guids.VisualMessageCategory);
            SystemInstances.MessageStorage.AddMessage( msgCat, new VisualMessage( Guid.Empty, -1, msg, Severity.Warning));
        }

        /// <summary>
        /// Analyze parameter type
        /// </summary>
        /// <param name="param">parameter type</param>
        /// <param name="rh">Read Helper from Byte array people</param>
        /// <returns>parameter value</returns>
        private object GetObjectFromTypeClass( ref NativeControlParam param, ReadHelper rh)
        {
            object          obj = null;
            string          str = string.Empty;

            param.bValid = true;

            switch( (TypeClass)param.dwType)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                    obj = (rh.ReadByte() != 0);
                    break;

                case TypeClass.Byte:
                case TypeClass.USInt:
                    obj = rh.ReadByte();
                    break;

                case TypeClass.SInt:
                    obj = (sbyte) rh.ReadByte();
                    break;

                case TypeClass.Word:
                case TypeClass.UInt:
                    obj = rh.ReadWord();
                    break;

                case TypeClass.Int:
                    obj = (short)rh.ReadWord();
                    break;

                case TypeClass.DInt:
                    obj = (int)rh.ReadDWord();
                    break;

                case TypeClass.LInt:
                    obj = (long)rh.ReadLWord();
                    break;

                case TypeClass.DWord:
                case TypeClass.UDInt:
                    obj = rh.ReadDWord();
                    break;

                case TypeClass.LWord:
                case TypeClass.ULInt:
                    obj = rh.ReadLWord();
                    break;

                case TypeClass.Real:
                    obj = rh.ReadReal();
                    break;

                case TypeClass.LReal:
                    obj = rh.ReadLReal();
                    break;

                case TypeClass.String:
                    str = rh.ReadString((int)param.dwSize, Encoding.Default);
                    while( str.IndexOf( '\0') >= 0)
                        str = str.Remove( str.IndexOf('\0'));
                    obj = str;
                    break;

                case TypeClass.WString:
                    str = rh.ReadWString((int)param.dwSize, Encoding.Unicode);
                    while( str.IndexOf( '\0') >= 0)
                        str = str.Remove( str.IndexOf('\0'));
                    obj = str;
                    break;

                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                case TypeClass.TimeOfDay:
                case TypeClass.Array:
                case TypeClass.LTime:
                    // accepted, but no value is read
                    break;

                default:
                    param.bValid = false;
                    break;
            }

            return obj;
        }

        /// <summary>
        /// short cut for implementation of command pattern
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="rend">Online- or OfflineEditorRenderer</param>
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            Debug.Assert( rend.Data != null && rend.Data is VisuStateData);
            VisuStateData state = rend.Data as VisuStateData;
            if( state.NativeControlManager != null)
            {
                // find type
                Type clsType = state.NativeControlManager.FindType( m_dwID);

                // find activex control for method call
                ActiveXControl ctrl = (ActiveXControl)state.NativeControlManager.FindControl( m_dwID);

                bool bMethod = true;

                // translate parameters to array
                object[] parameters = null;
                if( m_Paramters.Length > 0)
                {
                    parameters = new object[m_Paramters.Length];
                    for( int i=0; i < m_Paramters.Length; i++)
                    {
                        if( m_Paramters[i].bValid)
                        {
                            parameters[i] = m_Paramters[i].obj;
                        }
                        else
                        {
                            parameters = null;
                            IMessageCategory msgCat = (IMessageCategory)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance( Guids.VisualMessageCategory);                           
                            string msg = SystemInstances.Engine.ResourceManager.GetString (typeof (Strings), "InvalidMethodCallParameters");
                            SystemInstances.MessageStorage.AddMessage( msgCat, new VisualMessage( Guid.Empty, -1, msg, Severity.Warning));
                            break;
                        }
                    } //  parameters translate loop
                } // if parameters

                string stMethodName = m_stMethodName;

                // search variable - control.variable.setProperty or function - control.function
                string[] methodList = stMethodName.Split( '.');
                object var = null;
                while( methodList.Length > 1)
                {
                    // get property as .net-object
                    if( var == null)
                    {
                        var = clsType.InvokeMember(  methodList[0], 
                                                    BindingFlags.GetProperty,
                                                    null, 
                                                    ctrl.GetOcx(), 
                                                    null);
                    }
                    else
                    {
                        // get member as .net-object
                        var = var.GetType().InvokeMember(   methodList[0], 
                                                            BindingFlags.InvokeMethod,
                                                            null, 
                                                            var, 
                                                            parameters);
                    }

                    // read the rest of the methodname
                    stMethodName = stMethodName.Substring( stMethodName.IndexOf( '.') + 1);
                    methodList = stMethodName.Split( '.');
                }

                // try invoke mehtod
                bool bInvoked = false;
                try
                {
                    object obj = null;
                    if( var == null)
                    {
                        // on control object
                        obj = clsType.InvokeMember( m_stMethodName, BindingFlags.InvokeMethod, null, ctrl.GetOcx(), parameters );
                    }
                    else
                    {
                        // on additional object
                        obj = var.GetType().InvokeMember( methodList[0], BindingFlags.InvokeMethod, null, var, parameters );
                    }
                    bInvoked = true;
                    SendResult( obj, rend);
                }
                catch(Exception ex) 
                {
                    bMethod = bInvoked;
                    if( bInvoked)
                        AddErrorMessage( ex.Message);
                }

                if( !bMethod)
                {
                    // try property
                    try
                    {
                        BindingFlags flags = BindingFlags.SetProperty;
                        if( m_dwFlags == 2)
                        {
                            flags = BindingFlags.GetProperty;
                        }

                        // try invoke property
                        object obj = null;
                        if( var == null)
                        {
                            // on control object
                            obj = clsType.InvokeMember( methodList[0], flags, null, ctrl.GetOcx(), parameters );
                        }
                        else
                        {
                            // on additional object
                            obj = var.GetType().InvokeMember( methodList[0], flags, null, var, parameters );
                        }
                        SendResult( obj, rend);
                    }
                    catch(Exception ex) 
                    {
                        bMethod = false;
                        AddErrorMessage( ex.Message);
                    }
                }

            }
        }

        /// <summary>
        /// Getter / Setter
        /// </summary>
        [DefaultSerializationAttribute("CallNativeControlMethodCommandID")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplicationAttribute( DuplicationMethod.Copy)]        
        protected uint ID
        {
            get 
            {
                return m_dwID;
            }
            set
            {
                m_dwID = value;
            }
        }

        /// <summary>
        /// Getter / Setter
        /// </summary>
        [DefaultSerializationAttribute("CallNativeControlMethodCommandMethodName")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplicationAttribute( DuplicationMethod.Copy)]
        protected string MethodName
        {
            get 
            {
                return m_stMethodName;
            }
            set
            {
                m_stMethodName = value;
            }
        }

        /// <summary>
        /// Override Object.ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString ()
        {
            return string.Format( "CallNativeControlMethodCommand:\n\tID: {0}, Name: {1}", 
                                    m_dwID,
                                    m_stMethodName);
        }
    }
}
