// Part of the stand-in for the platform: the package engine's progress and log events of an installation (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public class ComponentProgressEventArgs : EventArgs
	{
		public ComponentProgressEventArgs(string stCurrentComponent, int nFinishedComponents, int nTotalComponents)
		{
			CurrentComponent = stCurrentComponent;
			FinishedComponents = nFinishedComponents;
			TotalComponents = nTotalComponents;
		}
		public string CurrentComponent { get; private set; }
		public int FinishedComponents { get; private set; }
		public int TotalComponents { get; private set; }
		public bool Cancel { get; set; }
	}

	public class ItemProgressEventArgs : EventArgs
	{
		public ItemProgressEventArgs(string stCurrentComponent, string stCurrentItem, int nFinishedItems, int nTotalItems)
		{
			CurrentComponent = stCurrentComponent;
			CurrentItem = stCurrentItem;
			FinishedItems = nFinishedItems;
			TotalItems = nTotalItems;
		}
		public string CurrentComponent { get; private set; }
		public string CurrentItem { get; private set; }
		public int FinishedItems { get; private set; }
		public int TotalItems { get; private set; }
		public bool Cancel { get; set; }
	}

	public class PostInstallActionProgressEventArgs : EventArgs
	{
		public PostInstallActionProgressEventArgs(string stCurrentComponent, int nFinishedComponents, int nTotalComponents, string stCurrentAction, int nFinishedActions, int nTotalActions)
		{
			CurrentComponent = stCurrentComponent;
			FinishedComponents = nFinishedComponents;
			TotalComponents = nTotalComponents;
			CurrentAction = stCurrentAction;
			FinishedActions = nFinishedActions;
			TotalActions = nTotalActions;
		}
		public string CurrentComponent { get; private set; }
		public int FinishedComponents { get; private set; }
		public int TotalComponents { get; private set; }
		public string CurrentAction { get; private set; }
		public int FinishedActions { get; private set; }
		public int TotalActions { get; private set; }
		public bool Cancel { get; set; }
	}

	public class LogItemEventArgs : EventArgs
	{
		public LogItemEventArgs(IItem item, string stCurrentTargetProfile)
		{
			Item = item;
			CurrentTargetProfile = stCurrentTargetProfile;
		}
		public IItem Item { get; private set; }
		public string CurrentTargetProfile { get; private set; }
	}

	public class LogItemInfoEventArgs : LogItemEventArgs
	{
		public LogItemInfoEventArgs(IItem item, string stCurrentTargetProfile, string stPattern, object[] args)
			: base(item, stCurrentTargetProfile)
		{
			Pattern = stPattern;
			Args = args;
		}
		public string Pattern { get; private set; }
		public object[] Args { get; private set; }
	}

	public class LogItemExceptionEventArgs : EventArgs
	{
		public LogItemExceptionEventArgs(IItem item, Exception exception)
		{
			Item = item;
			Exception = exception;
		}
		public IItem Item { get; private set; }
		public Exception Exception { get; private set; }
		public bool Cancel { get; set; }
	}
}
