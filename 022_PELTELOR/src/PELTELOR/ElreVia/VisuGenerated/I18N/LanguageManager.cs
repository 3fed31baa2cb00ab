/*
 * Supplies localized texts for generated visualizations by caching, for each language, the texts
 * of every text list visible to the active project. The constructor hooks the online manager's
 * login and logout events, or waits until the instance factory has created that manager. A login
 * records the first application object that logs in, and a logout of that application clears every
 * cache. Initialize fills the text lists and the default-language object on first use, SetLanguage
 * builds the current-language object, and GetText looks there first and falls back to the default
 * texts.
 */
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using System;

namespace PELTELOR.ElreVia.VisuGenerated.I18N
{
	[TypeGuid("{50EEA1A7-0A78-4893-910D-52DFFBA94ED6}")]
	[SystemInterface("PELTELOR.ElreVia.VisuGenerated.ILanguageManager")]
	internal sealed class LanguageManager : ILanguageManager3
	{
		private LanguageObject _currentLanguageObject;
		private LanguageObject _defaultLanguageObject;
		private ITextListObject[] _textlists;
		private bool _bInitialized;
		private IVisualObjectSearchAlgorithms3 _searchAlgos;
		/// <summary>
		/// Read when the caches are built, so a change after Initialize does not refilter the text
		/// lists already collected until a logout clears them.
		/// </summary>
		private Guid _appGuid = Guid.Empty;

		public LanguageManager()
		{
			if (NeededSystemInstanceAvailable())
			{
				AttachEvent();
			}
			else
			{
				// The online manager may not exist yet when this object is built, so subscribing
				// is deferred until the factory reports a new system instance.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnInstanceFactory_SystemInstanceCreated);
			}
		}

		private bool NeededSystemInstanceAvailable()
		{
			return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName);
		}

		private void AttachEvent()
		{
			SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnOnlineMgr_AfterApplicationLogin);
			SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnOnlineMgr_AfterApplicationLogout);
		}

		private void OnInstanceFactory_SystemInstanceCreated(object sender, EventArgs e)
		{
			if (NeededSystemInstanceAvailable())
			{
				AttachEvent();
				// Unsubscribing with a new delegate works because delegates compare by target and
				// method; later instance creations are then ignored.
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnInstanceFactory_SystemInstanceCreated);
			}
		}

		void OnOnlineMgr_AfterApplicationLogin(object sender,OnlineEventArgs e)
		{
			// Only the first application login is tracked; further logins are ignored until the
			// tracked application logs out.
			if (Guid.Empty == _appGuid)
			{
				int iActiveProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iActiveProjectHandle, e.GuidObject);
				if (typeof(IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					_appGuid = e.GuidObject;
				}
			}
		}

		void OnOnlineMgr_AfterApplicationLogout(object sender, OnlineEventArgs e)
		{
			if (Guid.Empty != _appGuid)
			{
				int iActiveProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iActiveProjectHandle, e.GuidObject);
				if (typeof(IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					// A logout of another application keeps the caches. Any other logout clears
					// them, and a logout of the tracked application also clears _appGuid.
					if (metaObjectStub.ObjectGuid != _appGuid)
					{
						return;
					}
					_appGuid = Guid.Empty;
				}
			}
			// Reached when no application was tracked, when the logged-out object is not an
			// application, or when the tracked application itself logs out.
			_currentLanguageObject = null;
			_defaultLanguageObject = null;
			_textlists = null;
			_bInitialized = false;
			_searchAlgos = null;
		}

		private void Initialize()
		{
			if (!_bInitialized)
			{
				int iActiveProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				ITextlistCollector textlistCollector = ComponentManagerAccess.TextlistCollector;
				// The newer collector drops text lists that belong to a different application than
				// the tracked one; the older interface takes no application.
				if (textlistCollector is ITextlistCollector2)
				{
					_textlists = ((ITextlistCollector2)textlistCollector).GetTextlistsInSearchOrder(iActiveProjectHandle, _appGuid);
				}
				else
				{
					_textlists = textlistCollector.GetTextlistsInSearchOrder(iActiveProjectHandle);
				}
				// An empty language makes LanguageObject copy each row's default text instead of a
				// language column.
				_defaultLanguageObject = new LanguageObject(string.Empty, _appGuid);
				if (null != _textlists && _textlists.Length > 0)
				{
					for (int i = 0; i < _textlists.Length; i++)
					{
						_defaultLanguageObject.AddTextlist(_textlists[i], SearchAlgos);
					}
				}
				_bInitialized = true;
			}
		}

		private IVisualObjectSearchAlgorithms3 SearchAlgos
		{
			get
			{
				if (null == _searchAlgos)
				{
					_searchAlgos = ComponentManagerAccess.CachingVisualObjectSearchAlgorithms3;
				}

				return _searchAlgos;
			}
		}

		#region ILanguageManager Members

		public void SetLanguage(string stLanguage)
		{
			Initialize();
			// The comparison is ordinal and case-sensitive, so setting the same language again
			// reuses the cached object.
			if (null == _currentLanguageObject || _currentLanguageObject.Language != stLanguage)
			{
				_currentLanguageObject = new LanguageObject(stLanguage, _appGuid);
				if (null != _textlists && _textlists.Length > 0)
				{
					for (int i = 0; i < _textlists.Length; i++)
					{
						_currentLanguageObject.AddTextlist(_textlists[i], SearchAlgos);
					}
				}
			}
		}

		public string GetText(string stTextList, string stTextIndex)
		{
			Initialize();
			// When no language was set, or the current language lacks the list or ID, the default
			// text is used, and a missing default gives an empty string.
			bool bTextFound = false;
			string stTextlist = null;
			if (null != _currentLanguageObject)
			{
				stTextlist = _currentLanguageObject.GetText(stTextList, stTextIndex, out bTextFound);
			}
			if (!bTextFound)
			{
				stTextlist = GetDefaultText(stTextList, stTextIndex);
			}
			if (string.IsNullOrEmpty(stTextlist))
			{
				return string.Empty;
			}
			return stTextlist;
		}

		public string GetDefaultText(string stTextList, string stTextIndex)
		{
			Initialize();
			// The default object is only ever built with an empty language, so a request for the
			// list named GlobalTextList returns an empty string without a lookup.
			if (string.IsNullOrEmpty(_defaultLanguageObject.Language) && stTextList.Equals("GlobalTextList"))
			{
				return string.Empty;
			}
			bool bTextFound = false;
			string stTextlist = _defaultLanguageObject.GetText(stTextList, stTextIndex, out bTextFound);
			if (string.IsNullOrEmpty(stTextlist))
			{
				return string.Empty;
			}
			return stTextlist;
		}

		/// <summary>
		/// Does not call Initialize, and returns null until SetLanguage has run or after a logout.
		/// </summary>
		public string GetLanguage()
		{
			if (null == _currentLanguageObject)
				return null;
			return _currentLanguageObject.Language;
		}

		#endregion

		public void SetApplicationGuid(Guid appGuid)
		{
			_appGuid = appGuid;
		}
	}
}
