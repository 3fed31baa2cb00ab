/*
 * Base class that keeps a free-text annotation in a protected field and exposes it as a read/write
 * property, shown in the property grid with a localized name and description.
 */
using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.PackageManagement
{
	#region Abstract Classes

	[Serializable]
	abstract class AbstractAnnotation : IHasAnnotation
	{
		protected string _stAnnotation;

		protected AbstractAnnotation()
		{
		}

		#region IHasAnnotation Members

		[Browsable(true)]
		[LocalizedDisplayName("PropertyGridAnnotationDisplayNameAttribute")]
		[LocalizedDescription("PropertyGridAnnotationDescriptionAttribute")]
		public string Annotation
		{
			get
			{
				return _stAnnotation;
			}
			set
			{
				_stAnnotation = value;
			}
		}
		#endregion
	}
	#endregion
}
