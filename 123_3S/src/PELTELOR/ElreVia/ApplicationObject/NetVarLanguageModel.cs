using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.ApplicationObject
{
	public class NetVarLanguageModel
	{
        public static string ATTRIBUTE_INIT_ON_ONLCHANGE = "{attribute 'init_on_onlchange'}";

        private ApplicationObject _application;
		private bool _bBeforeCompile;

		/// <summary>
		/// One NetVarProtocol per distinct protocol name, in the order the names were first seen;
		/// AddObject appends to it and the generation methods iterate it in that order.
		/// </summary>
		private ArrayList _alProtocols = new ArrayList();
		private StringBuilder _sbErrors = new StringBuilder();

		/// <summary>
		/// Scanner and token are static, so every instance shares them; CheckDuration resets the
		/// scanner with Initialize before each use.
		/// </summary>
		private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
		private static IToken s_token;


        private ICompilerVersionManager m_compman;
        /// <summary>
        /// Looked up once and cached; it may stay null, in which case AddLanguageModel skips the
        /// GVL-GUID step and CheckVariable uses the application-qualified name.
        /// </summary>
        private ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                if (m_compman == null)
                {
                    m_compman = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                }
                return m_compman;
            }
        }
        static Version s_v34120 = new Version(3, 4, 1, 20);
        static Version s_v34410 = new Version(3, 4, 4, 10);


		public NetVarLanguageModel(ApplicationObject appl, bool bBeforeCompile)
		{
			_application = appl;
			_bBeforeCompile = bBeforeCompile;
		}

		public void AddError(Guid guidObject, string stError)
		{
			_sbErrors.Append("\r\n" + GetMessageGuidPragma(guidObject));
			_sbErrors.Append("\r\n" + GetErrorPragma(stError));
		}


		public void AddObject(NetVarObject nwObject)
		{
			if (nwObject.NetVarProperties == null || nwObject.NetVarProperties.Enabled == false)
				return;

			if (_sbErrors.Length > 0)
				return;

			string stError = string.Empty;


            // check network settings in target
            INetVarTargetSettings nwTS = nwObject.NetVarTargetSettings;
			// With no target settings, the error is reported against the application's GUID rather
			// than against the object's.
			if (nwTS == null)
			{
				_sbErrors.Append("\r\n" + GetMessageGuidPragma(nwObject.Application.MetaObject.ObjectGuid));
				string stError3 = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NetVarTargetSettingsNotFound");
				_sbErrors.Append("\r\n" + GetErrorPragma(stError3));
				return;
			}

			// check network properties
			if (!CheckNetVarProperties(nwObject.NetVarProperties, nwObject.IsSender, nwTS))
			{
				_sbErrors.Append("\r\n" + GetMessageGuidPragma(nwObject.ObjectGuid));
				string stError5 = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InvalidNetVarProperties");
				_sbErrors.Append("\r\n" + GetErrorPragma(stError5));
				return;
			}


			string stProtocol = nwObject.NetVarProperties.ProtocolName;

			// An existing protocol takes the object; an error from it is recorded, but no new
			// protocol or library is created.
			foreach (NetVarProtocol np in _alProtocols)
			{
				if (np.ProtocolName == stProtocol)
				{
					if (!np.AddObject(nwObject, out stError))
						AddError(nwObject.ObjectGuid, stError);
					return;
				}
			}

			// Only the first object of a protocol reaches this point, so the library is inserted
			// once per protocol name.
			INetVarLibrary nwLib = nwObject.Application.InsertLibrary(nwObject.NetVarProperties.ProtocolName);
			if (nwLib == null)
			{
				_sbErrors.Append("\r\n" + GetMessageGuidPragma(nwObject.ObjectGuid));
				string stError4 = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NetVarLibNotFound");
				stError4 = string.Format(stError4, nwTS.GetLibraryDisplayName(stProtocol));
				_sbErrors.Append("\r\n" + GetErrorPragma(stError4));
				return;
			}

			// add object to protocol
			NetVarProtocol np2 = new NetVarProtocol(stProtocol, nwTS, nwLib, MotorolaByteOrder);
			if (!np2.AddObject(nwObject, out stError))
				AddError(nwObject.ObjectGuid, stError);
			// The protocol is kept even when its first AddObject failed; that failure has already
			// set the error flag.
			_alProtocols.Add(np2);
		}



		/// <summary>
		/// create xml code
		/// </summary>
		public bool AddLanguageModel(XmlWriter xmlwriter)
		{
			StringWriter textWriter = new StringWriter();

			xmlwriter.WriteStartElement("language-model");
			xmlwriter.WriteAttributeString("application-id", XmlConvert.ToString(_application.MetaObject.ObjectGuid));

			xmlwriter.WriteStartElement("global-interface");
            if (CompilerVersionManager != null)
            {
                if (CompilerVersionManager.CompilerVersionToUse() >= s_v34120 && _application.NetVarGVLGuid == Guid.Empty)
                {
                    SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_application.MetaObject.ProjectHandle, Guid.Empty);
                    IMetaObject moNw = SystemInstances.ObjectMgr.GetObjectToModify(_application.MetaObject.ProjectHandle, _application.MetaObject.ObjectGuid);
                    ApplicationObject appl = moNw.Object as ApplicationObject;
                    appl.NetVarGVLGuid = Guid.NewGuid();
                    SystemInstances.ObjectMgr.SetObject(moNw, true, null);
                    return false;
                }
            }
			xmlwriter.WriteAttributeString("id", XmlConvert.ToString(_application.NetVarGVLGuid));
            xmlwriter.WriteAttributeString("name", "NetVar_" + _application.MetaObject.Name + "_GVL");

            StringBuilder sbDeclaration = new StringBuilder();
			foreach (NetVarProtocol npw in _alProtocols)
			{
				// Once any protocol reports an error, the protocols after it add no definitions.
				if (_sbErrors.Length == 0)
					npw.AddGlobalDefinitions(_application, sbDeclaration, _sbErrors);
			}

            string stPreCode = string.Empty;
			// Example with no errors: the text is "{implicit on}\r\nVAR_GLOBAL\r\n", then the
			// declarations, then "END_VAR\r\n{implicit off}\r\n".
			if (_sbErrors.Length > 0)
                stPreCode = "{attribute 'linkalways'}\r\n";
            stPreCode += "{implicit on}\r\nVAR_GLOBAL\r\n";

            string stPostCode = "END_VAR\r\n{implicit off}\r\n";
			
			xmlwriter.WriteElementString("interface", _sbErrors.ToString() + stPreCode +
				sbDeclaration.ToString() + stPostCode);

			xmlwriter.WriteEndElement();
			xmlwriter.WriteEndElement();
			
			return true;
		}


		/// <summary>
		/// Every protocol appends to one list in protocol order; with no protocols the list is
		/// empty.
		/// </summary>
		public ArrayList GetTaskStartCode(string stTaskName)
		{
			ArrayList al = new ArrayList();
			foreach (NetVarProtocol np in _alProtocols)
			{
				np.AddTaskStartCode(stTaskName, al);
			}
			return al;
		}


		public ArrayList GetTaskEndCode(string stTaskName)
		{
			ArrayList al = new ArrayList();
			foreach (NetVarProtocol np in _alProtocols)
			{
				np.AddTaskEndCode(stTaskName, al);
			}
			return al;
		}



		/// <summary>
		/// validate user input
		/// </summary>
		private bool CheckNetVarProperties(INetVarProperties nwProps, bool bIsSender, INetVarTargetSettings nwTS)
		{
			// check protocol
			if (nwProps.ProtocolName == string.Empty)
				return false;


			// check if task exists
			if (nwProps.TaskName == string.Empty || GetTask(nwProps.TaskName) == null)
				return false;


			// check if list identifier is valid
			try
			{
				// ListIdentifier must parse as a ushort in the range 0 to 65535; "70000", "-1" or
				// "" throw and end up in the catch, which returns false.
				ushort unt = ushort.Parse(nwProps.ListIdentifier);
			}
			catch
			{
				return false;
			}

			// sender only settings
			if (bIsSender)
			{
				// check if cycle duration is valid
				if (nwProps.TransmitCyclic)
				{
					// Interval is checked only for cyclic sending and MinimumGap only for sending
					// on change, both by the same duration rules.
					if (!CheckDuration(nwProps.Interval, nwTS, nwProps.ProtocolName))
						return false;
				}

				// check if gap duration is valid
				if (nwProps.TransmitOnChange)
				{
					if (!CheckDuration(nwProps.MinimumGap, nwTS, nwProps.ProtocolName))
						return false;
				}

				// check if event variable exists
				if (_bBeforeCompile) // after compiling, the language model is not availiable anymore
				{
					if (nwProps.TransmitOnEvent)
					{
						// The event variable must resolve to exactly one BOOL, or to an array
						// whose element type is BOOL.
						if (!CheckVariable(nwProps.EventVariable, "BOOL"))
							return false;
					}
				}
			}


			return true;
		}



		/// <summary>
		/// Returns the tasks of the first direct sub-object whose type is a task configuration; the
		/// result is empty when there is no meta object or no such sub-object.
		/// </summary>
		private static ITaskObject[] GetTasks(IApplicationObject appl)
		{
			IMetaObject metaObj = ((IObject)appl).MetaObject;
			if (metaObj == null)
				return new ITaskObject[] { };

			// get configuration object
			Guid[] guids = metaObj.SubObjectGuids;
			foreach (Guid g in guids)
			{
				IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(metaObj.ProjectHandle, g);
				if (typeof(ITaskConfigObject).IsAssignableFrom(metaStub.ObjectType))
				{
					IMetaObject metaConfigObj = SystemInstances.ObjectMgr.GetObjectToRead(metaObj.ProjectHandle, g);
					ITaskConfigObject tcnfg = metaConfigObj.Object as ITaskConfigObject;
					return tcnfg.Tasks;
				}
			}

			return new ITaskObject[] { };
		}


		/// <summary>
		/// Case-sensitive linear search by name that returns the first match, or null if none
		/// matches.
		/// </summary>
		private ITaskObject GetTask(string stTaskName)
		{
			ITaskObject[] tsks = GetTasks(_application);
			foreach (ITaskObject tsk in tsks)
			{
				if (stTaskName == tsk.Name)
					return tsk;
			}

			return null;
		}



		/// <summary>
		/// Fails on an empty name, when the identifier does not match exactly once, when its type
		/// is missing, and on any exception; type names are compared case-insensitively.
		/// </summary>
		private bool CheckVariable(string stVarName, string stType)
		{
			// IEC check type of variable
			if (stVarName.Length == 0)
				return false;

			try
			{
				IPreCompileContext precomp = SystemInstances.LanguageModelMgr.GetPrecompileContext(_application.MetaObject.ObjectGuid);
                string stVarNameQualified = String.Empty;

                if (CompilerVersionManager != null && CompilerVersionManager.CompilerVersionToUse() >= s_v34410)
                    stVarNameQualified = stVarName;
                else
                    stVarNameQualified = SystemInstances.LanguageModelMgr.GetApplicationNameByGuid(precomp.ApplicationGuid) + "." + stVarName;
				
				IIdentifierInfo[] infos = precomp.GetIdentifierInfo(Guid.Empty, stVarNameQualified);
				if (infos.Length != 1)
					return false;

                if (infos[0].Type == null)
                    return false;

                string stVarType;
                // For arrays the element type is compared, so ARRAY OF BOOL passes a check against
                // "BOOL".
                if (TypeClass.Array == infos[0].Type.Class)
                {
                    stVarType = ((IArrayType)infos[0].Type).Base.ToString();
                }
                else
                {
                    stVarType = infos[0].Type.ToString();
                }

                if (stVarType.ToUpperInvariant() != stType.ToUpperInvariant())
                    return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}


		/// <summary>
		/// Accepts only one non-zero duration literal with nothing after it that lies within the
		/// target's per-protocol minimum and maximum; for example "T#0ms" fails the zero check.
		/// </summary>
		private bool CheckDuration(string stDuration, INetVarTargetSettings nwTS, string stProtocol)
		{
			uint unnDuration = 0;
			s_scanner.Initialize(stDuration);
			TokenType tokType = s_scanner.GetNext(ref s_token);
			if (tokType != TokenType.Duration)
				return false;

			bool bError = false;
			s_scanner.GetDuration(s_token, ref unnDuration, ref bError);
			if (bError == true)		// format not in the shortest form
				return false;


			// A second token after the literal is rejected, for example "T#10ms T#5ms".
			if (s_scanner.GetNext(ref s_token) != TokenType.EOF)
				return false;


			if (unnDuration == 0)
				return false;


            // check against device settings 
            if (nwTS is INetVarTargetSetting2)
            {
                INetVarTargetSetting2 ntv2Ts = nwTS as INetVarTargetSetting2;
                string stMin = ntv2Ts.GetMinInterval(stProtocol);
                if (!string.IsNullOrEmpty(stMin))
                {
                    uint uMin = ntv2Ts.ScanDuration(stMin);
                    // A bound that scans to 0 is treated as no bound; both bounds are inclusive,
                    // so a duration equal to the minimum passes.
                    if (uMin > 0 && unnDuration < uMin)
                        return false;
                }
                string stMax = ntv2Ts.GetMaxInterval(stProtocol);
                if (!string.IsNullOrEmpty(stMax))
                {
                    uint uMax = ntv2Ts.ScanDuration(stMax);
                    if (uMax > 0 && unnDuration > uMax)
                        return false;
                }
            }

			return true;
		}





		/// <summary>
		/// False when no device is an ancestor of the application, or when the device has no target
		/// settings; otherwise it is the target's byte-order setting, which defaults to false.
		/// </summary>
		private bool MotorolaByteOrder
		{
			get
			{
				IDeviceObject dev = FindDeviceObject();
				if (dev == null)
					return false;

				IDeviceIdentification devIdent = dev.DeviceIdentification;
				ITargetSettings trgSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devIdent);
				if (trgSettings == null)
					return false;

				return trgSettings.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER, false);
			}
		}


		/// <summary>
		/// Starts at the application object itself and walks up the parent GUIDs; it stops with
		/// null when a lookup fails or a parent GUID is Guid.Empty.
		/// </summary>
		private IDeviceObject FindDeviceObject()
		{
			int id = _application.MetaObject.ProjectHandle;
			Guid g = _application.MetaObject.ObjectGuid;

			while (g != Guid.Empty)
			{
				IMetaObject metaDevice = SystemInstances.ObjectMgr.GetObjectToRead(id, g);
				if (metaDevice == null)
					return null;

				if (metaDevice.Object is IDeviceObject)
					return metaDevice.Object as IDeviceObject;

				g = metaDevice.ParentObjectGuid;
			}

			return null;
		}


        /// <summary>
        /// STRING and IPADDRESS values get single quotes and WSTRING values get double quotes; for
        /// example ("abc", "STRING") gives "'abc'", and other types are returned unchanged.
        /// </summary>
        public static string FormatInitValue(string stValue, string stType)
        {
            if (stType == "IPADDRESS" || stType == "STRING")
                return "'" + stValue + "'";
            else if (stType == "WSTRING")
                return "\"" + stValue + "\"";
            return stValue;
        }


		public static string GetErrorPragma(string stError)
		{
            StringBuilder sb = new StringBuilder(stError.Length);
            foreach (char fz in stError)
            {
                if (fz == '\'')
                {
                    sb.Append("$\'");
                }
                else
                {
                    sb.Append(fz);
                }
            }

            return "{error '" +  sb.ToString() + "'}\r\n";
		}


		public static string GetMessageGuidPragma(IGVLObject gvl)
		{
			return ("{messageguid '" + ((IObject)gvl).MetaObject.ObjectGuid.ToString() + "'}\r\n");
		}

        public static string GetMessageGuidPragma(Guid guid)
        {
            return ("{messageguid '" + guid.ToString() + "'}\r\n");
        }


        /// <summary>
        /// resolves an integer literal or a variable's initial value
        /// </summary>
        public static bool ResolveLiteralExpression(IExpression2 lengthExpr, IPrecompileScope scope, out int nValue)
        {
            // nValue stays 0 on every failing path; the 64-bit literal values are cast to int.
            nValue = 0;
            if (lengthExpr.IsLiteral)
            {
                ILiteralValue nextliteral = lengthExpr.Literal(scope);
                if (nextliteral == null)
                {
                    return false;
                }

                switch (nextliteral.KindOf)
                {
                    case KindOfLiteral.Signed:
                        nValue = (int)nextliteral.SignedLong;
                        return true;
                    case KindOfLiteral.Unsigned:
                        nValue = (int)nextliteral.UnsignedLong;
                        return true;
                    default:
                        break;
                }
            }
            else if (lengthExpr is IVariableExpression2)
            {
                IVariableExpression2 varLengthExpr = lengthExpr as IVariableExpression2;

                IVariable var = varLengthExpr.GetVariable(scope);
                if (var == null || var.Initial == null)
                {
                    return false;
                }
                // try to resolve variables initial value
                if (ResolveLiteralExpression(var.Initial as IExpression2, scope, out nValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sizes include the terminator: STRING without a length is 80+1 = 81, STRING(20) is 21 and
        /// WSTRING(20) is 2*20+2 = 42.
        /// </summary>
        public static int GetTypeSize(IType type, IPrecompileScope scope)
        {
            ILanguageModelManager3 mgr = SystemInstances.LanguageModelMgr as ILanguageModelManager3;
            if (type.Class == TypeClass.String)
            {
                IStringType strType = type as IStringType;
                if (strType.LengthExpression == null)
                    return 80 + 1;
                int nLength = 0;
                NetVarLanguageModel.ResolveLiteralExpression(strType.LengthExpression as IExpression2, scope, out nLength);
                // A length that cannot be resolved leaves nLength at 0, so the size returned is 0,
                // not just the terminator.
                if (nLength == 0)
                    return 0;
                return 1 + nLength;    // one additional \0-Symbol
            }
            else if (type.Class == TypeClass.WString)
            {
                IWStringType strType = type as IWStringType;
                if (strType.LengthExpression == null)
                    return 80*2 + 2;
                int nLength = 0;
                NetVarLanguageModel.ResolveLiteralExpression(strType.LengthExpression as IExpression2, scope, out nLength);
                if (nLength == 0)
                    return 0;
                return 2 * nLength + 2;    // one additional \0-Symbol
            }

            // Every other type is sized from its type class alone, with a null scope.
            return ((ITypeInfo2)mgr.TypeInfo).GetSize(type.Class, (IScope)null);
        }
    }
}
