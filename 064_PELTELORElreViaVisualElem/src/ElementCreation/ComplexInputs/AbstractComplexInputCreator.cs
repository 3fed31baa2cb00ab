/*
 * Base for complex input creators. Subclasses configure a ComplexInput by calling
 * SetVisualElemMember, which finds each member by the CRC32 of its path string.
 */
namespace PELTELOR.ElreVia.VisualElem.ElementCreation.ComplexInputs
{
    internal abstract class AbstractComplexInputCreator : IComplexInputCreator
    {
        #region IComplexInputCreator Member

        internal abstract void configureComplexInput(ComplexInput complexInput);

        #endregion
        #region IComplexInputCreator Member

        public abstract string ImplementationName
        {
            get;
        }

        #endregion

        /// <summary>
        /// A null value leaves the member untouched. Boxed bool flags are never null, so they are
        /// always written.
        /// </summary>
        protected void SetVisualElemMember(ComplexInput complexInput, string stPath, object value)
        {
            if (value != null)
            {
                IVisualElemMember member = complexInput.GetVisualElemMember(Utilities.CalculateCrc32(stPath));
                
                member.Value = value;
            }
        }
    }
}
