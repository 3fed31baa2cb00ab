/*
 * Keeps the user's breakpoints for the primary project, maps each one to a compiled breakpoint of
 * an online application, and drives stepping by placing temporary breakpoints before restarting a
 * halted application. The constructor attaches to the engine, the online manager and the language
 * model manager, either at once or later from SystemInstanceCreated, and their events drive
 * project switching, login, logout and halt handling. Positions where a breakpoint may be placed
 * are computed per object and cached until the compiled POU's timestamp moves past the cached one.
 * Setting, clearing and changing a breakpoint save the whole list through OptionsHelper and then
 * raise weak events. Callers create a BP with CreateBreakpoint, add it with SetBreakpoint and push
 * it to the controller with EnableBreakpoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// BPManager-Klasse
	/// </summary>
	[TypeGuid("{18EF5579-8207-4afe-AB64-A397A3D53BF9}")]
	[SystemInterface("PELTELOR.ElreVia.Breakpoints.IBPManager")]
	public partial class BPManager : 
		IBPManager3, IBPManager2, IBPManager
	{
		/// <summary>
		/// The three attach flags record which system instances already carry this manager's
		/// handlers, so OnSystemInstanceCreated attaches each one only once and unsubscribes once
		/// all three are true.
		/// </summary>
		private bool _bAttachedToEngine = false;
		private bool _bAttachedToOnlineManager = false;
		private bool _bAttachedToLanguageModelManager = false;
		/// <summary>
		/// Set only while OnPrimaryProjectSwitched clears and reloads the list, so the many set and
		/// clear events raised meanwhile do not overwrite the stored list in SaveBreakpoints.
		/// </summary>
		private bool _bDoNotSaveBreakpoints = false;
		/// <summary>
		/// Weak multicast delegates back the four public events; each stays null until its first
		/// subscriber, which is why the On* methods test for null before invoking.
		/// </summary>
		private WeakMulticastDelegate _ehBreakpointSet = null;
		private WeakMulticastDelegate _ehBreakpointCleared = null;
		private WeakMulticastDelegate _ehBreakpointChanged = null;
		private WeakMulticastDelegate _ehCurrentStatementChanged = null;
		/// <summary>
		/// Cache of breakpoint positions keyed by compiled project handle and object guid; each
		/// entry carries the timestamp of the compiled POU it was built from and is rebuilt when
		/// that POU is newer.
		/// </summary>
		private LDictionary<ObjectId,BreakpointPositionList> _cachedBreakpointPositions = new LDictionary<ObjectId, BreakpointPositionList>();
		/// <summary>
		/// Holds only BP instances, since the two Add calls both add a BP; membership in this list
		/// is what IsSet tests, and the whole list is what SaveBreakpoints stores.
		/// </summary>
		private ArrayList _breakpoints = new ArrayList();
		/// <summary>
		/// Maps compiled library project handles to source library project handles; public entry
		/// points translate their project handle through it, and it is emptied on each primary
		/// project switch.
		/// </summary>
		private ReloadedSourceLibraries _reloadedSourceLibraries = new ReloadedSourceLibraries();

		/// <summary>
		/// Konstruktor der BPManager-Klasse
		/// </summary>
		public BPManager()
		{
			// Each manager that already exists is attached immediately; the rest are picked up
			// later by OnSystemInstanceCreated.
			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
				AttachToEngine();

			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName))
				AttachToOnlineManager();

			if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName))
				AttachToLanguageModelManager();

			// The creation event is subscribed only while at least one of the three attachments is
			// still missing.
			if (false == _bAttachedToEngine ||
				false == _bAttachedToOnlineManager ||
				false == _bAttachedToLanguageModelManager)
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
		}

		#region Attach Events

		/// <summary>
		/// Runs on every system instance creation and attaches whatever has become available; the
		/// flags keep a manager from being attached twice.
		/// </summary>
		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			if (false == _bAttachedToEngine &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
				AttachToEngine();

			if (false == _bAttachedToOnlineManager &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName))
				AttachToOnlineManager();

			if (false == _bAttachedToLanguageModelManager &&
				ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName))
				AttachToLanguageModelManager();

			// Unsubscribing with a new delegate works because delegates with the same target and
			// method compare equal.
			if (_bAttachedToEngine &&
				_bAttachedToOnlineManager &&
				_bAttachedToLanguageModelManager)
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
		}

		private void AttachToEngine()
		{
			// A primary project switch reloads the full breakpoint list in
			// OnPrimaryProjectSwitched.
			SystemInstances.Engine.Projects.AfterPrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			_bAttachedToEngine = true;
		}

		private void AttachToLanguageModelManager()
		{
			// Only ILanguageModelManager6 offers CompiledPOUChanged; with an older manager no
			// handler is added, yet the flag is still set, so no later retry happens.
			if (SystemInstances.LanguageModelMgr is ILanguageModelManager6)
				(SystemInstances.LanguageModelMgr as ILanguageModelManager6).CompiledPOUChanged += new CompiledPOUChangedEventHandler(OnCompiledPOUChanged);

			_bAttachedToLanguageModelManager = true;
		}

		private void AttachToOnlineManager()
		{
			// Login re-enables, logout disables and a position change marks the hit breakpoint,
			// all for the application named in the event.
			SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnAfterApplicationLogin);
			SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
			SystemInstances.OnlineMgr.CurrentPositionChanged += new CurrentPositionChangedEventHandler(OnCurrentPositionChanged);
			_bAttachedToOnlineManager = true;
		}

		#endregion

		#region IBPManager-Member

		/// <summary>
		/// Passing Guid.Empty makes GetBreakpointPositionList skip the application's compile
		/// context and build the list with the collector.
		/// </summary>
		[Obsolete("use version with application guid")]
		public bool GetBreakpointPositions(int nProjectHandle, Guid objectGuid, out long[] positions, out int[] lengths)
		{
			return GetBreakpointPositions(Guid.Empty, nProjectHandle, objectGuid, out positions, out lengths);
		}

		/// <summary>
		/// Returns the parallel position and length arrays of the cached or rebuilt list and
		/// reports true only when at least one position exists.
		/// </summary>
		public bool GetBreakpointPositions(Guid guidApplication, int nProjectHandle, Guid objectGuid, out long[] positions, out int[] lengths)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);
			BreakpointPositionList list = GetBreakpointPositionList(guidApplication, nProjectHandle, objectGuid);
			Debug.Assert(list != null);

			positions = list.Positions;
			lengths = list.Lengths;
			Debug.Assert(positions != null);
			Debug.Assert(lengths != null);
			Debug.Assert(positions.Length == lengths.Length);

			return positions.Length > 0;
		}

		/// <summary>
		/// Looks the POU up through the language model manager's FindSignature context, not an
		/// application context; without a compiled POU or return position it yields position -1,
		/// length 0 and false.
		/// </summary>
		public bool GetImplicitReturnPosition(int nProjectHandle, Guid objectGuid, out long nPosition, out int nLength)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);

			IPreCompileContext compileContext = null;
			SystemInstances.LanguageModelMgr.FindSignature(objectGuid, out compileContext);
			ICompiledPOU compiledPOU = compileContext == null ? null : compileContext.GetCompiledPOU(objectGuid);
			ISourcePosition implicitReturnPosition = compiledPOU == null ? null : compiledPOU.ImplicitReturnPosition;
			// The stored position and its offset are merged into one value by
			// PositionHelper.CombinePosition, the same form used for breakpoint positions
			// elsewhere.
			nPosition = implicitReturnPosition == null ? -1 : PositionHelper.CombinePosition(implicitReturnPosition.Position, implicitReturnPosition.PositionOffset);
			nLength = implicitReturnPosition == null ? 0 : implicitReturnPosition.Length;
			return null != implicitReturnPosition;
		}

		[Obsolete("use version with application guid")]
		public bool IsBreakpointPosition(int nProjectHandle, Guid objectGuid, long nPosition, out long nStartPosition, out int nLength)
		{
			return IsBreakpointPosition(Guid.Empty, nProjectHandle, objectGuid, nPosition, out nStartPosition, out nLength);
		}

		/// <summary>
		/// First asks the position list; if it has no match, the implicit return position is
		/// accepted as a breakpoint position too.
		/// </summary>
		public bool IsBreakpointPosition(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, out long nStartPosition, out int nLength)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);

			BreakpointPositionList list = GetBreakpointPositionList(applicationGuid, nProjectHandle, objectGuid);
			Debug.Assert(list != null);

			if (list.IsPosition(nPosition, out nStartPosition, out nLength))
				return true;

			long nPos = 0;
			int nLeng = 0;
			// The implicit return matches only on exact equality of the combined positions; a
			// position inside the return span but past its start gives false.
			if (GetImplicitReturnPosition(nProjectHandle, objectGuid, out nPos, out nLeng))
			{
				if (nPos == nPosition)
				{
					nStartPosition = nPos;
					nLength = nLeng;
					return true;
				}
			}						

			return false;
		}

		/// <summary>
		/// Picks the compiled POU from the application's compile context when an application guid
		/// is given, otherwise from the language model manager's context, then returns the cached
		/// list if still current or builds and caches a new one.
		/// </summary>
		private BreakpointPositionList GetBreakpointPositionList(Guid guidApplication, int nProjectHandle, Guid objectGuid)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);
			ObjectId id = new ObjectId(nProjectHandle, objectGuid);

			// Look if list is already cached
			BreakpointPositionList position = null;
			_cachedBreakpointPositions.TryGetValue(id, out position);

			ICompileContext compileContext = null;
			ICompiledPOU compiledPOU = null;
			// With Guid.Empty no application context is consulted and the lookup falls through to
			// the language model manager's context.
			if (guidApplication != Guid.Empty)
			{
				// Get compiledPOU from overflow if available
				compileContext = Common.GetCompileContext(guidApplication);
				if (compileContext != null)
				{
					compiledPOU = Common.FindCompiledPOU(compileContext, nProjectHandle, objectGuid);
				}
			}
			// Reached also when the application context had no compiled POU for this object.
			if (compiledPOU == null)
			{
				// Try to get the emergency context
				IPreCompileContext emergencyContext = null;
				SystemInstances.LanguageModelMgr.FindSignature(objectGuid, out emergencyContext);
				compiledPOU = emergencyContext == null ? null : emergencyContext.GetCompiledPOU(objectGuid);
			}

			// Check if the cached list belongs to the current compiled POU
			if (position != null)
			{
				// A cached list is kept only while a compiled POU exists and its timestamp is not
				// newer; for example a list cached at timestamp 5 is rebuilt once the POU reports
				// 7, but kept at 5.
				if (compiledPOU == null || position.TimeStamp < compiledPOU.TimeStamp)
				{
					// The cached list is outdated
					position = null;
				}
			}

			if (position == null)
			{
				// The compiler's own breakpoint list is used only when both an application and its
				// compiled POU are known; any other case goes to BreakpointCollector.
				if (guidApplication != Guid.Empty && compiledPOU != null)
				{
					// Use the breakpoint list which is reduced by compiler-defines
					IBreakpointList list = compiledPOU.BreakpointList;

					// This empty result has timestamp 0 and is not cached, so the next call asks
					// the compiled POU again.
					if (list == null)
					{
						// Source code not available.
						return new BreakpointPositionList(new long[0], new int[0], 0);
					}

					// Keying by code offset returns the positions in code order rather than source
					// order; SortedList.Add throws ArgumentException if two breakpoints share an
					// offset.
					SortedList<long, Tuple<long, int>> orderedList = new SortedList<long, Tuple<long, int>>();
					foreach (IBreakpoint breakpoint in list)
					{
						orderedList.Add(breakpoint.Offset, new Tuple<long, int>(breakpoint.Position.PositionCombination, breakpoint.Position.Length));
					}
					long[] positions = new long[orderedList.Values.Count];
					int[] length = new int[orderedList.Values.Count];
					for (int i = 0; i < orderedList.Values.Count; i++)
					{
						positions[i] = orderedList.Values[i].Item1;
						length[i] = orderedList.Values[i].Item2;
					}
					position = new BreakpointPositionList(positions, length, compiledPOU.TimeStamp);

					// Cache for faster access
					_cachedBreakpointPositions[id] = position;
				}
				else
				{
					// Use the collector
					long[] positions = null;
					int[] length = null;
					// The collector is also called with a null compiled POU; that list gets
					// timestamp 0, and because a cached list is discarded whenever the POU is
					// null, such an entry is rebuilt on every call.
					BreakpointCollector.Run(compiledPOU, out positions, out length);
					Debug.Assert(positions != null);
					Debug.Assert(length != null);
					Debug.Assert(positions.Length == length.Length);
					position = new BreakpointPositionList(positions, length, compiledPOU != null ? compiledPOU.TimeStamp : 0);

					// Cache for faster access
					_cachedBreakpointPositions[id] = position;
				}
			}
			return position;
		}

		/// <summary>
		/// The watchpoint flag is taken from the application's settings through
		/// Common.Watchpointsonly instead of from the caller.
		/// </summary>
		public IBP CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);
			bool watchpointsOnly = Common.Watchpointsonly(applicationGuid);
			return new BP(this, applicationGuid, nProjectHandle, objectGuid, nPosition, stInstancePath, tasks, hitCountCondition,nHitCount, watchpointsOnly);
		}

		/// <summary>
		/// Same as the previous overload, except the caller decides whether the new BP is a
		/// watchpoint.
		/// </summary>
		public IBP2 CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bWatchpoint)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);
			return new BP(this, applicationGuid, nProjectHandle, objectGuid, nPosition, stInstancePath, tasks, hitCountCondition, nHitCount, bWatchpoint);
		}

		/// <summary>
		/// Accepts only BP instances; any other IBP throws ArgumentNullException just like null,
		/// and a BP already in the list returns true without raising an event.
		/// </summary>
		public bool SetBreakpoint(IBP ibp)
		{
			BP bp = ibp as BP;
			if (bp == null)
				throw new ArgumentNullException("bp");

			if (false == IsSet(bp))
			{
				// While the application is logged in, a breakpoint is added only if a compiled
				// breakpoint exists at its position; offline it is always added.
				if (GetOnlineApplication(bp) != null)
				{
					// Ask the application for a breakpoint position, in other cases the user is informed (#25349)
					if (HasOnlineBreakpoint(bp))
					{
						// Adding does not touch the controller; EnableBreakpoint does that
						// separately.
						_breakpoints.Add(bp);
						OnBreakpointSet(new BPEventArgs(bp));
						return true;
					}
					else
					{
						// The warning names the object and position through GetLocationText and
						// the breakpoint is not added.
						string sFormat = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotSetBreakpoint");
						string sLocation = GetLocationText(bp);
						string sMessage = String.Format(sFormat, sLocation);
						SystemInstances.Engine.MessageService.Warning(sMessage);
						return false;
					}
				}
				else
				{
					_breakpoints.Add(bp);
					OnBreakpointSet(new BPEventArgs(bp));
					return true;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Disables first, which also clears the breakpoint on a logged-in controller, then removes
		/// it and raises BreakpointCleared; an unknown BP is ignored.
		/// </summary>
		public void ClearBreakpoint(IBP ibp)
		{
			BP bp = ibp as BP;
			if (bp == null)
				throw new ArgumentNullException("bp");

			int nIndex = _breakpoints.IndexOf(bp);
			if (nIndex >= 0)
			{
				DisableBreakpoint(bp);												// deactivate
				// The index was taken before DisableBreakpoint ran; the count check keeps RemoveAt
				// from throwing if the list shrank meanwhile.
				if (_breakpoints.Count > nIndex)
					_breakpoints.RemoveAt(nIndex);
				OnBreakpointCleared(new BPEventArgs(bp));
			}
			//else <bp> is already deleted
		}

		/// <summary>
		/// Throws for a BP not in the list; returns false and leaves it disabled when the
		/// application is not logged in or no compiled breakpoint matches its position.
		/// </summary>
		public bool EnableBreakpoint(IBP ibp)
		{
			BP bp = ibp as BP;
			if (bp == null)
				throw new ArgumentNullException("bp");

			if (false == IsSet(bp))
				throw new InvalidOperationException("A breakpoint which is not set cannot be enabled.");

			IOnlineApplication currentApplication = GetOnlineApplication(bp);
			if (null != currentApplication)
			{
				// Get compiled POU and Set Breakpoint on Position
				ICompiledPOU compiledPOU = null;
				IBreakpoint breakpoint = null;
				if (GetOnlineBreakpoint(bp, out compiledPOU, out breakpoint))
				{
					try
					{
                        // Applications implementing IOnlineApplication17 receive the BP's
                        // condition as well; others get a plain permanent breakpoint.
                        if (currentApplication is IOnlineApplication17 && bp!=null)
                        {
                            (currentApplication as IOnlineApplication17).SetConditionalBreakpoint(compiledPOU, breakpoint, bp.InstancePath, bp.Tasks, bp.HitCountCondition, bp.HitCount, ((IBP3)bp).Condition);
                        }
                        else
                        {
                            currentApplication.SetPermanentBreakpoint(compiledPOU, breakpoint, bp.InstancePath, bp.Tasks, bp.HitCountCondition, bp.HitCount);
                        }
					}
					catch (OperationCanceledException)
					{
						// You need PM_ArbitraryBreakPoints
					}

					// Marked enabled even when the controller call was cancelled; the length is
					// taken from the compiled breakpoint's source position.
					bp.IsEnabled = true;
					bp.Length = breakpoint.Position.Length;
					return true;
				}
				else
				{
					// A logged-in application without a matching compiled breakpoint produces a
					// warning naming the location.
					string format = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CannotEnableBreakpoint");
					string locationinfo = GetLocationText(bp);
					string warningtext = String.Format(format, locationinfo);
					SystemInstances.Engine.MessageService.Warning(warningtext);
					bp.IsEnabled = false;
					return false;
				}
			}
			else
			{
				bp.IsEnabled = false;
				return false;
			}
		}

		/// <summary>
		/// The local flag is cleared before the controller call, so an offline or unmatched
		/// breakpoint still ends up disabled; a BP not in the list throws.
		/// </summary>
		public void DisableBreakpoint(IBP ibp)
		{
			BP bp = ibp as BP;
			if (bp == null)
				throw new ArgumentNullException("bp");

			if (IsSet(bp))
				bp.IsEnabled = false;
			else
				throw new InvalidOperationException("A breakpoint which is not set cannot be disabled.");

			IOnlineApplication currentApplication = GetOnlineApplication(bp);
			if (null != currentApplication)
			{
				ICompiledPOU compiledPOU = null;
				IBreakpoint breakpoint = null;
				if (GetOnlineBreakpoint(bp, out compiledPOU, out breakpoint))
				{
					currentApplication.ClearPermanentBreakpoint(compiledPOU, breakpoint);
				}
			}
		}

		/// <summary>
		/// Returns a copy, so callers such as OnPrimaryProjectSwitched can clear breakpoints while
		/// walking the result.
		/// </summary>
		public IBP[] GetBreakpoints()
		{
			IBP[] bps = new IBP[_breakpoints.Count];
			_breakpoints.CopyTo(bps);
			return bps;
		}

		/// <summary>
		/// Filters by application guid only; the foreach cast to BP holds because only BP instances
		/// are ever added.
		/// </summary>
		public IBP[] GetBreakpoints(Guid applicationGuid)
		{
			ArrayList retbps = new ArrayList();
			foreach (BP bp in _breakpoints)
			{
				if (bp.ApplicationGuid == applicationGuid)
					retbps.Add(bp);
			}
			IBP[] retval = new IBP[retbps.Count];
			retbps.CopyTo(retval);
			return retval;
		}

		/// <summary>
		/// A breakpoint without an instance path matches every requested instance path; one with a
		/// path matches only an equal path.
		/// </summary>
		public IBP[] GetBreakpoints(Guid applicationGuid, int nProjectHandle, Guid objectGuid, string stInstancePath)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);
			ArrayList retbps = new ArrayList();
			foreach (BP bp in _breakpoints)
			{
				if (bp.ApplicationGuid == applicationGuid &&
					bp.ProjectHandle == nProjectHandle &&
					bp.ObjectGuid == objectGuid)
				{
					if (bp.InstancePath == null || bp.InstancePath == stInstancePath)
						retbps.Add(bp);
				}
			}
			IBP[] retval = new IBP[retbps.Count];
			retbps.CopyTo(retval);
			return retval;
		}

		/// <summary>
		/// All four Can* checks use the same rule: the application exists, has a current position
		/// and is halted.
		/// </summary>
		public bool CanRunToCursor(Guid applicationGuid)
		{
			IOnlineApplication onlappl = SystemInstances.OnlineMgr.GetApplication(applicationGuid);
			return onlappl != null &&
				onlappl.CurrentPosition != null &&
				onlappl.ApplicationState == PELTELOR.ElreVia.Core.Online.ApplicationState.Halted;
		}
		public bool CanStepInto(Guid applicationGuid)
		{
			IOnlineApplication onlappl = SystemInstances.OnlineMgr.GetApplication(applicationGuid);
			return onlappl != null &&
				onlappl.CurrentPosition != null &&
				onlappl.ApplicationState == PELTELOR.ElreVia.Core.Online.ApplicationState.Halted;
		}
		public bool CanStepOver(Guid applicationGuid)
		{
			IOnlineApplication onlappl = SystemInstances.OnlineMgr.GetApplication(applicationGuid);
			return onlappl != null &&
				onlappl.CurrentPosition != null &&
				onlappl.ApplicationState == PELTELOR.ElreVia.Core.Online.ApplicationState.Halted;
		}
		public bool CanStepOut(Guid applicationGuid)
		{
			IOnlineApplication onlappl = SystemInstances.OnlineMgr.GetApplication(applicationGuid);
			return onlappl != null &&
				onlappl.CurrentPosition != null &&
				onlappl.ApplicationState == PELTELOR.ElreVia.Core.Online.ApplicationState.Halted;
		}

		/// <summary>
		/// Places the step-over breakpoints and then a temporary breakpoint at the entry of each
		/// POU the current statement may call, so execution halts in whichever callee runs first.
		/// </summary>
		public void SetStepIntoBreakpoints(IOnlineApplication onlappl, ICompileContext comcon, ICompiledPOU cpou, IBreakpoint breakpoint)
		{
			SetStepOverBreakpoints(onlappl, comcon, cpou, breakpoint);
			IStepInPosition[] positions = breakpoint.StepInSuccessors;
			if (positions == null)
				return;
			ArrayList signatures = new ArrayList();
			foreach (IStepInPosition pos in positions)
			{
				switch (pos.KindOfCall)
				{
					// Function and operator calls are statically bound, so the one signature named
					// by the step-in position is the only target.
					case KindOfCall.FunctionCall:
					case KindOfCall.OperatorCall:
						{
							// Alle statisch gebundenen Leseoperationen und Funktionaufrufe sind auszuwählen
							ISignature sig = comcon.GetSignatureById(pos.SignatureId);
							if (sig != null)
								signatures.Add(sig);
							break;
						}
					// A method call may reach an override, so besides the named method every
					// signature whose base chain reaches the method's parent contributes its first
					// subsignature with the same name.
					case KindOfCall.MethodCall:
						{
							ISignature method = comcon.GetSignatureById(pos.SignatureId);
							// etwaige final-Methoden werden mit null markiert
							ISignature[] all = comcon.AllSignatures;
							signatures.Add(method);
							foreach (ISignature sig in all)
							{
								// Ist die betreffende Signatur eine Unterklasse?
								int baseSigId = sig.BaseSignatureId;
								bool bDerivedMethod = false;
								// Walks up the base chain until the id is -1 or unknown; for
								// example with C deriving from B deriving from A, and the method
								// declared in A, C's chain B then A matches.
								while (-1 != baseSigId)
								{
									if (baseSigId == method.ParentSignatureId)
									{
										bDerivedMethod = true;
										break;
									}
									ISignature sigTemp = comcon.GetSignatureById(baseSigId);
									if (sigTemp == null)
										break;
									baseSigId = sigTemp.BaseSignatureId;
								}

								if (bDerivedMethod == true)
								{
									// Alle Methoden mit gleichem Namen suchen
									ISignature[] subSignatures = sig.SubSignatures;
									foreach (ISignature subSig in subSignatures)
									{
										if (subSig.Name == method.Name)
										{
											signatures.Add(subSig);
											break;
										}
									}
								}
							}
							break;
						}
					// An interface call may land in any signature that implements the interface
					// directly or through a base, and in that signature or any of its bases that
					// defines a member of the same name.
					case KindOfCall.InterfaceCall:
						{
							// Interface-Methode bzw. -Eigenschaft
							ISignature interfaceMethod = comcon.GetSignatureById(pos.SignatureId);
							if (interfaceMethod != null)
							{
								// unterstuetztes Interface
								ISignature intSig = comcon.GetSignatureById(interfaceMethod.ParentSignatureId);
								ISignature[] signatures2 = comcon.AllSignatures;
								foreach (ISignature sig in signatures2)
								{
									ISignature sigTemp = sig;
									// Soll der Funktionsbaustein das Interface implementieren?
									bool bImplementsIntefrace = false;
									// The inner break only leaves the id loop; the walk continues
									// up the base chain until GetSignatureById returns null.
									while (sigTemp != null)
									{
										int[] impIntfIds = sigTemp.InterfaceIds;
										foreach (int impIntfId in impIntfIds)
										{
											if (impIntfId == intSig.Id)
											{
												bImplementsIntefrace = true;
												break;
											}
										}
										sigTemp = comcon.GetSignatureById(sigTemp.BaseSignatureId);
									}
									// FB implementiert das Interface
									if (bImplementsIntefrace)
									{
										// Nach Methode/Eigenschaft im FB und den Basis-FB's suchen
										sigTemp = sig;
										while (sigTemp != null)
										{
											ISignature[] subSignatures = sigTemp.SubSignatures;
											foreach (ISignature subSig in subSignatures)
											{
												if (subSig.Name == interfaceMethod.Name)
												{
													signatures.Add(subSig);
													break;
												}
											}
											sigTemp = comcon.GetSignatureById(sigTemp.BaseSignatureId);
										}
									}
								}
							}
							break;
						}
				}
			}
			// Each candidate with a non-empty breakpoint list gets one temporary breakpoint,
			// without instance path or tasks, on the list's First entry when IBreakpointList2 is
			// available and otherwise on its last entry.
			foreach (ISignature sig in signatures)
			{
				ICompiledPOU cpouTemp = comcon.GetCompiledPOUById(sig.Id);
				if (cpouTemp != null &&
					cpouTemp.BreakpointList != null &&
					cpouTemp.BreakpointList.Count > 0)
				{
					IBreakpoint bpTemp = null;
					if (cpouTemp.BreakpointList is IBreakpointList2)
						bpTemp = (cpouTemp.BreakpointList as IBreakpointList2).First;
					else
						bpTemp = cpouTemp.BreakpointList[cpouTemp.BreakpointList.Count - 1];
					onlappl.SetTemporaryBreakpoint(cpouTemp, bpTemp, null, null);
				}
			}
		}

		/// <summary>
		/// Successors are indices into the same POU's breakpoint list; a statement without
		/// successors leaves the POU, so stepping over becomes stepping out.
		/// </summary>
		public void SetStepOverBreakpoints(IOnlineApplication onlappl, ICompileContext comcon, ICompiledPOU cpou, IBreakpoint breakpoint)
		{
			int[] successors = breakpoint.Successors;
			if (successors == null ||
				successors.Length == 0)
			{
				SetStepOutBreakpoints(onlappl, comcon);
			}
			else
			{
				foreach (int nSucc in successors)
				{
					IBreakpoint breakpointTemp = cpou.BreakpointList[nSucc];
					onlappl.SetTemporaryBreakpoint(cpou, breakpointTemp, null, null);
				}
			}
		}

		/// <summary>
		/// Searches the call stack outward from the caller of the current POU and places one
		/// temporary breakpoint at the first place where execution resumes; a stack of one or no
		/// entries places nothing.
		/// </summary>
		public void SetStepOutBreakpoints(IOnlineApplication onlappl, ICompileContext comcon)
		{
			ICallStackEntry[] callStack = onlappl.CallStack;
			if (callStack == null ||
				callStack.Length <= 1)
				return;
			// The POU at the current halt position is needed to find the task's successor when a
			// caller is a task.
			ICompiledPOU nextcpou = comcon.GetPOUByCodePosition(onlappl.CurrentPosition.Area, (uint)onlappl.CurrentPosition.Offset);
			// the first entry is the current called method
			for (int i = 1; i < callStack.Length; i++)
			{
				ICallStackEntry entry = callStack[i];
				IDataLocation dl = entry.LocationPOU;
				ICompiledPOU cpou = comcon.GetPOUByCodePosition(dl.Area, (uint)dl.Offset);
				if (cpou != null)
				{
					IBreakpoint bp = null;
					ISignature sigTask = comcon.GetSignatureById(cpou.SignatureId);
					// Compares only the first characters of the name, so any POU whose name starts
					// with the CALLTASK__ prefix counts as a task, as does one whose signature has
					// the task cycle attribute.
					bool bIsTask = string.Compare(cpou.Name, 0, "CALLTASK__", 0, "CALLTASK__".Length) == 0;
					if (!bIsTask && sigTask.HasAttribute(CompileAttributes.ATTRIBUTE_TASKCYCLE))
						bIsTask = true;
					if (bIsTask)
					{
						ICompiledPOU cpouTask = comcon.GetTaskSuccessor(nextcpou, sigTask);
						if (cpouTask != null)
						{
							// For a task the breakpoint goes on the last entry of the successor
							// POU's list, and the search stops.
							bp = cpouTask.BreakpointList[cpouTask.BreakpointList.Count - 1];
							onlappl.SetTemporaryBreakpoint(cpouTask, bp, null, null);
							return;
						}
					}
					if (cpou.BreakpointList != null)
					{
						// The breakpoint list is indexed by offsets relative to the POU's code;
						// for example a return address at 0x1040 in code starting at 0x1000 gives
						// 0x40.
						int nCodePosition = dl.Offset - cpou.CompiledCode.Location.Offset;
						bp = cpou.BreakpointList.GetByCodePosition(nCodePosition);
						if (bp != null)
						{
							// exit breakpoint found immediately at code position
							onlappl.SetTemporaryBreakpoint(cpou, bp, null, null);
							return;
						}
						IStepInPosition pos = null;
						// If no breakpoint sits exactly at the return address, the call's step-in
						// position supplies the breakpoint that follows the call.
						bp = cpou.BreakpointList.GetByStepOutPosition(nCodePosition, ref pos);
						if (bp != null && pos != null)
						{
							// exit breakpoint found at step in position
							onlappl.SetTemporaryBreakpoint(cpou, pos.StepOutBreakpoint, null, null);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless the application is logged in, halted at a known position and has a
		/// compile context.
		/// </summary>
		public void StepInto(Guid applicationGuid)
		{
			IOnlineManager onlmgr = SystemInstances.OnlineMgr;
			IOnlineApplication onlappl = onlmgr.GetApplication(applicationGuid);
			if (onlappl != null)
			{
				if (false == onlappl.IsLoggedIn ||
					onlappl.CurrentPosition == null ||
					onlappl.ApplicationState != PELTELOR.ElreVia.Core.Online.ApplicationState.Halted)
					return;
				ICompileContext comcon = Common.GetCompileContext(applicationGuid);
				if (comcon == null)
					return;
				ICompiledPOU cpou = null;
				IBreakpoint bp = comcon.GetBreakpointByCodePosition(onlappl.CurrentPosition.Area, (uint)onlappl.CurrentPosition.Offset, ref cpou);
				if (bp != null)
					SetStepIntoBreakpoints(onlappl, comcon, cpou, bp);
				// Starts the application even when no breakpoint was found at the current
				// position, in which case no temporary breakpoint is placed first.
				onlappl.Start();
			}
		}
		public void StepOver(Guid applicationGuid)
		{
			IOnlineManager onlmgr = SystemInstances.OnlineMgr;
			IOnlineApplication onlappl = onlmgr.GetApplication(applicationGuid);
			if (onlappl != null)
			{
				if (false == onlappl.IsLoggedIn ||
					onlappl.CurrentPosition == null ||
					onlappl.ApplicationState != PELTELOR.ElreVia.Core.Online.ApplicationState.Halted)
					return;
				ICompileContext comcon = Common.GetCompileContext(applicationGuid);
				if (comcon == null)
					return;
				ICompiledPOU cpou = null;
				IBreakpoint bp = comcon.GetBreakpointByCodePosition(onlappl.CurrentPosition.Area, (uint)onlappl.CurrentPosition.Offset, ref cpou);
				if (bp != null)
					SetStepOverBreakpoints(onlappl, comcon, cpou, bp);
				onlappl.Start();
			}
		}
		public void StepOut(Guid applicationGuid)
		{
			IOnlineManager onlmgr = SystemInstances.OnlineMgr;
			IOnlineApplication onlappl = onlmgr.GetApplication(applicationGuid);
			if (onlappl != null)
			{
				if (false == onlappl.IsLoggedIn ||
					onlappl.CurrentPosition == null ||
					onlappl.ApplicationState != PELTELOR.ElreVia.Core.Online.ApplicationState.Halted)
					return;
				ICompileContext comcon = Common.GetCompileContext(applicationGuid);
				if (comcon == null)
					return;
				SetStepOutBreakpoints(onlappl, comcon);
				onlappl.Start();
			}
		}

		// used in command
		public IBreakpoint GetBreakpointByCurrentEditorPosition(out ICompiledPOU cpou, out IBP theBp)
		{
			IEditorView view = SystemInstances.Engine.Frame.EditorViewInFront;
			IHasOnlineMode hasOnlineMode = view as IHasOnlineMode;
			Debug.Assert(hasOnlineMode != null);
			Debug.Assert(hasOnlineMode.OnlineState.OnlineApplication != Guid.Empty);
			long nStartPosition;
			int nLength;
			view.GetSelection(out nStartPosition, out nLength);
			if (view is IHasModifiableBreakpoints)
			{
				// Editors implementing IHasModifiableBreakpoints may move the selection start
				// before it is checked.
				nStartPosition = (view as IHasModifiableBreakpoints).ModifyPositionForBreakpoint(nStartPosition);
			}
			string stInstancePath = GetInstancePath(view, hasOnlineMode.OnlineState.OnlineApplication, hasOnlineMode.OnlineState.InstancePath);
			cpou = null;
			theBp = null;
			if (IsBreakpointPosition(hasOnlineMode.OnlineState.OnlineApplication, view.Editor.ProjectHandle, view.Editor.ObjectGuid, nStartPosition, out nStartPosition, out nLength))
				theBp = CreateBreakpoint(hasOnlineMode.OnlineState.OnlineApplication, view.Editor.ProjectHandle, view.Editor.ObjectGuid, nStartPosition, stInstancePath, null, HitCountCondition.None, -1);
			IBreakpoint breakpoint;
			if (theBp != null && this.GetOnlineBreakpoint(theBp as BP, out cpou, out breakpoint))
			{
				return breakpoint;
			}
			return null;
		}

		/// <summary>
		/// Places a temporary breakpoint at the cursor position with the BP's instance path and
		/// tasks and starts the application; nothing happens without a breakpoint or compiled POU
		/// there.
		/// </summary>
		public void RunToCursor(Guid guidApplication)
		{
			Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
			Debug.Assert(SystemInstances.Engine.Frame != null);
			ICompiledPOU cpou;
			IBP bp;
			IBreakpoint breakpoint = this.GetBreakpointByCurrentEditorPosition(out cpou, out bp);
			if (breakpoint != null)
			{
				// Settings temporary bp at current editor position !
				if (cpou != null)
				{
					IOnlineApplication onlappl = SystemInstances.OnlineMgr.GetApplication(guidApplication);
					if (onlappl != null)
					{
						onlappl.SetTemporaryBreakpoint(cpou, breakpoint, bp.InstancePath, bp.Tasks);
						onlappl.Start();
					}
				}
			}
		}

		/// <summary>
		/// On false the out values keep their defaults: handle -1, empty guid, position -1, length
		/// 0 and null strings; the task is returned as null on success too.
		/// </summary>
		public bool GetCurrentStatement(Guid applicationGuid, out int nProjectHandle, out Guid objectGuid, out long nPosition, out int nLength, out string stInstancePath, out string stTask, out int nCurrentHitCount)
		{
			nProjectHandle = -1;
			objectGuid = Guid.Empty;
			nPosition = -1;
			nLength = 0;
			stInstancePath = null;
			stTask = null;

			ISignature signature;
			IBreakpoint breakpoint = GetBreakpointByCurrentStatement(applicationGuid, out signature, out nCurrentHitCount, out stInstancePath);
			if (breakpoint != null && signature != null)
			{
				ICompileContext compileContext = Common.GetCompileContext(applicationGuid);
				ICompiledPOU compiledPOU = compileContext.GetCompiledPOUById(signature.Id);
				ISourcePosition source = compiledPOU.GetSourcePositionOfBreakpoint(breakpoint);
				// The compiled library handle is mapped back to its source library handle, the
				// reverse of the translation used on input.
				nProjectHandle = _reloadedSourceLibraries.GetSourceLibraryProjectHandle(source.ProjectHandle);
				objectGuid = source.ObjectGuid;
				nPosition = PositionHelper.CombinePosition(source.Position, source.PositionOffset);
				nLength = source.Length;
				stTask = null;
				return true;
			}
			return false;
		}

		#endregion

		#region IBPManager2

		/// <summary>
		/// The event accessors store handlers in weak multicast delegates instead of a normal event
		/// field.
		/// </summary>
		public event BPEventHandler BreakpointSet
		{
			add { _ehBreakpointSet = WeakMulticastDelegate.CombineUnique(_ehBreakpointSet, value); }
			remove { _ehBreakpointSet = WeakMulticastDelegate.Remove(_ehBreakpointSet, value); }
		}

		public event BPEventHandler BreakpointCleared
		{
			add { _ehBreakpointCleared = WeakMulticastDelegate.CombineUnique(_ehBreakpointCleared, value); }
			remove { _ehBreakpointCleared = WeakMulticastDelegate.Remove(_ehBreakpointCleared, value); }
		}

		public event BPEventHandler BreakpointChanged
		{
			add { _ehBreakpointChanged = WeakMulticastDelegate.CombineUnique(_ehBreakpointChanged, value); }
			remove { _ehBreakpointChanged = WeakMulticastDelegate.Remove(_ehBreakpointChanged, value); }
		}

		public event EventHandler CurrentStatementChanged
		{
			add { _ehCurrentStatementChanged = WeakMulticastDelegate.CombineUnique(_ehCurrentStatementChanged, value); }
			remove { _ehCurrentStatementChanged = WeakMulticastDelegate.Remove(_ehCurrentStatementChanged, value); }
		}

		/// <summary>
		/// The list is saved before subscribers are told about the change.
		/// </summary>
		protected virtual void OnBreakpointSet(BPEventArgs e)
		{
			SaveBreakpoints();

			if (null != _ehBreakpointSet)
				_ehBreakpointSet.Invoke(new object[2] { this, e });
		}

		protected virtual void OnBreakpointCleared(BPEventArgs e)
		{
			SaveBreakpoints();

			if (null != _ehBreakpointCleared)
				_ehBreakpointCleared.Invoke(new object[2] { this, e });
		}

		protected virtual void OnBreakpointChanged(BPEventArgs e)
		{
			SaveBreakpoints();

			if (null != _ehBreakpointChanged)
				_ehBreakpointChanged.Invoke(new object[2] { this, e });
		}

		/// <summary>
		/// A position change alters no breakpoint, so nothing is saved here.
		/// </summary>
		protected virtual void OnCurrentStatementChanged(EventArgs e)
		{
			if (null != _ehCurrentStatementChanged)
				_ehCurrentStatementChanged.Invoke(new object[2] { this, e });
		}

		/// <summary>
		/// Lets a BP report its own changes, which then save the list and notify BreakpointChanged
		/// subscribers.
		/// </summary>
		internal void RaiseBreakpointChanged(BPEventArgs e)
		{
			OnBreakpointChanged(e);
		}

		#endregion

		/// <summary>
		/// IndexOf compares with Equals, so whatever equality BP defines decides whether a
		/// breakpoint counts as set.
		/// </summary>
		internal bool IsSet(BP bp)
		{
			return (_breakpoints.IndexOf(bp) >= 0);
		}

		#region Help-Functions

		/// <summary>
		/// returns full path of the instance if its correct
		/// otherwise an empty string is returned
		/// </summary>
		/// <param name="editorView">cureent editor view</param>
		/// <param name="guidApplication">guid of online application</param>
		/// <param name="stInstancePath">instance path string</param>
		/// <returns>full path or empty string</returns>
		private static string GetInstancePath(IEditorView editorView, Guid guidApplication, string stInstancePath)
		{
			// Es soll eine Instanz gesucht werden
			if (null != stInstancePath && string.Empty != stInstancePath)
			{
				// Only a variable reference resolving to an absolute address is accepted, and only
				// when the editor's compiled POU has an __INSTANCEPOINTER variable; every other
				// path yields an empty string.
				IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(stInstancePath);
				if (varRef != null &&
					varRef.AddressInfo is IAbsoluteAddressInfo)
				{
					// ::GetVarReference returns (in case of absolute addresses) the name of the global variable accessed by the AT declaration 
					{
						ICompileContext icmcCompileContext = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(guidApplication);
						ISignature icsiSignatureHost = null;
						IVariable irvVariableInstancePointer = null;
						ICompiledPOU ihmCompiledPOU = Common.FindCompiledPOU(icmcCompileContext, editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
						if (null != icmcCompileContext && null != ihmCompiledPOU)
							icsiSignatureHost = icmcCompileContext.GetSignatureById(ihmCompiledPOU.SignatureId);
						if (null != icsiSignatureHost)
							irvVariableInstancePointer = icsiSignatureHost["__INSTANCEPOINTER"];
						if (null != irvVariableInstancePointer)
						{
							// instance path is a valid full path name of an absolute variable
							return stInstancePath;
						}
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Follows application compile context, compiled POU and breakpoint list to the compiled
		/// breakpoint at the BP's source position; any missing step or thrown exception gives
		/// false.
		/// </summary>
		bool GetOnlineBreakpoint(BP bp, out ICompiledPOU compiledPOU, out IBreakpoint breakpoint)
		{
			Debug.Assert(bp != null);
			compiledPOU = null;
			breakpoint = null;
			try
			{
				ICompileContext compileContext = Common.GetCompileContext(bp.ApplicationGuid);
				if (compileContext == null)
					return false;

				compiledPOU = Common.FindCompiledPOU(compileContext, bp.ProjectHandle, bp.ObjectGuid);
				if (compiledPOU == null)
					return false;

				IBreakpointList breakpointList = compiledPOU.BreakpointList;
				if (null == breakpointList)
					return false;

				// The BP's project handle, object guid and combined position are wrapped as a
				// source position for the lookup.
				breakpoint = breakpointList.FindBySourcePosition(new MySourcePosition(bp.ProjectHandle, bp.ObjectGuid, bp.Position));
				return (null != breakpoint);
			}
			catch // for any case the FB is implicit compiled                  
			{
				return false;
			}
		}

		/// <summary>
		/// Used by SetBreakpoint, which needs only the yes or no and discards the outputs.
		/// </summary>
		bool HasOnlineBreakpoint(BP bp)
		{
			ICompiledPOU compiledPOU = null;
			IBreakpoint breakpoint = null;
			return GetOnlineBreakpoint(bp, out compiledPOU, out breakpoint);
		}

		/// <summary>
		/// Returns the application only while it is logged in; lookup failures are swallowed and
		/// give null.
		/// </summary>
		IOnlineApplication GetOnlineApplication(BP bp)
		{
			Debug.Assert(bp != null);

			try
			{
				IOnlineApplication onlineApplication = SystemInstances.OnlineMgr.GetApplication(bp.ApplicationGuid);
				if (null != onlineApplication &&
					onlineApplication.IsLoggedIn)
				{
					return onlineApplication;
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Finds the compiled breakpoint at the application's halt position and builds the instance
		/// path shown for it; without a halt position, compile context or matching breakpoint,
		/// signature and result are null.
		/// </summary>
		IBreakpoint GetBreakpointByCurrentStatement(Guid applicationGuid, out ISignature signature, out int nCurrentHitCount, out string stInstancePath)
		{
			IOnlineManager onlmgr = SystemInstances.OnlineMgr;
			IOnlineApplication onlappl = onlmgr.GetApplication(applicationGuid);
			IDataLocation dl = onlappl != null ? onlappl.CurrentPosition : null;
			// The hit count is -1 when the application is unknown.
			nCurrentHitCount = onlappl != null ? onlappl.CurrentHitCount : -1;
			stInstancePath = null;
			ICompileContext comcon = Common.GetCompileContext(applicationGuid);
			if (dl != null && comcon != null)
			{
				ICompiledPOU cpou = null;
				IBreakpoint bp = null;
				// OMS is executed
				bool isOMS = (0 != (OperatingState.OMS & onlappl.OperatingState));
				if (isOMS)
				{
					// find the first breakpoint which is not defined within an external library
					ICompileContext2 compileContext2 = comcon as ICompileContext2;
					if (compileContext2 != null)
					{
						bp = compileContext2.FindBreakpointByCodePosition(dl.Area, (uint)dl.Offset, true, ref cpou);
					}
				}
				else
				{
					bp = comcon.GetBreakpointByCodePosition(dl.Area, (uint)dl.Offset, ref cpou);
				}
				if (bp != null && cpou != null)
				{
					signature = comcon.GetSignatureById(cpou.SignatureId);

					stInstancePath = onlappl.CurrentInstancePath;
					string sApplication = Common.GetApplicationName(applicationGuid);
					// Without an instance path from the controller the path starts at the
					// application name; for example an action A of an FB in application App gives
					// App.A, or App, the library namespace and A when the signature comes from a
					// library.
					if (null == stInstancePath)
					{
						stInstancePath = sApplication;
						if (signature.POUType == Operator.Action ||
							signature.POUType == Operator.Transition)
						{
							// the declaring POU is a FB
							// append full namespace for action or transition.
							// not really nice but we have to be compatible to the single step compiler (#23053)
							if (comcon is ICompileContext8 && !string.IsNullOrEmpty(signature.LibraryPath))
							{
								stInstancePath += "." +
									(comcon as ICompileContext8).GetLibraryNamespace(signature.LibraryPath) +
									"." +
									signature.OrgName;
							}
							else
							{
								stInstancePath += "." + signature.OrgName;
							}
						}
						else if (signature.POUType == Operator.Implementation ||
							signature.POUType == Operator.Property)
						{
							// the declaring POU is a FB or method
							ISignature sigHost = comcon.GetSignatureById(signature.ParentSignatureId);
							if (sigHost != null)
								stInstancePath += "." + sigHost.OrgName;
							if (sigHost == null || sigHost.POUType != Operator.Class)
								stInstancePath += "." + signature.OrgName;
						}
					}
					else
					{
						// the declaring POU is a method or class (but not an action or transition)
						stInstancePath = sApplication + "." + stInstancePath;
					}

					return bp;
				}
			}
			signature = null;
			return null;
		}

		/// <summary>
		/// Formats the object's full name and the position text as name - position; any exception
		/// yields an empty string.
		/// </summary>
		private static string GetLocationText(IBP bp)
		{
			Debug.Assert(bp != null);

			try
			{
				string stName = SystemInstances.ObjectMgr.GetFullName(bp.ProjectHandle, bp.ObjectGuid);
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(bp.ProjectHandle, bp.ObjectGuid);
				Debug.Assert(mo != null);
				string stPositionText = mo.Object.GetPositionText(bp.Position);
				return String.Format("{0} - {1}", stName, stPositionText);
			}
			catch
			{
			}
			return String.Empty;
		}

		/// <summary>
		/// Skipped while the primary project is being switched, so reloading does not overwrite the
		/// stored list.
		/// </summary>
		void SaveBreakpoints()
		{
			if (false == _bDoNotSaveBreakpoints)
				OptionsHelper.BreakpointList = _breakpoints;
		}

		#endregion

		#region Events Handler

		/// <summary>
		/// Clears every breakpoint and reloads the stored list for the new project with saving
		/// suppressed; the finally block re-enables saving even if loading throws.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			try
			{
				_bDoNotSaveBreakpoints = true;

				// Delete all breakpoints
				IBP[] bps = GetBreakpoints();
				Debug.Assert(bps != null);
				foreach (IBP ibp in bps)
				{
					ClearBreakpoint(ibp);
				}

				// Load breakpoint list (none where the primary project was closed)
				ArrayList arrays = newProject != null ? OptionsHelper.BreakpointList : new ArrayList();
				Debug.Assert(arrays != null);
				foreach (BP bp in arrays)
				{
					// Loaded breakpoints are rebound to the new project's handle and to this
					// manager before being set.
					bp.ProjectHandle = newProject.Handle;
					bp.SetBPManager(this);
					SetBreakpoint(bp);
				}
				_reloadedSourceLibraries.Clear();
			}
			finally
			{
				_bDoNotSaveBreakpoints = false;
			}
		}

		/// <summary>
		/// Each breakpoint of the application is pushed to the controller again; those without a
		/// compiled match produce a warning and stay disabled.
		/// </summary>
		private void OnAfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			// The application's breakpoints are set on the controller again.
			IBP[] bps = GetBreakpoints(e.GuidObject);
			Debug.Assert(bps != null);

			foreach (IBP ibp in bps)
			{
				EnableBreakpoint(ibp);
			}
		}

		/// <summary>
		/// Only the local flag changes; no controller call is made for the application that logged
		/// out.
		/// </summary>
		private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			// On logout the breakpoints of this application are marked disabled locally.
			IBP[] bps = GetBreakpoints(e.GuidObject);
			Debug.Assert(bps != null);

			foreach (IBP ibp in bps)
			{
				BP bp = (BP)ibp;
				bp.IsEnabled = false;
			}
		}

		/// <summary>
		/// Moves the hit mark to the set breakpoint matching the new halt position and raises
		/// CurrentStatementChanged even when none matches.
		/// </summary>
		private void OnCurrentPositionChanged(object sender, OnlineEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			ISignature icsiSignature;
			int nCurrentHitCount;
			string stInstancePath;
			IBreakpoint newbp = GetBreakpointByCurrentStatement(e.GuidObject, out icsiSignature, out nCurrentHitCount, out stInstancePath);
			BP bp = null, hitbp = null;

			// Find appropriate breakpoint
			IBP[] bps = GetBreakpoints(e.GuidObject);
			Debug.Assert(bps != null);

			foreach (IBP ibp in bps)
			{
				BP bpTemp = (BP)ibp;

				if (bpTemp.IsHit)
				{
					Debug.Assert(hitbp == null); // es kann nur einen Haltepunkt geben
					hitbp = bpTemp;
				}

				long nPosition;
				short nPositionOffset;
				// The BP stores a combined position, so it is split into position and offset to
				// compare with the compiled breakpoint's source position.
				PositionHelper.SplitPosition(bpTemp.Position, out nPosition, out nPositionOffset);

				if (newbp != null &&
					icsiSignature.ObjectGuid == bpTemp.ObjectGuid &&
					newbp.Position.Position == nPosition &&
					newbp.Position.PositionOffset == nPositionOffset)
				{
					bp = bpTemp;
				}
			}
			// The previously hit breakpoint is released only when a different one, or none, is hit
			// now.
			if (hitbp != bp && hitbp != null)
				hitbp.Unhit();

			if (bp != null)
				bp.Hit(nCurrentHitCount);
			OnCurrentStatementChanged(EventArgs.Empty);
		}

		#endregion

		#region BreakpointProxy

		/// <summary>
		/// Records which source library project stands for a compiled library project, so later
		/// translations of project handles use it.
		/// </summary>
		internal void PutSourceLibrary(int nCompiledProjectHandle, int nSourceProjectHandle)
		{
			_reloadedSourceLibraries.PutSourceLibrary(nCompiledProjectHandle, nSourceProjectHandle);
		}

		internal bool HasSourceLibrary(int nCompiledProjectHandle)
		{
			return _reloadedSourceLibraries.HasSourceLibrary(nCompiledProjectHandle);
		}

		internal int GetSourceLibraryProjectHandle(int nCompiledProjectHandle)
		{
			return _reloadedSourceLibraries.GetSourceLibraryProjectHandle(nCompiledProjectHandle);
		}

		#endregion

		/// <summary>
		/// Same as the watchpoint overload, plus a condition string that EnableBreakpoint sends to
		/// applications implementing IOnlineApplication17.
		/// </summary>
		public IBP3 CreateBreakpoint(Guid applicationGuid, int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath, string[] tasks, HitCountCondition hitCountCondition, int nHitCount, bool bWatchpoint, string stCondition)
		{
			nProjectHandle = _reloadedSourceLibraries.GetCompiledLibraryProjectHandle(nProjectHandle);
			BP bp = new BP(this, applicationGuid, nProjectHandle, objectGuid, nPosition, stInstancePath, tasks, hitCountCondition, nHitCount, bWatchpoint);
			bp.Condition = stCondition;
			return bp;
		}

		/// <summary>
		/// Returns a new helper on every call; nothing is shared with the manager's state.
		/// </summary>
		public IBPHelper CreateBreakpointHelper()
		{
			return new BreakpointHelper();
		}
	}
}
