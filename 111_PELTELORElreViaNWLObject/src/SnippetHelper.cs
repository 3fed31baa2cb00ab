using System;
using System.Runtime.Versioning;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// Maintenance Helper class to generate valid snippet code out of a NWL based
	/// implementation object. 
	/// </summary>
	[TypeGuid("{98E55D15-1F78-43bc-9754-98EC543E8A38}")]
	public class SnippetHelper : ISnippet6
	{
		/// <summary>
		/// When true, GetSnippet(IBoxTree) passes the inverse of this flag as the error option, so
		/// errors in the tree do not stop snippet creation.
		/// </summary>
		private bool _bIgnoreErrors = false;
		private INWLImplementationObject _implObj = null;

		#region ISnippet Members

		/// <summary>
		/// Ignore errors, may produce invalid snippet code but can be useful for debuggin purposes like breakpoints and monitoring mappings
		/// </summary>
		public bool IgnoreErrors
		{
			get
			{
				return _bIgnoreErrors;
			}
			set
			{
				_bIgnoreErrors = value;
			}
		}

		/// <summary>
		/// Create the positioned snippet code for one box tree (network)
		/// </summary>
		public string GetSnippet(IBoxTree ibt)
		{
			LStringBuilder lsb = new LStringBuilder();
			NWLLanguageSnippetProvider treeprovider = new NWLLanguageSnippetProvider(lsb, ibt, null, -1, null, true, !_bIgnoreErrors, true, true, false, false);
			return lsb.ToString();
		}

		/// <summary>
		/// Create the snippet code for one box tree (network). The options have to correspond to the possible network options in three chekboxes. If iot is embedded the option stopOnInstance has to be true.
		/// </summary>
		/// <param name="ibt">IBoxTree</param>
		/// <param name="bErrors">ignore errors</param>
		/// <param name="bPositionPragmas"></param>
		/// <param name="bImplicitVars"></param>
		/// <param name="bIgnoreEnEno"></param>
		/// <param name="bStopOnInstance"></param>
		/// <returns></returns>
		public string GetSnippet(IBoxTree ibt, bool bErrors, bool bPositionPragmas, bool bImplicitVars, bool bIgnoreEnEno, bool bStopOnInstance)
		{
			string strSnippetCode = string.Empty;
			LStringBuilder sb = new LStringBuilder();
			// Each option is passed through as given instead of being fixed as in the overload
			// above.
			NWLLanguageSnippetProvider treeprovider = new NWLLanguageSnippetProvider(sb, ibt, null, -1, null, true, bErrors, bPositionPragmas, bImplicitVars, bIgnoreEnEno, bStopOnInstance);
			strSnippetCode = sb.ToString();
			return strSnippetCode;
		}


		/// <summary>
		/// Create the IL snippet for one network (network class has to implement INetworkWithIL). Position pragmas and implicit variables are dependand on NWL settings.
		/// </summary>
		public string GetSnippetIL(INetworkWithIL inwil, bool bErrors, bool bPositionPragmas)
		{
			// Implicit variables are included by default.
			return GetSnippetIL(inwil, bErrors, bPositionPragmas, true);
		}

		/// <summary>
		/// Create the IL snippet for one network (network class has to implement INetworkWithIL). Position pragmas are dependand on NWL settings.
		/// </summary>
		public string GetSnippetIL(INetworkWithIL inwil, bool bErrors, bool bPositionPragmas, bool bImplicitVars)
		{
			// The cast requires the concrete Network class. For any other INetworkWithIL
			// implementation it yields null, and the call throws.
			LStringBuilder sbLines = new LStringBuilder();
			(inwil as Network).GetImplementationSnippetFromIL(sbLines, bPositionPragmas, bImplicitVars);
			return sbLines.ToString();
		}


		/// <summary>
		/// Create the IL snippet for one IL line in one network (network class has to implement INetworkWithIL). Position pragmas and implicit variables are dependand on NWL settings.
		/// </summary>
		public string GetSnippetIL(INetworkWithIL inwil, int iLineNum, bool bErrors, bool bPositionPragmas, bool bImplicitVars)
		{
			// iLineNum selects a single IL line of the network. The same Network requirement as
			// above applies.
			LStringBuilder sbLine = new LStringBuilder();
			(inwil as Network).GetImplementationSnippetFromIL(sbLine, iLineNum, bPositionPragmas, bImplicitVars);
			return sbLine.ToString();
		}
		#endregion

		#region ISnippet3 Members

		/// <summary>
		/// Set implementation object
		/// </summary>
		/// <param name="implObj"></param>
		public void SetImplObject(INWLImplementationObject implObj)
		{
			// store implementation object
			_implObj = implObj;
		}

		#endregion

		#region ISnippet6 Members

		/// <summary>
		/// Create the snippet code for one box tree (network) as ISequenceStatement within a precompiled object
		/// </summary>
		/// <param name="ibt">IBoxTree</param>
		/// <param name="snippetParams">SnippetParams</param>
		/// <returns></returns>
		public ISequenceStatement GetStructuredSnippet(IBoxTree ibt, SnippetParams snippetParams)
		{
			// SetImplObject must be called first. Both checks throw a plain Exception instead of
			// returning null.
			if (_implObj == null)
				throw new Exception("Implementation object is not set");

			if (!(_implObj is IStructuredLanguageModelSnippetProvider))
				throw new Exception("Implementation object has to support structured language model");

			ISequenceStatement result = null;

			// The result stays null when the created builder does not implement
			// ILanguageModelBuilder3. The manager cast itself throws if LanguageModelMgr is not an
			// ILanguageModelManager16.
			ILanguageModelBuilder3 builder = ((ILanguageModelManager16)SystemInstances.LanguageModelMgr).CreateLanguageModelBuilder() as ILanguageModelBuilder3;
			if (null != builder)
			{
				NWLStructuredImplementationSnippetProvider treeprovider = new NWLStructuredImplementationSnippetProvider(builder, _implObj.OwnerObject, snippetParams);
				// Visiting the tree fills the provider, so Result is read only after the whole
				// tree has been walked.
				ibt.Visit(treeprovider);
				result = treeprovider.Result; 
			}

			return result;
		}

		#endregion
	}
}
