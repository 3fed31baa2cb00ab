/*
 * Decodes a request to call a method or property on a hosted ActiveX control and carries it out
 * when the command executes. The reading constructor parses the control ID, method ID, member
 * name, flags, typed arguments and, when flags is 2, a result descriptor. GetObjectFromTypeClass
 * turns each argument's bytes into a boxed value and marks unsupported types invalid. Execute
 * looks up the control and its COM type in the NativeControlManager that
 * CreateNativeControlCommand stored in the renderer's VisuStateData, walks a dotted name to the
 * target object, tries a method call and then falls back to a property get or set. When a result
 * is requested, SendResult encodes it with GetByteArrayFromResult and posts it back through the
 * online renderer, and failures become warnings in the message storage.
 */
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
        /// <summary>
        /// Element ID under which CreateNativeControlCommand registered the control and its type;
        /// it is also tagged onto the posted result.
        /// </summary>
        uint                    m_dwID;
        /// <summary>
        /// Read from the stream and only echoed back with the result event; it is never used to
        /// pick the member.
        /// </summary>
        uint                    m_dwMethodID;
        /// <summary>
        /// Member to call, which may be a dotted path such as "Doc.Page.Print" that Execute
        /// resolves one segment at a time.
        /// </summary>
        string                  m_stMethodName;
        /// <summary>
        /// Only the value 2 is tested: it makes the constructor read a result descriptor, makes
        /// SendResult post the result and turns the property fallback into a get instead of a set.
        /// </summary>
        uint                    m_dwFlags;
        /// <summary>
        /// Decoded arguments in stream order; a single entry with bValid false makes Execute drop
        /// the whole argument list.
        /// </summary>
        NativeControlParam[]    m_Paramters;
        /// <summary>
        /// Filled only when flags is 2; its dwType picks the byte encoding of the result and its
        /// dwSize bounds string results.
        /// </summary>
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
            // After the ID, fields follow strictly in stream order: method ID, 16-bit name length,
            // name in the system default code page, flags, 16-bit argument count, the arguments,
            // then the optional result descriptor; the sender must write them in the same order.
            m_dwMethodID = rh.ReadDWord();
            ushort length = rh.ReadWord();
            m_stMethodName = rh.ReadString( length, System.Text.Encoding.Default);
            m_dwFlags = rh.ReadDWord();

            // get parameters
            ushort count = rh.ReadWord();
            // A count of 0 gives an empty array, which Execute treats as a call with no arguments.
            m_Paramters =  new NativeControlParam[count];
            for( int i=0; i < count; i++)
            {
                // Each argument is a type code, a size and then the value; the size field is
                // always present, but only the String and WString cases use it as the number of
                // bytes to read.
                m_Paramters[i].dwType = rh.ReadDWord();
                m_Paramters[i].dwSize = rh.ReadDWord();
                // Passed by ref so GetObjectFromTypeClass can set bValid on this array element
                // directly.
                m_Paramters[i].obj = GetObjectFromTypeClass( ref m_Paramters[i], rh);
            }

            // if a result is requested, get result info
            if( m_dwFlags == 2)
            {            
                // The result descriptor has no value bytes; it only shapes how
                // GetByteArrayFromResult encodes the return value.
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
            // Posts only when flags is 2 and the renderer is an IOnlineEditorRenderer2; an
            // exception from encoding propagates to Execute, which files it as a warning because
            // the call itself already succeeded.
            if( m_dwFlags == 2 && rend is IOnlineEditorRenderer2)
            {
                IOnlineEditorRenderer2 ren = (IOnlineEditorRenderer2)rend;
                byte[] resultArray = GetByteArrayFromResult( result);
                // The event carries the control ID and method ID alongside the encoded bytes, with
                // an empty rectangle.
                ren.PostEvent( 515, m_dwID, m_dwMethodID, Rectangle.Empty, resultArray);
            }
        }

        /// <summary>
        /// Convert parameter value into byte array
        /// </summary>
        /// <param name="result">the parameter value</param>
        /// <returns>the converted byte array</returns>
        private byte[] GetByteArrayFromResult( object result)
        {
            // Stays null for type codes not listed below, so such results are posted with no data.
            byte[] bytes = null;

            // Each case unboxes, so the boxed result must be exactly the listed CLR type: an Int
            // result that comes back boxed as int, for example, throws InvalidCastException, which
            // Execute reports as a warning.
            switch( (TypeClass)m_ResultParameter.dwType)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                    // BitConverter writes in the machine's byte order; a bool becomes a single
                    // byte.
                    bytes = BitConverter.GetBytes((bool)result);
                    break;

                case TypeClass.Byte:
                case TypeClass.USInt:
                    bytes = BitConverter.GetBytes((byte)result);
                    break;

                case TypeClass.SInt:
                    bytes = BitConverter.GetBytes((sbyte)result);
                    break;

                case TypeClass.Word:
                case TypeClass.UInt:
                    bytes = BitConverter.GetBytes((ushort)result);
                    break;

                case TypeClass.Int:
                    bytes = BitConverter.GetBytes((short)result);
                    break;

                case TypeClass.DInt:
                    bytes = BitConverter.GetBytes((int)result);
                    break;

                case TypeClass.LInt:
                    bytes = BitConverter.GetBytes((long)result);
                    break;

                case TypeClass.DWord:
                case TypeClass.UDInt:
                    bytes = BitConverter.GetBytes((uint)result);
                    break;

                case TypeClass.LWord:
                case TypeClass.ULInt:
                    bytes = BitConverter.GetBytes((ulong)result);
                    break;

                case TypeClass.Real:
                    bytes = BitConverter.GetBytes((float)result);
                    break;

                case TypeClass.LReal:
                    bytes = BitConverter.GetBytes((double)result);
                    break;

                case TypeClass.String:
                    // String results fill a buffer of exactly dwSize bytes and keep the last byte
                    // for a terminator: with dwSize 5 and "HELLO WORLD", strLen is min(11, 4) = 4,
                    // four bytes are copied and bytes[4] becomes 0.
                    bytes = new byte[m_ResultParameter.dwSize];
                    byte[] strBytes = Encoding.Default.GetBytes(result.ToString());
                    // Math.Max covers dwSize 0, where bytes.Length - 1 is -1: strLen becomes 0,
                    // and the array stays empty because the check below fails.
                    int strLen = Math.Max(0, Math.Min(strBytes.Length, bytes.Length - 1));
                    Array.Copy(strBytes, bytes, strLen);
                    if( strLen < bytes.Length)
                        bytes[strLen] = 0;
                    break;

                case TypeClass.WString:
                    // WString reserves two bytes for a UTF-16 terminator and rounds down to an
                    // even count so no character is split: with dwSize 7 and "ABCDEF" (12 bytes),
                    // min(12, 5) = 5 becomes 4, two characters are copied and bytes[4] is set to
                    // 0.
                    bytes = new byte[m_ResultParameter.dwSize];
                    byte[] wstrBytes = Encoding.Unicode.GetBytes(result.ToString());
                    int wstrLen = Math.Max(0, Math.Min(wstrBytes.Length, bytes.Length - 2)) & ~1;
                    Array.Copy(wstrBytes, bytes, wstrLen);
                    // Only the low terminator byte is written; the high byte is already 0 because
                    // a new array is zero-filled.
                    if( wstrLen < bytes.Length)
                        bytes[wstrLen] = 0;
                    break;
            }

            return bytes;
        }

        /// <summary>
        /// Add a warning message to the message storage
        /// </summary>
        /// <param name="msg">message text</param>
        private void AddErrorMessage( string msg)
        {
            // A new message category instance is created on each call, and the warning is filed
            // with an empty object GUID and -1 in the slot where CreateNativeControlCommand passes
            // a project handle.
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
            // Returns the argument boxed as the CLR type that matches the type code; bValid on the
            // caller's entry is set to true first and is cleared only for codes not handled below.
            object          value = null;
            string          stValue = string.Empty;

            param.bValid = true;

            switch( (TypeClass)param.dwType)
            {
                case TypeClass.Bool:
                case TypeClass.Bit:
                    // Any non-zero byte counts as true.
                    value = (rh.ReadByte() != 0);
                    break;

                case TypeClass.Byte:
                case TypeClass.USInt:
                    value = rh.ReadByte();
                    break;

                case TypeClass.SInt:
                    // The byte is reinterpreted as signed, so 200 becomes -56.
                    value = (sbyte) rh.ReadByte();
                    break;

                case TypeClass.Word:
                case TypeClass.UInt:
                    value = rh.ReadWord();
                    break;

                case TypeClass.Int:
                    value = (short)rh.ReadWord();
                    break;

                case TypeClass.DInt:
                    // The 32-bit word is reinterpreted as signed.
                    value = (int)rh.ReadDWord();
                    break;

                case TypeClass.LInt:
                    value = (long)rh.ReadLWord();
                    break;

                case TypeClass.DWord:
                case TypeClass.UDInt:
                    value = rh.ReadDWord();
                    break;

                case TypeClass.LWord:
                case TypeClass.ULInt:
                    value = rh.ReadLWord();
                    break;

                case TypeClass.Real:
                    value = rh.ReadReal();
                    break;

                case TypeClass.LReal:
                    value = rh.ReadLReal();
                    break;

                case TypeClass.String:
                    // dwSize is the byte count to read, so a fixed-size buffer is consumed whole
                    // even when the text is shorter.
                    stValue = rh.ReadString((int)param.dwSize, Encoding.Default);
                    // Remove(index) cuts everything from the first NUL onward, so text followed by
                    // NUL padding keeps only the text, and the loop ends after one pass.
                    while( stValue.IndexOf( '\0') >= 0)
                        stValue = stValue.Remove( stValue.IndexOf('\0'));
                    value = stValue;
                    break;

                case TypeClass.WString:
                    // Works the same as String but reads UTF-16; dwSize is passed unchanged to
                    // ReadWString.
                    stValue = rh.ReadWString((int)param.dwSize, Encoding.Unicode);
                    while( stValue.IndexOf( '\0') >= 0)
                        stValue = stValue.Remove( stValue.IndexOf('\0'));
                    value = stValue;
                    break;

                // These types stay valid but yield null and consume no value bytes, so the next
                // argument's type code follows directly after this one's size field.
                case TypeClass.Time:
                case TypeClass.Date:
                case TypeClass.DateAndTime:
                case TypeClass.TimeOfDay:
                case TypeClass.Array:
                case TypeClass.LTime:
                    // accepted, but no value is read
                    break;

                default:
                    // Unknown codes read nothing and mark the entry invalid, which makes Execute
                    // drop all arguments.
                    param.bValid = false;
                    break;
            }

            return value;
        }

        /// <summary>
        /// short cut for implementation of command pattern
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="rend">Online- or OfflineEditorRenderer</param>
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // Relies on CreateNativeControlCommand having stored a VisuStateData in rend.Data; the
            // assert fires only in debug builds.
            Debug.Assert( rend.Data != null && rend.Data is VisuStateData);
            VisuStateData state = rend.Data as VisuStateData;
            // Without a manager no control was ever created, so the command does nothing.
            if( state.NativeControlManager != null)
            {
                // find type
                Type clsType = state.NativeControlManager.FindType( m_dwID);

                // find activex control for method call
                ActiveXControl ctrl = (ActiveXControl)state.NativeControlManager.FindControl( m_dwID);

                // Stays true while the method attempt counts as having run; when it turns false,
                // the member is retried as a property.
                bool bMethod = true;

                // translate parameters to array
                object[] parameters = null;
                // With no arguments, parameters stays null, which InvokeMember treats as an empty
                // argument list.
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
                            // One invalid argument discards the whole list, and after the warning
                            // is filed the call still goes ahead with no arguments.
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
                // Null means the member is resolved on the control itself; otherwise this holds
                // the object reached through the leading path segments.
                object target = null;
                // Walks all but the last segment: for "Doc.Page.Print", Doc is read as a property
                // of the control, Page is invoked as a method on that result with the same
                // arguments, and Print is left for the call below.
                while( methodList.Length > 1)
                {
                    // get property as .net-object
                    if( target == null)
                    {
                        target = clsType.InvokeMember(  methodList[0], 
                                                    BindingFlags.GetProperty,
                                                    null, 
                                                    ctrl.GetOcx(), 
                                                    null);
                    }
                    else
                    {
                        // get member as .net-object
                        target = target.GetType().InvokeMember(   methodList[0], 
                                                            BindingFlags.InvokeMethod,
                                                            null, 
                                                            target, 
                                                            parameters);
                    }

                    // read the rest of the methodname
                    stMethodName = stMethodName.Substring( stMethodName.IndexOf( '.') + 1);
                    // Splitting the shortened name again leaves one fewer segment on each pass,
                    // which ends the loop.
                    methodList = stMethodName.Split( '.');
                }

                // try invoke mehtod
                bool bInvoked = false;
                try
                {
                    object result = null;
                    // A null target means the name had no dot, so the full m_stMethodName equals
                    // methodList[0].
                    if( target == null)
                    {
                        // on control object
                        result = clsType.InvokeMember( m_stMethodName, BindingFlags.InvokeMethod, null, ctrl.GetOcx(), parameters );
                    }
                    else
                    {
                        // on additional object
                        result = target.GetType().InvokeMember( methodList[0], BindingFlags.InvokeMethod, null, target, parameters );
                    }
                    // Set before SendResult so the catch can tell a failed call from a failed
                    // result post.
                    bInvoked = true;
                    SendResult( result, rend);
                }
                catch(Exception ex) 
                {
                    // If the call itself threw, bInvoked is false, no warning is filed yet and the
                    // name is retried as a property; if only SendResult threw, the warning is
                    // filed and there is no retry.
                    bMethod = bInvoked;
                    if( bInvoked)
                        AddErrorMessage( ex.Message);
                }

                if( !bMethod)
                {
                    // try property
                    try
                    {
                        // Without a requested result, the arguments are written as the property
                        // value; with flags 2, the property is read instead.
                        BindingFlags flags = BindingFlags.SetProperty;
                        if( m_dwFlags == 2)
                        {
                            flags = BindingFlags.GetProperty;
                        }

                        // try invoke property
                        object result = null;
                        if( target == null)
                        {
                            // on control object
                            result = clsType.InvokeMember( methodList[0], flags, null, ctrl.GetOcx(), parameters );
                        }
                        else
                        {
                            // on additional object
                            result = target.GetType().InvokeMember( methodList[0], flags, null, target, parameters );
                        }
                        // For a set, flags is not 2, so SendResult posts nothing.
                        SendResult( result, rend);
                    }
                    catch(Exception ex) 
                    {
                        bMethod = false;
                        // Reached when both the method and the property attempt failed; only this
                        // second exception's message is reported.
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
            // Exposes the element ID through the serialization and duplication attributes above.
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
            // Exposes the member name, dotted or not, through the serialization and duplication
            // attributes above.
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
            // Debug text that shows only the ID and the raw member name.
            return string.Format( "CallNativeControlMethodCommand:\n\tID: {0}, Name: {1}", 
                                    m_dwID,
                                    m_stMethodName);
        }
    }
}
