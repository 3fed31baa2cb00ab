/*
 * Builds the user-parameter containers and data providers that the Profibus DP editor pages use,
 * with one factory for slaves and one for modules, and a flag that picks either ordinary user
 * parameters or F-parameters. CreateContainer pairs a data element found in the device's parameter
 * tree with the parameter named by the symbolic id. CreateProvider opens the device's common DP
 * GSD file and imports it. It returns a provider only when the file declares extended user
 * parameter data, and for modules only when the indexed module does too. Providers answer data,
 * reference lists and texts from the imported GsdFile, and the F variants swap in the F reference
 * list. A static helper walks up the object tree to find a slave's Profibus master.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	internal class SlaveUsrPrmFactory : BaseUsrPrmFactory
	{
		/// <summary>
		/// When true, the container uses the FParameter element instead of userParameter, and
		/// CreateProvider returns the F provider.
		/// </summary>
		private bool _bFParameters = false;

		public SlaveUsrPrmFactory(DPEditorPageHelper helper, int idSymbolic,
			bool bFParameters) : base(helper, idSymbolic)
		{
			_bFParameters = bFParameters;
		}

		public override IUsrPrmContainer CreateContainer(bool bToModify)
		{
			IDataElement userPrmElement = null;

			// Follows SlavePrmData, then userPrmData, then the chosen element; if any step is
			// missing, userPrmElement stays null, but a container is still built around the
			// symbolic parameter.
			IParameter slavePrmData = _helper.GetParameter(SlaveParams.SlavePrmData.Id,
				bToModify);
			if (slavePrmData != null)
			{
				IDataElement userPrmDataComp = _helper.GetComponent(slavePrmData,
					SlavePrmDataComponents.userPrmData.Name);
				if (userPrmDataComp != null)
				{
                    string strElemName = UsrPrmDataComponents.userParameter.Name;
                    if (_bFParameters) strElemName = UsrPrmDataComponents.FParameter.Name;
					
                    userPrmElement = _helper.GetComponent(userPrmDataComp, strElemName);
				}
			}

            IParameter parameter = _helper.GetParameter(_idSymbolic, bToModify);
            return new UsrPrmContainer(userPrmElement, parameter);
		}
		public override IExtUsrPrmDataProvider CreateProvider(bool bToModify)
		{
			IDeviceObject device = _helper.GetDevice(bToModify);
			// This catch-all turns any exception, including one from GetDevice or Import, into a
			// null provider, whereas the module factory lets such exceptions reach the caller.
			try
			{
				if (device.DeviceInfo.AdditionalFiles != null)
				{
					IRepositoryFileReference gsdframeoworkRes = device.DeviceInfo.AdditionalFiles[GsdDeviceDescriptionConverter.FILEKEY_COMMON_DP];
					if (gsdframeoworkRes != null)
					{
						ErrorLog gsdErrorLog = new ErrorLog();
						Stream gsdStream = null;
						// A failure to open the file is shown as an information message and leaves
						// gsdStream null, so no provider is built.
						try
						{
							gsdStream = gsdframeoworkRes.OpenFileStream();
						}
						catch (Exception e)
						{
							SystemInstances.Engine.MessageService.Information(e.Message);
						}
						if (gsdStream != null)
						{
							try
							{
								// The name comes from IRepositoryFileReference2 when the reference
								// supports it, otherwise it is null; a FileStream's own path takes
								// precedence over either.
								string sourcefilename = gsdframeoworkRes is IRepositoryFileReference2 ? ((IRepositoryFileReference2)gsdframeoworkRes).Name : null;
								if (gsdStream is FileStream)
									sourcefilename = (gsdStream as FileStream).Name;
								GsdFile file = new GsdFile(gsdStream, sourcefilename, gsdErrorLog);
								file.Import();
								if (file.HasExtUserPrmData)
								{
									if (_bFParameters)
										return new SlaveFPrmDataProvider(file);
									else
										return new SlaveExtUsrPrmDataProvider(file);
								}
							}
							finally
							{
								// The stream is closed whether or not a provider is returned, so
								// any provider works from the GsdFile imported above.
								gsdStream.Close();
							}
						}
					}
				}
			}
			catch
			{
			}
			// Reached when there are no additional files, no common DP entry, no stream, no
			// extended user parameter data, or an exception was swallowed.
			return null;
		}
	}

	/// <summary>
	/// Shared provider logic that reads everything from the imported GsdFile; subclasses replace
	/// DataRef, HasData or the F-parameter length.
	/// </summary>
	internal abstract class BaseExtUsrPrmDataProvider : IExtUsrPrmDataProvider
	{
		protected GsdFile _gsdfile;

		/// <summary>
		/// F-parameter block layout with the default length of 14: the CRC1 offset is 14 - 2 = 12,
		/// the visible length is 12, flag 1 is at 4 and flag 2 at 5. Overriding only the length,
		/// for example to 10, moves the CRC1 offset and the visible length to 8 while the flag
		/// offsets stay put.
		/// </summary>
		public virtual int FPARAMETERS_LENGTH
		{
			get { return 14; }
		}
		public virtual int FPARAMETERS_CRC1_DATASTART
		{
			get { return 4; }
		}
		public virtual int FPARAMETERS_CRC1_SIZE
		{
			get { return 2; }
		}
		public virtual int FPARAMETERS_CRC1_OFFSET
		{
			get { return FPARAMETERS_LENGTH - FPARAMETERS_CRC1_SIZE; }
		}
		public virtual int FPARAMETERS_VISIBLELENGTH
		{
			get { return FPARAMETERS_CRC1_OFFSET; }
		}
		public virtual int FPARAMETERS_FPRMFLAG1_OFFSET
		{
			get { return FPARAMETERS_CRC1_DATASTART; }
		}
		public virtual int FPARAMETERS_FPRMFLAG2_OFFSET
		{
			get { return FPARAMETERS_FPRMFLAG1_OFFSET + 1; }
		}

        /// <summary>
        /// Starts empty, and with no ranges RangeIsPublic answers true for every offset and size.
        /// </summary>
        protected List<DataRange> _privateRanges = new List<DataRange>();

		public BaseExtUsrPrmDataProvider(GsdFile gsdfile)
		{
			_gsdfile = gsdfile;
		}
		public virtual bool HasData
		{
			get
			{
				return _gsdfile.HasExtUserPrmData;
			}
		}
		public virtual IList DataRef
		{
			get
			{
				return _gsdfile.ExtUserPrmDataRef;
			}
		}
        public Dictionary<ushort, ExtUserPrmData> Data
		{
			get
			{
				return _gsdfile.ExtUserPrmData;
			}
		}
		public PrmText GetPrmText(ushort usReferenceNumber)
		{
			return _gsdfile.GetPrmText(usReferenceNumber);
		}

		/// <summary>
		/// A range counts as private as soon as it intersects any single entry in _privateRanges.
		/// </summary>
		public virtual bool RangeIsPublic(long lOffset, long lSize)
		{
			foreach (DataRange range in _privateRanges)
				if (range.Intersects(lOffset, lSize))
					return false;
			return true;
		}
	}

	internal class SlaveExtUsrPrmDataProvider : BaseExtUsrPrmDataProvider
	{
		public SlaveExtUsrPrmDataProvider(GsdFile gsdfile) : base(gsdfile)
		{
		}
    }

    /// <summary>
    /// Differs from the slave provider only in returning the file's F reference list.
    /// </summary>
    internal class SlaveFPrmDataProvider : SlaveExtUsrPrmDataProvider
    {
        public SlaveFPrmDataProvider(GsdFile gsdfile)
            : base(gsdfile)
        {
        }
        public override IList DataRef
        {
            get
            {
                return _gsdfile.F_ExtUserPrmDataRef;
            }
        }
    }

    internal class ModuleUsrPrmFactory : BaseUsrPrmFactory
	{
		private bool _bFParameters = false;

		public ModuleUsrPrmFactory(DPEditorPageHelper helper, int idSymbolic,
			bool bFParameters)
			: base(helper, idSymbolic)
		{
			_bFParameters = bFParameters;
		}

		public override IUsrPrmContainer CreateContainer(bool bToModify)
		{
            IDataElement userPrmElement = null;

            // Modules take the element directly from ExtPrmData, one level shallower than the
            // slave path.
            IParameter extPrmData = _helper.GetParameter(ModuleParams.ExtPrmData.Id,
				bToModify);
            if (extPrmData != null)
            {
                string strElemName = UsrPrmDataComponents.userParameter.Name;
                if (_bFParameters) strElemName = UsrPrmDataComponents.FParameter.Name;

                userPrmElement = _helper.GetComponent(extPrmData, strElemName);
            }

            IParameter parameter = _helper.GetParameter(_idSymbolic, bToModify);
            return new UsrPrmContainer(userPrmElement, parameter);
		}
		public override IExtUsrPrmDataProvider CreateProvider(bool bToModify)
		{
			IDeviceObject device = _helper.GetDevice(bToModify);
			// No outer catch here, so exceptions from GetDevice, Import or the module lookup go to
			// the caller; only a failure to open the file is turned into a message.
			if (device.DeviceInfo.AdditionalFiles != null)
			{
				IRepositoryFileReference gsdframeoworkRes = device.DeviceInfo.AdditionalFiles[GsdDeviceDescriptionConverter.FILEKEY_COMMON_DP];
				if (gsdframeoworkRes != null)
				{
					ErrorLog gsdErrorLog = new ErrorLog();
					Stream gsdStream = null;
					try
					{
						gsdStream = gsdframeoworkRes.OpenFileStream();
					}
					catch (Exception e)
					{
						SystemInstances.Engine.MessageService.Information(e.Message);
					}
					if (gsdStream != null)
					{
						try
						{
							string sourcefilename = gsdframeoworkRes is IRepositoryFileReference2 ? ((IRepositoryFileReference2)gsdframeoworkRes).Name : null;
							if (gsdStream is FileStream)
								sourcefilename = (gsdStream as FileStream).Name;
							GsdFile file = new GsdFile(gsdStream, sourcefilename, gsdErrorLog);
							file.Import();
							IParameter indexParam = _helper.GetParameter(ModuleParams.ModuleIndex.Id,
								bToModify);
							if (indexParam != null)
							{
								// The module index parameter's numeric value is truncated to int
								// and used as a position in file.Modules. A provider needs
								// extended data on both the module and the file, and without the
								// index parameter null is returned.
								int iIndex = (int)ParameterUtil.GetNumeric(indexParam.Value);
								Module module = file.Modules[iIndex];
								if (module.HasExtUserPrmData && file.HasExtUserPrmData)
								{
                                    if (_bFParameters)
                                        return new ModuleFPrmDataProvider(file, module);
                                    else
                                        return new ModuleExtUsrPrmDataProvider(file, module);
								}
							}
						}
						finally
						{
							gsdStream.Close();
						}
					}
				}
			}
			return null;
		}
	}
	internal class ModuleExtUsrPrmDataProvider : BaseExtUsrPrmDataProvider
	{
		protected Module _module = null;

		public ModuleExtUsrPrmDataProvider(GsdFile gsdfile, Module module) : base(gsdfile)
		{
			_module = module;
		}
		/// <summary>
		/// Both the module and the file must declare extended user parameter data.
		/// </summary>
		public override bool HasData
		{
			get
			{
				return _module.HasExtUserPrmData && base.HasData;
			}
		}
		public override IList DataRef
		{
			get
			{
				return _module.ExtUserPrmDataRef;
			}
		}
	}
    internal class ModuleFPrmDataProvider : ModuleExtUsrPrmDataProvider
    {
        public ModuleFPrmDataProvider(GsdFile gsdfile, Module module)
            : base(gsdfile, module)
        {
        }
        /// <summary>
        /// The length comes from the module's F_ParamDataLen, so the CRC1 offset and the visible
        /// length inherited from the base follow it, while the flag offsets keep their defaults.
        /// </summary>
        public override int FPARAMETERS_LENGTH
        {
            get
            {
                return (int)_module.F_ParamDataLen;
            }
        }
        public override IList DataRef
        {
            get
            {
                return _module.F_ExtUserPrmDataRef;
            }
        }
    }
	
	public abstract class ProfibusHelper
	{
		public const int PROFIBUS_MASTERTYPE = 32;
		public const int PROFIBUS_SLAVETYPE = 33;

		/// <summary>
		/// Climbs parent GUIDs, using the slave's project handle for every lookup and skipping
		/// parents that are not devices. It stops at an empty GUID or a missing parent, both of
		/// which return null, or at the first device whose type is PROFIBUS_MASTERTYPE.
		/// </summary>
		public static IDeviceObject GetMaster(IDeviceObject slavedevice)
		{
			IMetaObject metaobject = slavedevice.MetaObject;
			int iCurrentChildHandle = metaobject.ProjectHandle;
			Guid currentParentGuid = metaobject.ParentObjectGuid;

			while (currentParentGuid != Guid.Empty)
			{
				IMetaObject parent = null;
                parent = SystemInstances.ObjectMgr.GetObjectToRead(iCurrentChildHandle, currentParentGuid);

                if (parent == null)
                    break;

                if (parent.Object is IDeviceObject)
				{
					IDeviceObject device = parent.Object as IDeviceObject;
					if (device.DeviceIdentification.Type == PROFIBUS_MASTERTYPE)
					{
						return device;
					}
				}
				currentParentGuid = parent.ParentObjectGuid;
			}
			return null;
		}
	}
}
