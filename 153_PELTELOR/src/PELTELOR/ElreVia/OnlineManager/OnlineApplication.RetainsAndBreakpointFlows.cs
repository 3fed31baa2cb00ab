using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.OnlineManager
{
	public partial class OnlineApplication
	{
		/// <summary>
		/// The retain copy of a written variable: the variable of the retain definitions whose
		/// name is the watched expression, as an expression that writes the same prepared value
		/// to the copy's address. Null where the variable has no retain copy.
		/// </summary>
		private IMonitoringExpression LookForImplicitRetainVariables(ISignature signatureRetains, IMonitoringExpression monexpr, ICompileContext compileContext, IScope signatureGlobalScope)
		{
			if (monexpr.VarRef == null || monexpr.VarRef.WatchExpression == null || monexpr.VarRef.AddressInfo == null || signatureRetains.All == null)
				return null;
			string stExpression = monexpr.VarRef.WatchExpression.ToString();
			foreach (IVariable variable in signatureRetains.All)
			{
				if (!string.Equals(variable.Name, stExpression, StringComparison.OrdinalIgnoreCase))
					continue;
				IDataLocation location = variable.DataLocation;
				if (location == null || location.IsRelativ)
					return null;
				byte byBitOffset = location.IsBitLocation ? location.BitNr : (byte)255;
				AbsoluteAddressInfo address = new AbsoluteAddressInfo(location.Area, location.Offset, byBitOffset, monexpr.VarRef.AddressInfo.Size);
				ImplicitMonitoringExpression retain = new ImplicitMonitoringExpression(new ImplicitVarRef(ApplicationGuid, variable.Name, address));
				retain.PreparedValue = monexpr.PreparedValue;
				retain.PreparedRawValue = monexpr.PreparedRawValue;
				return retain;
			}
			return null;
		}
	
		/// <summary>
		/// The flow expressions of the watch list grouped by their breakpoint position: for each
		/// flow variable the POU of the compile context whose breakpoint list holds its breakpoint.
		/// Flows whose POU the context doesn't know are left out. The size of the instance area is
		/// not known here (-1).
		/// </summary>
		LList<BreakpointFlows> SortByBreakpoints(WatchList watchlist, ICompileContext context, out int nInstanceAreaSize)
		{
			nInstanceAreaSize = -1;
			LList<BreakpointFlows> lbps = new LList<BreakpointFlows>();
			if (context == null)
				context = SystemInstances.LanguageModelMgr.GetCompileContext(ApplicationGuid);
			if (context == null)
				return lbps;
			foreach (IMonitoringExpression exp in watchlist.GetExpressions())
			{
				IFlowVarRef fvr = exp.VarRef as IFlowVarRef;
				if (fvr == null || fvr.Breakpoint == null)
					continue;
				foreach (ISignature signature in context.AllSignatures)
				{
					ICompiledPOU cpou = context.GetCompiledPOUById(signature.Id);
					if (cpou != null && cpou.BreakpointList != null && cpou.BreakpointList.GetByCodePosition(fvr.Breakpoint.Offset) == fvr.Breakpoint)
					{
						InsertBreakpointInfo(fvr.Breakpoint, lbps, cpou, null, exp, fvr);
						break;
					}
				}
			}
			return lbps;
		}
	}
}
