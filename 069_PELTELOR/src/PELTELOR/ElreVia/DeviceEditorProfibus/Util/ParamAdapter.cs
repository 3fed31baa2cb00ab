/*
 * Base for typed wrappers around an IDataElement: assigning Parameter immediately calls the
 * subclass's Wrap, which parses and caches the element's value, while Value and Exists expose the
 * raw text and whether an element is present.
 */
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Util
{
    public abstract class ParamAdapter
    {
        private IDataElement _parameter;

        public IDataElement Parameter
        {
            get { return _parameter; }
            // Wrap runs on every assignment, including null, so subclasses must check Exists
            // before touching the element.
            set
            {
                _parameter = value;
                Wrap(_parameter);
            }
        }

        protected abstract void Wrap(IDataElement param);

        public ParamAdapter()
        {
        }

        /// <summary>
        /// This calls the virtual Wrap from inside the base constructor, before any subclass
        /// constructor body has run.
        /// </summary>
        public ParamAdapter(IDataElement param)
        {
            this.Parameter = param;
        }

        public string Value
        {
            get
            {
                if (this.Exists)
                {
                    return this.Parameter.Value;
                }
                else
                {
                    return null;
                }
            }
        }

        public bool Exists
        {
            get
            {
                return !(this.Parameter == null);
            }
        }
    }
}
