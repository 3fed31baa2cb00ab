using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.MethodObject;

namespace PELTELOR.ElreVia.NavigatorControl
{
	[TypeGuid("{EDAB3529-A011-43CA-9C55-1812308D0F86}")]
	[SystemInterface("PELTELOR.ElreVia.NavigatorControl.ICodeIndicatorService")]
	public class CodeIndicatorService: ICodeIndicatorService
	{
		/// <summary>
		/// initializes a new instance of CodeIndicatorService
		/// </summary>
		public CodeIndicatorService()
		{
			// Compile, download and project events are only hooked once every system instance
			// exists. Until then no state is computed and GetState returns None for everything.
			ComponentManager.Singleton.AllSystemInstancesCreated += new EventHandler(OnAllSystemInstancesCreated);
		}
		/// <summary>
		/// gets the state for the passed MetaObject. When the MetaObject
		/// does not belong to the primary project no indicator will
		/// be shown (i.e. GetState will return CodeIndicatorState.None),
		/// because it is unclear for which application the compiled POUs
		/// would be displayed.
		/// </summary>
		/// <param name="mos">the MetaObjectStub being asked for its indicator state</param>
		public CodeIndicatorState GetState(IMetaObjectStub mos)
		{
			if (mos == null)
			{
				throw new ArgumentNullException("mos");
			}
			// The handle is -1 while no primary project is known, so every stub then gets None.
			if (_nPrimaryProjectHandle != mos.ProjectHandle)
			{
				return CodeIndicatorState.None;
			}

			CodeIndicatorState state;
			if (!_stateTable.TryGetValue(mos.ObjectGuid, out state))
			{
				state = CodeIndicatorState.None;
			}
			return state;
		}

		private void OnAllSystemInstancesCreated(object sender, EventArgs e)
		{
			// Without IOnlineManager2 none of the handlers are attached, and the table stays empty
			// for the whole session.
			if (SystemInstances.OnlineMgr is IOnlineManager2)
			{
				SystemInstances.LanguageModelMgr.AfterCompile += new CompileEventHandler(OnAfterCompile);
				((IOnlineManager2)SystemInstances.OnlineMgr).AfterApplicationDownload += new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
				SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			}
		}

		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (oldProject != null)
			{
				oldProject.ActiveApplicationChanged -= OnActiveApplicationChanged;
			}
			if (newProject != null)
			{
				newProject.ActiveApplicationChanged += OnActiveApplicationChanged;
			}
			// A new project shows no indicators until its next compile.
			_bAfterCompile = false;
			UpdateStateTable();
		}
		private void OnActiveApplicationChanged(IProject project)
		{
			UpdateStateTable();
		}
		private void OnAfterApplicationDownload(object sender, OnlineEventArgs e)
		{
			// A failed download leaves the current indicators as they are.
			if (e is OnlineDownloadEventArgs2 && ((OnlineDownloadEventArgs2)e).DownloadException != null)
			{
				return;
			}
			UpdateStateTable();
		}
		private void OnAfterCompile(object sender, CompileEventArgs e)
		{
			_bAfterCompile = true;
			UpdateStateTable();
		}

		/// <summary>
		/// Rebuilds the state table for the active application of the primary project, then
		/// refreshes navigator nodes whose state changed. Each early exit leaves the table empty,
		/// which reads as None for every object.
		/// </summary>
		private void UpdateStateTable()
		{
			//remember old values for views update at end
			Dictionary<Guid, CodeIndicatorState> stateTableOld = 
				new Dictionary<Guid,CodeIndicatorState>(_stateTable);
			// The copy is needed because the diff below compares against the states from before
			// this rebuild.
			_stateTable.Clear();

			//get new state for primary project
			IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
			_nPrimaryProjectHandle = proj != null ? proj.Handle : -1;
			if (_nPrimaryProjectHandle < 0)
				{ goto UpdateViews; }
			if (proj.ActiveApplication == Guid.Empty)
				{ goto UpdateViews; }
			if (!(SystemInstances.LanguageModelMgr is ILanguageModelManager2))
				{ goto UpdateViews; }

			//iterate over all POU objects and set state
			//Alg1: if compile idle: do nothing, state is none or changed
			//	(because active application changed)
			//Alg2: if compile done: take active application data and compare to offline
			if (_bAfterCompile)
			{	//Alg2
				ICompileContext ctx = SystemInstances.LanguageModelMgr
					.GetCompileContext(proj.ActiveApplication);
				if (ctx == null) { goto UpdateViews; }
				foreach (Guid guid in SystemInstances.ObjectMgr.GetAllObjects(_nPrimaryProjectHandle))
				{
					IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_nPrimaryProjectHandle, guid);
					CodeIndicatorState state;
					if
					(
						typeof(IPOUObject).IsAssignableFrom(objectStub.ObjectType)
						|| typeof(IActionObject).IsAssignableFrom(objectStub.ObjectType)
						|| typeof(IPOUMethodObject).IsAssignableFrom(objectStub.ObjectType)
					)
					{
						ICompiledPOU cuOnline = ((ICompileContextCommon)ctx)
							.GetCompiledPOU(objectStub.ObjectGuid);
						ICompiledPOU3 cuOnline2 = cuOnline as ICompiledPOU3;
						// A compiled unit without ICompiledPOU3 has no checksum, so all indicators
						// are dropped rather than shown for only some units.
						if (cuOnline != null && cuOnline2 == null)
						{ //old CU
							_stateTable.Clear();
							goto UpdateViews;
						}

						// The object has no compiled unit in the active context, so it is shown as
						// a compile error.
						if (cuOnline == null)
						{
							state = CodeIndicatorState.CompileError;
						}
						else
						{
							ICompileContext ctxOffline = ((ILanguageModelManager2)SystemInstances.LanguageModelMgr)
								.GetReferenceContextIfAvailable(proj.ActiveApplication);
							ICompiledPOU cuOffline = ctxOffline != null
								? ((ICompileContextCommon)ctxOffline).GetCompiledPOU(objectStub.ObjectGuid) 
								: null;
							ICompiledPOU3 cuOffline3 = cuOffline as ICompiledPOU3;
							if (cuOffline != null && cuOffline3 == null)
							{ //old CU
								_stateTable.Clear();
								goto UpdateViews;
							}

							// Warning when there is no reference unit or its checksum differs from
							// the compiled one. Ok only when both checksums are equal.
							if (cuOffline3 == null || (cuOffline3.Checksum != cuOnline2.Checksum))
							{
								state = CodeIndicatorState.Warning;
							}
							else
							{
								state = CodeIndicatorState.Ok;
							}
						}
					}
					else
					{
						state = CodeIndicatorState.None;
					}

					// None is never stored; a missing key reads as None in GetState.
					if (state != CodeIndicatorState.None) //means 'no change'
					{
						_stateTable[objectStub.ObjectGuid] = state;
					}
				}
			}
			//ELSE Alg1
		
			//update views
			UpdateViews:
			{ //anonym for vars
				//find states to be updated
				List<Guid> guidsToUpdate = new List<Guid>();
				// Example: old {A: Ok, B: Warning}, new {A: Warning, C: Ok} refreshes A and C here
				// and B in the next loop.
				foreach (Guid guid in _stateTable.Keys)
				{
					CodeIndicatorState stateNew = _stateTable[guid];
					CodeIndicatorState stateOld;
					if (stateTableOld.TryGetValue(guid, out stateOld))
					{
						if (stateNew != stateOld)
						{
							guidsToUpdate.Add(guid);
						}
					}
					else
					{
						guidsToUpdate.Add(guid);
					}
				}
				foreach (Guid guid in stateTableOld.Keys)
				{
					if (!_stateTable.ContainsKey(guid))
					{
						guidsToUpdate.Add(guid);
					}
				}
				//update views
				if (SystemInstances.Engine.Frame != null)
				{
					foreach (IView view in SystemInstances.Engine.Frame.GetViews())
					{
						INavigatorControl navCtrl = view as INavigatorControl;
						if (navCtrl != null)
						{
							navCtrl.UpdateNodes(guidsToUpdate.ToArray());
						}
					}
				}
			}
		}

		/// <summary>
		/// Set by a compile and cleared on a project switch. While false, UpdateStateTable only
		/// clears the table.
		/// </summary>
		private bool _bAfterCompile;
		private int _nPrimaryProjectHandle = -1;
		private Dictionary<Guid, CodeIndicatorState> _stateTable = new Dictionary<Guid,CodeIndicatorState>();
	}
}
