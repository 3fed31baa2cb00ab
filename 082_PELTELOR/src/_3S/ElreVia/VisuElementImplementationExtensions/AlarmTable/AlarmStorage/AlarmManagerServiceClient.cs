/*
 * Talks to the runtime alarm manager over the online device to count and fetch stored alarms for
 * an alarm table. Initialize must run first: it stores the collaborators and picks the byte order
 * that ConvertFromRaw uses later. GetCount and GetAlarms both build a tagged service in command
 * group 24 and attach the same filter tags from AddFilterCriteria. Each then executes it and
 * parses the tagged reply, passing return codes to ProcessReturnCode and writing results into the
 * alarm data block. TypeUtilities supplies the parsed IEC scalar types used to turn raw 8-byte
 * value slots into typed values.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using System.Collections.Generic;
using System.Text;
using System;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.AlarmStorage {
	[TypeGuid("{AEB31D26-0885-4732-B22B-8A700E111015}")]
	public sealed class AlarmManagerServiceClient : IAlarmManagerServiceClient2 {
		internal const int COMMAND_GROUP_ALARM_MANAGER = 24;

		/// <summary>
		/// Return codes the device sends in sub-tag 1 of a reply.
		/// </summary>
		private const int RETURN_OK = 0;
		private const int RETURN_NO_EVENT = 1;
		private const int RETURN_BUFFER_OVERFLOW = 2;
		private const int RETURN_NOT_HANDLED = 3;

		private IOnlineDevice _onlineDevice;
		private IAlarmTableComplexElementDelegate _alarmTableComplexElementDelegate;
		private IAlarmManagerToolkit _alarmManagerToolkit;
		private IMetaObjectStub _mosAppl;
		private IVisuMessageManager _visuMessageManager;
		private ByteOrder _byteOrder;
		private Guid _applGuid;

		public AlarmManagerServiceClient() {
		}
		/// <summary>
		/// Byte order stays at the ByteOrder default unless the application's code generator
		/// reports Motorola order. Without a compile context, an error is logged and the default is
		/// kept.
		/// </summary>
		public void Initialize(IOnlineDevice onlineDevice, IAlarmTableComplexElementDelegate alarmTableComplexElementDelegate, IAlarmManagerToolkit alarmManagerToolkit, IMetaObjectStub mosAppl, IVisuMessageManager visuMessageManager) {
			_onlineDevice = onlineDevice;
			_alarmTableComplexElementDelegate = alarmTableComplexElementDelegate;
			_alarmManagerToolkit = alarmManagerToolkit;
			_mosAppl = mosAppl;
			_visuMessageManager = visuMessageManager;

			_applGuid = mosAppl.ObjectGuid;
			ICompileContext cc = ((ILanguageModelManager2)(SystemInstances.LanguageModelMgr)).GetReferenceContextIfAvailable(mosAppl.ObjectGuid);
			if(null != cc && null != cc.Codegenerator) {
				if(cc.Codegenerator.MotorolaByteOrder) {
					_byteOrder = ByteOrder.BigEndian;
				}
			} else {
				visuMessageManager.AddError(StringsVisuElementImplementationExtensions.NoByteOrder_Error, 0);
			}
		}
		/// <summary>
		/// Service 129 returns the number of alarms matching the filters. Reply tag 1 holds a
		/// UShort return code followed by a UInt count. If that tag never arrives, an error is
		/// logged and the count stays 0, which is still written to the data block as the total.
		/// </summary>
		public int GetCount(IAlarmDataBlock2 alarmDataBlock, IGlobalContext globalContext) {
			int iCount = 0;
			ITaggedServiceWriter taggedServiceWriter = _onlineDevice.CreateService(AlarmManagerServiceClient.COMMAND_GROUP_ALARM_MANAGER, 129);

			AddFilterCriteria(taggedServiceWriter);

			IServiceReader reader = _onlineDevice.ExecuteService(taggedServiceWriter);
			IServiceTagEnumerator serviceTagEnumerator = reader.GetEnumerator();
			bool bWasResponse = false;
			while(serviceTagEnumerator.MoveNext()) {
				IServiceTagReader serviceTagReader = serviceTagEnumerator.Current;

				if(1 == serviceTagReader.TagId) {
					bWasResponse = true;
					int returnCode = serviceTagReader.ReadUShort();
					this.ProcessReturnCode(returnCode);
					iCount = (int) serviceTagReader.ReadUInt();
				}
			}
			if(!bWasResponse) {
				_visuMessageManager.AddError(StringsVisuElementImplementationExtensions.NoServiceResponse_Error, 0);
			}
			alarmDataBlock.SetTotalCountRows(iCount, globalContext);
			return iCount;
		}

		/// <summary>
		/// Service 130 fetches one page of alarms. Request tag 5 carries rows to skip and the
		/// maximum row count; tag 6 carries the row ID only when the caller marks it valid. The
		/// reply's tag 130 holds sub-tags: 1 is the return code, 3 the next row ID and 2 the rows.
		/// The call parameter's row ID fields are always overwritten afterwards, so a reply without
		/// sub-tag 3 leaves them invalid with ID 0.
		/// </summary>
		public void GetAlarms(IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam, IAlarmDataBlock2 alarmDataBlock, Dictionary<uint, IAlarmGroupObject> htAlarmGroups, IGlobalContext globalContext) {
			bool bRowIDValid = false;
			int iTempRowId = 0;
			ITaggedServiceWriter taggedServiceWriter = _onlineDevice.CreateService(AlarmManagerServiceClient.COMMAND_GROUP_ALARM_MANAGER, 130);

			AddFilterCriteria(taggedServiceWriter);
			IDataNodeWriter dataNodeWriterRange = ((IComplexNodeWriter) taggedServiceWriter).AddDataTag(5, global::PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
			dataNodeWriterRange.Write(alarmTableElementCallParam.Get_irowstoskip());
			dataNodeWriterRange.Write(alarmTableElementCallParam.Get_imaxrowstoread());
			if(alarmTableElementCallParam.Get_browidvalid()) {
				IDataNodeWriter dataNodeWriterRow = ((IComplexNodeWriter) taggedServiceWriter).AddDataTag(6, global::PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
				dataNodeWriterRow.Write(alarmTableElementCallParam.Get_dirowid());
			}

			IServiceReader serviceReader = _onlineDevice.ExecuteService(taggedServiceWriter);
			IServiceTagEnumerator serviceTagEnumerator = serviceReader.GetEnumerator();
			try {
				while(serviceTagEnumerator.MoveNext()) {
					IServiceTagReader serviceTagReader = serviceTagEnumerator.Current;

					if(130 == serviceTagReader.TagId) {

						// go through sub-tags
						IServiceTagEnumerator localTagEnumerator = serviceTagReader.GetEnumerator();
						while(localTagEnumerator.MoveNext()) {
							IServiceTagReader localServiceTagReader = localTagEnumerator.Current;

							switch(localServiceTagReader.TagId) {
								case 1:
									int returnCode = localServiceTagReader.ReadUShort();
									this.ProcessReturnCode(returnCode);
									break;
								case 3:
									iTempRowId = localServiceTagReader.ReadInt();
									bRowIDValid = true;
									break;
								case 2:
									int iRows = localServiceTagReader.ReadInt();

									// The row count is narrowed to short for the data block, and
									// each row fills the stub at row index i, column 0.
									alarmDataBlock.SetCountRows((short) iRows, globalContext);

									// Fields are read in a fixed order that must match the device
									// layout exactly: four Long timestamps, three 8-byte value
									// slots, UInt group handle, UInt alarm ID, state byte, then
									// three type-class bytes that tell how to decode the three
									// slots.
									for(short i = 0; i < iRows; i++) {

										IAlarmStorageMetaObjectStub2 alarmStorageMetaObjectStub = (IAlarmStorageMetaObjectStub2)
											(object)alarmDataBlock.GetAlarmMetaObjectStub(i, 0, globalContext);

										// timestamps
										alarmStorageMetaObjectStub.SetTimestampLast(localServiceTagReader.ReadLong());
										alarmStorageMetaObjectStub.SetTimestampActive(localServiceTagReader.ReadLong());
										alarmStorageMetaObjectStub.SetTimestampInactive(localServiceTagReader.ReadLong());
										alarmStorageMetaObjectStub.SetTimestampAcknowledge(localServiceTagReader.ReadLong());
										// trigger value
										byte[] abTriggerValue = localServiceTagReader.ReadBytes(8);
										byte[] abLatchedVar1 = localServiceTagReader.ReadBytes(8);
										byte[] abLatchedVar2 = localServiceTagReader.ReadBytes(8);

										uint uiAlarmHandle = localServiceTagReader.ReadUInt();
										uint uiAlarmID = localServiceTagReader.ReadUInt();
										IAlarmGroupObject alarmGroup = null;
										// The handle is looked up in the caller's group map, and
										// unknown handles set neither group nor ID. The ID is set
										// only when the alarm exists and the group offers
										// IAlarmGroupObject3, which maps the alarm to its
										// enumeration value.
										if(htAlarmGroups.TryGetValue(uiAlarmHandle, out alarmGroup)) {
											alarmStorageMetaObjectStub.SetAlarmGroup(alarmGroup.MetaObject.Name);
											IAlarm alarm = alarmGroup.GetAlarm(uiAlarmID);
											IAlarmGroupObject3 alarmGroup3 = alarmGroup as IAlarmGroupObject3;
											if(null != alarm && null != alarmGroup3) {
												long lAlarmIdentifier = alarmGroup3.GetEnumValue(alarm);
												alarmStorageMetaObjectStub.SetID(lAlarmIdentifier);
											}
										}

										byte byState = localServiceTagReader.ReadByte();
										alarmStorageMetaObjectStub.SetState(byState);

										TypeClass typeEncValue = (TypeClass) localServiceTagReader.ReadByte();
										TypeClass typeLatchVar1 = (TypeClass) localServiceTagReader.ReadByte();
										TypeClass typeLatchVar2 = (TypeClass) localServiceTagReader.ReadByte();

										// The value slots are decoded only here, because their
										// type bytes come after them in the row.
										alarmStorageMetaObjectStub.SetTriggerValue((ITypedValue) ConvertFromRaw(abTriggerValue, typeEncValue));
										alarmStorageMetaObjectStub.SetLatchVar1Value((ITypedValue) ConvertFromRaw(abLatchedVar1, typeLatchVar1));
										alarmStorageMetaObjectStub.SetLatchVar2Value((ITypedValue) ConvertFromRaw(abLatchedVar2, typeLatchVar2));
									}
									break;
							}
						}
					}
				}
			} catch(EndOfBufferException) {
				// If the reply ends early, parsing stops and an error is logged. Rows already
				// filled stay in the data block, and the row ID results below are still written
				// back.
				_visuMessageManager.AddError(StringsVisuElementImplementationExtensions.NoServiceResponse_Error, 0);
			}
			alarmTableElementCallParam.Set_browidvalid(bRowIDValid);
			alarmTableElementCallParam.Set_dirowid((int) iTempRowId);
			alarmTableElementCallParam.Set_alarmdatablock(alarmDataBlock);
		}

		/// <summary>
		/// Writes the filter tags shared by both services. Tag 1 is always sent: the application
		/// name in ASCII, padded with zero bytes to alignment. Tags 2 and 3 list the internal IDs
		/// of the resolved alarm groups and classes, each preceded by a count. They are left out
		/// when the selection is a pointer or resolves to null.
		/// </summary>
		private void AddFilterCriteria(ITaggedServiceWriter writer) {
			IDataNodeWriter appFilterWriter = ((IComplexNodeWriter) writer).AddDataTag(1, global::PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
			int iCount = 0;
			appFilterWriter.Write(_mosAppl.Name, Encoding.ASCII);
			appFilterWriter.AlignWithFillByte((byte) 0);

			IAlarmGroupObject[] alarmGroups = null;
			bool bAlarmGroupIsPointer = false;
			string groupstring = _alarmTableComplexElementDelegate.GetAlarmGroups();
			_alarmManagerToolkit.DetermineAlarmGroups(groupstring, _mosAppl, out alarmGroups, out bAlarmGroupIsPointer);
			if(!bAlarmGroupIsPointer && null != alarmGroups) {
				IDataNodeWriter groupFilterWriter = ((IComplexNodeWriter) writer).AddDataTag(2, global::PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
				iCount = alarmGroups.Length;
				groupFilterWriter.Write(iCount);
				for(int i = 0; i < iCount; i++) {
					groupFilterWriter.Write(alarmGroups[i].InternalID);
				}
			}

			IAlarmClassObject[] alarmClasses = null;
			bool bAlarmClassIsPointer = false;
			groupstring = _alarmTableComplexElementDelegate.GetAlarmClasses();
			_alarmManagerToolkit.DetermineAlarmClasses(groupstring, _mosAppl, out alarmClasses, out bAlarmClassIsPointer);
			if(!bAlarmClassIsPointer && null != alarmClasses) {
				IDataNodeWriter classFilterWriter = ((IComplexNodeWriter) writer).AddDataTag(3, global::PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
				iCount = alarmClasses.Length;
				classFilterWriter.Write(iCount);
				for(int i = 0; i < iCount; i++) {
					classFilterWriter.Write(((IAlarmClassObject2)alarmClasses[i]).InternalID);
				}
			}

			byte byPriorityFrom = _alarmTableComplexElementDelegate.GetPriorityFrom();
			byte byPriorityTo = _alarmTableComplexElementDelegate.GetPriorityTo();
			// The priority tag is sent only when the range is narrower than the full 0 to 255: a
			// range of 10 to 255 sends it, 0 to 255 does not.
			if((0 != byPriorityFrom || 255 != byPriorityTo)) {
				IDataNodeWriter priorityRangeWriter = ((IComplexNodeWriter) writer).AddDataTag(4, global::PELTELOR.ElreVia.Core.Online.ContentAlignment.Align40);
				priorityRangeWriter.Write(byPriorityFrom);
				priorityRangeWriter.Write(byPriorityTo);

				priorityRangeWriter.AlignWithFillByte((byte) 0);
			}
		}

		/// <summary>
		/// Codes 1 to 3 are logged as errors, while 0 and any unknown code pass silently. Parsing
		/// continues in every case.
		/// </summary>
		private void ProcessReturnCode(int iReturnCode) {
			switch(iReturnCode) {
				case RETURN_OK:
					return;
				case RETURN_NO_EVENT:
					this._visuMessageManager.AddError(StringsVisuElementImplementationExtensions.ReturnCodeNoEvent_Error, 0);
					break;
				case RETURN_BUFFER_OVERFLOW:
					this._visuMessageManager.AddError(StringsVisuElementImplementationExtensions.ReturnCodeBufferOverflow_Error, 0);
					break;
				case RETURN_NOT_HANDLED:
					this._visuMessageManager.AddError(StringsVisuElementImplementationExtensions.ReturnCodeNotHandled_Error, 0);
					break;
			}
		}

		/// <summary>
		/// Decodes one 8-byte slot. The type class selects a parsed scalar type and its size. Below
		/// 8 bytes only the leading bytes are copied, e.g. an INT takes bytes 0 and 1, which are
		/// then converted with the application's byte order. A type class not handled here leaves
		/// the value null, but a bundle carrying the type class is still returned.
		/// </summary>
		private ValueTypeBundle ConvertFromRaw(byte[] bytes, TypeClass typeClass) {
			ValueTypeBundle result = null;
			object value = null;
			ICompiledType type = TypeUtilities.GetScalarTypeByTypeClass(typeClass);
			if(null != type) {
				byte[] bytesRaw = null;
				int iTypeSize = 0;
				switch(typeClass) {
					case TypeClass.Bool:
					case TypeClass.Byte:
					case TypeClass.Sint:
					case TypeClass.Usint:
						iTypeSize = 1;
						break;
					case TypeClass.Word:
					case TypeClass.Int:
					case TypeClass.Uint:
						iTypeSize = 2;
						break;
					case TypeClass.DWord:
					case TypeClass.Dint:
					case TypeClass.Udint:
					case TypeClass.Real:
						iTypeSize = 4;
						break;
					case TypeClass.LWord:
					case TypeClass.Lint:
					case TypeClass.Ulint:
					case TypeClass.Lreal:
						iTypeSize = 8;
						break;
				}

				if(8 == iTypeSize) {
					bytesRaw = bytes;
				} else if(0 < iTypeSize) {
					bytesRaw = new byte[iTypeSize];
					System.Array.Copy(bytes, bytesRaw, iTypeSize);
				}
				if(null != bytesRaw && SystemInstances.LanguageModelMgr.CanConvertRaw(bytesRaw, type, _applGuid, _byteOrder) && SystemInstances.LanguageModelMgr.CanConvertRaw(bytesRaw, type, _applGuid, _byteOrder)) {
					value = SystemInstances.LanguageModelMgr.ConvertRaw(bytesRaw, type, _applGuid, _byteOrder);
				}
			}

			result = new ValueTypeBundle(value, (long) typeClass);
			return result;
		}
	}

	/// <summary>
	/// Each IEC scalar type name is parsed once, at type initialization, through the language
	/// model's scanner and parser, so every lookup returns the same stored instance.
	/// </summary>
	internal static class TypeUtilities {
		private static readonly ICompiledType BoolType = ParseType("BOOL");
		private static readonly ICompiledType ByteType = ParseType("BYTE");
		private static readonly ICompiledType UsintType = ParseType("USINT");
		private static readonly ICompiledType WordType = ParseType("WORD");
		private static readonly ICompiledType UintType = ParseType("UINT");
		private static readonly ICompiledType DWordType = ParseType("DWORD");
		private static readonly ICompiledType UdintType = ParseType("UDINT");
		private static readonly ICompiledType LWordType = ParseType("LWORD");
		private static readonly ICompiledType UlintType = ParseType("ULINT");
		private static readonly ICompiledType SintType = ParseType("SINT");
		private static readonly ICompiledType IntType = ParseType("INT");
		private static readonly ICompiledType DintType = ParseType("DINT");
		private static readonly ICompiledType LintType = ParseType("LINT");
		private static readonly ICompiledType RealType = ParseType("REAL");
		private static readonly ICompiledType LrealType = ParseType("LREAL");

		/// <summary>
		/// Returns null for any type class outside the fifteen listed scalars; ConvertFromRaw then
		/// treats the slot as not convertible.
		/// </summary>
		internal static ICompiledType GetScalarTypeByTypeClass(TypeClass tc) {
			ICompiledType result = null;
			switch(tc) {
				case TypeClass.Bool:
					result = BoolType;
					break;
				case TypeClass.Byte:
					result = ByteType;
					break;
				case TypeClass.Usint:
					result = UsintType;
					break;
				case TypeClass.Word:
					result = WordType;
					break;				
				case TypeClass.Uint:
					result = UintType;
					break;
				case TypeClass.DWord:
					result = DWordType;
					break;				
				case TypeClass.Udint:
					result = UdintType;
					break;
				case TypeClass.LWord:
					result = LWordType;
					break;			
				case TypeClass.Ulint:
					result = UlintType;
					break;
				case TypeClass.Sint:
					result = SintType;
					break;
				case TypeClass.Int:
					result = IntType;
					break;
				case TypeClass.Dint:
					result = DintType;
					break;
				case TypeClass.Lint:
					result = LintType;
					break;
				case TypeClass.Real:
					result = RealType;
					break;
				case TypeClass.Lreal:
					result = LrealType;
					break;
			}

			return result;
		}

		private static ICompiledType ParseType(string stType) {
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stType, false, false, false, false);
			IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
			return parser.ParseTypeDeclaration();
		}
	}
}
