/*
 * Pairs a network-variable object's Guid and properties with its owning application and a sender
 * flag, all fixed by the constructor and exposed read-only. NetVarTargetSettings is not stored:
 * each access reads it from the application, so it follows that application's current value and
 * throws if the application passed in was null.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.GVLObject;


namespace PELTELOR.ElreVia.ApplicationObject
{	
	public class NetVarObject
	{
		private INetVarProperties _nwProps;
		private ApplicationObject _application;
		private Guid _objectGuid = Guid.Empty;
		private bool _bIsSender = true;

		public NetVarObject(Guid objectGuid, INetVarProperties nwProps, ApplicationObject appl, bool bIsSender)
		{
			_objectGuid = objectGuid;
			_nwProps = nwProps;
			_application = appl;
			_bIsSender = bIsSender;
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public INetVarProperties NetVarProperties
		{
			get
			{
				return _nwProps;
			}
		}

		public INetVarTargetSettings NetVarTargetSettings
		{
			get
			{
				return _application.NetVarTargetSettings;
			}
		}

		public ApplicationObject Application
		{
			get
			{
				return _application;
			}
		}

		public bool IsSender
		{
			get 
			{
				return _bIsSender;
			}
		}
	}
}
