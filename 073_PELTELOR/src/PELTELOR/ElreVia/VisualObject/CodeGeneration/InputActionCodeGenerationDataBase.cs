/*
 * Holds a base position and a visual element, both set only in the constructor and exposed
 * read-only through the input code generation data interface.
 */
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    public class InputActionCodeGenerationDataBase : IInputCodeGenerationData
    {
        private long _lPos;
        private IVisualElem _elem;

        public InputActionCodeGenerationDataBase(long lBasePos, IVisualElem elem)
        {
            _lPos = lBasePos;
            _elem = elem;
        }

        #region IInputCodeGenerationData Members

        public long BasePosition
        {
            get { return _lPos; }
        }

        public IVisualElem Element
        {
            get { return _elem; }
        }

        #endregion
    }
}
