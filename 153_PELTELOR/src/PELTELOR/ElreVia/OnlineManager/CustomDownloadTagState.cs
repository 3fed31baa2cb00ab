using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using System.IO;
using System.Diagnostics;

namespace PELTELOR.ElreVia.OnlineManager
{
	/// <summary>
	/// This class holds information about the requested CustomDownloadTags
	/// </summary>
	internal class CustomDownloadTagState
	{
		private bool _bEndOfBufferExceptionOccurred = false;
		/// <summary>
		/// Flag, indicating if the BinaryWriter buffer is exceeded by any existing download tag provider
		/// </summary>
		public bool EndOfBufferExceptionOccurred
		{
			get
			{
				return _bEndOfBufferExceptionOccurred;
			}
			set
			{
				_bEndOfBufferExceptionOccurred = value;
			}
		}

		private LList<ICustomDownloadTagProvider> _CustomDownloadTagProviderList = new LList<ICustomDownloadTagProvider>();

		/// <summary>
		/// -1 means there is no current provider; it becomes 0 once any provider is created, and -1
		/// again after the last one finishes.
		/// </summary>
		private int _nCurrentProviderIndex = -1;
		/// <summary>
		/// -1 means no tag of the current provider has been added yet; after three TagFinished
		/// calls it is 2.
		/// </summary>
		private int _nLastSuccessfulTagIndex = -1;
		internal CustomDownloadTagState()
		{
			GetCustomDownloadTagProviders();
		}

		/// <summary>
		/// Indicates wether any component requested existing downloadTags
		/// </summary>
		internal bool ExistingDownloadTagsRequested
		{
			get
			{
				return _bExistingDownloadTagsRequested;
			}
		}

		/// <summary>
		/// The index of the last successful added Tag. Necessary for resume an aborted adding of Tags
		/// </summary>
		internal int LastSuccessfulTagIndex
		{
			get
			{
				return _nLastSuccessfulTagIndex;
			}
		}

		/// <summary>
		/// The index of the provider from which we will fetch the tags
		/// </summary>
		internal int CurrentProviderIndex
		{
			get
			{
				return _nCurrentProviderIndex;
			}
		}

		internal int ServiceOffset
		{
			get
			{
				return _nServiceOffset;
			}
			set
			{
				_nServiceOffset = value;
			}
		}

		internal BinaryWriter DownloadedTags
		{
			get
			{
				return _binWriter;
			}
		}

		internal LList<ICustomDownloadTagProvider> ProviderList
		{
			get { return _CustomDownloadTagProviderList; }
		}

		internal ICustomDownloadTagProvider CurrentProvider
		{
			get
			{
				try
				{
					// With index -1 the lookup throws and null is returned.
					return _CustomDownloadTagProviderList[_nCurrentProviderIndex];
				}
				catch
				{
					return null;
				}
			}
		}

		internal void Flush()
		{
			// Flushes at most once; later calls only keep the flag set.
			if (!_bFlushed && _binWriter != null)
			{
				_binWriter.Flush();
			}

			_bFlushed = true;
		}

		internal void Close()
		{
			if (_binWriter != null)
			{
				_binWriter.Close();
			}
		}

		private void GetCustomDownloadTagProviders()
		{
			IList types = ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(ICustomDownloadTagProvider).FullName, null);
			foreach (Guid componentID in types)
			{
				try
				{
					ICustomDownloadTagProvider customDownloadTagProviders = ComponentManager.Singleton.CreateInstance(componentID) as ICustomDownloadTagProvider;
					if (customDownloadTagProviders != null)
					{
						_CustomDownloadTagProviderList.Add(customDownloadTagProviders);
						_nCurrentProviderIndex = 0;
						// if one component requests the existing custom download tags, then only request the existing custom download tags, otherwise
						// only ask for the download tags that just have to be downloaded.
						if (customDownloadTagProviders.ExistingDownloadTagsRequested && !_bExistingDownloadTagsRequested)
						{
							_bExistingDownloadTagsRequested = true;
						}
					}
				}
				catch (Exception ex)
				{
					Debug.WriteLine(this.GetType().Name + " - Could not create ICustomDownloadTagProvider: " + ex.Message);
				}
			}

			// The writer exists only in existing-tags mode; otherwise DownloadedTags is null, and
			// Flush and Close do nothing.
			if (_bExistingDownloadTagsRequested)
			{
				ChunkedMemoryStream stream = new ChunkedMemoryStream();
				_binWriter = new BinaryWriter(stream);
			}
		}

		internal void TagFinished()
		{
			_nLastSuccessfulTagIndex++;
		}

		internal void ProviderFinished()
		{
			_nLastSuccessfulTagIndex = -1;
			// Providers are processed in list order; after the last one the index becomes -1 and
			// CurrentProvider returns null.
			if (_nCurrentProviderIndex < _CustomDownloadTagProviderList.Count - 1)
			{
				_nCurrentProviderIndex++;
			}
			else
			{
				// we don't have any provider left
				_nCurrentProviderIndex = -1;
			}

			// The overflow flag belongs to one provider, so it is cleared before the next one
			// starts.
			_bEndOfBufferExceptionOccurred = false;
		}

		internal void SetExistingDownloadTagsToCurrentProvider()
		{
			if (_bExistingDownloadTagsRequested)
			{
				// Call only while a provider is current, that is, with the index not -1.
				_CustomDownloadTagProviderList[_nCurrentProviderIndex].SetExistingDownloadTags(_binWriter);
			}
		}

		#region private member variables

		private bool _bExistingDownloadTagsRequested = false;
		private bool _bFlushed = false;
		private int _nServiceOffset = 0;
		private BinaryWriter _binWriter = null;

		#endregion
	}
}
