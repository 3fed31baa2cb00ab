using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Possibility for checkers to report errors.
	/// </summary>
	public class VisualErrorHandler : IVisualErrorHandler
	{
		private IMetaObject _metaObject;
		private VisualConstraintCheckerCache _cache;

		public VisualErrorHandler(IMetaObject metaObject, VisualConstraintCheckerCache cache)
		{
			_metaObject = metaObject;
			_cache = cache;
		}

		/// <summary>
		/// Reports errors by the checkers.
		/// </summary>
		/// <param name="severity">The error severity</param>
		/// <param name="stError">The error string</param>
		/// <param name="ulPosition">The position of the error in the object</param>
		public void AddError(VisualErrorSeverity severity, string stError, long ulPosition)
		{
			// Each error carries the checked object's GUID and project handle and is added to the
			// cache under that object, so it can be traced back to it.
			_cache.AddError(_metaObject, new VisualError(severity, stError, ulPosition, GetMessageGuidPragma(_metaObject.ObjectGuid), _metaObject.ProjectHandle, _metaObject.ObjectGuid));
		}

		private string GetMessageGuidPragma(Guid objectGuid)
		{
			return "{nobp}" + Utilities.GetMessageGuidPragma(objectGuid);
		}
	}
}
