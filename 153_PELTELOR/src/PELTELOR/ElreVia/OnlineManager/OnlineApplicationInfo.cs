/*
 * Mutable holder for application metadata read from a device, exposing it through
 * IOnlineApplicationInfo with plain getters and setters and no validation.
 */
using System;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// This class is used by the online manager, when the application information has been read.
	/// </summary>
	internal class OnlineApplicationInfo : IOnlineApplicationInfo
	{
		private string _stProjectName;
		private string _stVersion;
		private string _stAuthor;
		private string _stDescription;
		private string _stProfile;
		/// <summary>
		/// DateTime.MinValue stands for "no modification time set"; the string fields start as null
		/// until assigned.
		/// </summary>
		private DateTime _dtLastModification = DateTime.MinValue;

		#region IOnlineApplicationInfo Members

		public string ProjectName
		{
			get
			{
				return _stProjectName;
			}
			set
			{
				_stProjectName = value;
			}
		}

		public string Version
		{
			get
			{
				return _stVersion;
			}
			set
			{
				_stVersion = value;
			}
		}

		public string Author
		{
			get
			{
				return _stAuthor;
			}
			set
			{
				_stAuthor = value;
			}
		}

		public string Description
		{
			get
			{
				return _stDescription;
			}
			set
			{
				_stDescription = value;
			}
		}

		public string Profile
		{
			get
			{
				return _stProfile;
			}
			set
			{
				_stProfile = value;
			}
		}

		public DateTime LastModification
		{
			get
			{
				return _dtLastModification;
			}
			set
			{
				_dtLastModification = value;
			}
		}
		#endregion
	}
}
