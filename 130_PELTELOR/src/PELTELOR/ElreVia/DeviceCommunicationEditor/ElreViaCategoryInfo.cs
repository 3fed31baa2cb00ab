/*
 * Adapts an ILogCategory into an AbstractCategory entry for the component list. A null category
 * becomes the all-components entry, named ALLCOMPONENTS, which ElreViaLoggerModel treats as no
 * filter.
 */
using PELTELOR.ElreVia.Logging;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	public class ElreViaCategoryInfo : AbstractCategory
	{
		private ILogCategory	_category;

		public ElreViaCategoryInfo(ILogCategory category)
		{
			if (category == null)
			{
				_stName						= ElreViaLoggerModel.ALLCOMPONENTS;
			}
			else
			{
				_category					= category;
				// The name is copied once here, so a later rename of the category is not seen.
				_stName						= _category.Name;
			}
		}

		public ILogCategory Category
		{
			get
			{
				return _category;
			}
		}

        /// <summary>
        /// Reads the name of the component
        /// </summary>
        public override string Name
        {
            get { return _stName; }
            set { _stName = value; }
        }
	}
}
