using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region arguments

	internal interface IOnlineManagerProvideCredentialsArgs : IProvideCredentialsArgs
	{
		/// <summary>
		/// Gets/ Sets which credential source have been asked.
		/// </summary>
		CredentialSourceKind PermittedSourceKinds { get; set; }
		/// <summary>
		/// Gets/ Sets whether the application context already has been checked.
		/// </summary>
		bool ContextQueried { get; set; }
	}

	#endregion

	#region enums

	/// <summary>
	/// Different numbers from AppLogoutTags, where both members are 0.
	/// </summary>
	internal enum DeviceLogoutTags : uint
	{
		SessionId = 1,
		Result = 2
	}

	/// <summary>
	/// Request tags 16 to 18 and reply tags 32 to 36 are numbered apart. The values must match the
	/// runtime.
	/// </summary>
	internal enum DeviceLoginTags : uint
	{
		Credentials = 129,
		Username = 16,
		Password = 17,
		Settings = 18,
		Reply = 130,
		Result = 32,
		SessionId = 33,
		CryptType = 34,
		Challenge = 35,
		Flags = 36
	} 
	
	/// <summary>
	/// These are protocol values. A number not listed here casts to an unnamed CryptType.
	/// </summary>
	internal enum CryptType : uint
	{
		Invalid = 0,
        XOR = 1,
	}
	
	#endregion


}
