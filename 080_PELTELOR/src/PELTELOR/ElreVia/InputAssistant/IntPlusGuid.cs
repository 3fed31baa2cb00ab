/*
 * Holds an integer and a GUID that cannot be changed after construction, with value equality over
 * both parts, so it can serve as a hash key.
 */
namespace PELTELOR.ElreVia.InputAssistant
{
    internal class IntPlusGuid
    {
        public IntPlusGuid(int nInt, System.Guid guid)
        {
            _nInt = nInt;
            _guid = guid;
        }

        public int Int
        {
            get { return _nInt; }
        }
        public System.Guid Guid
        {
            get { return _guid; }
        }

        private int _nInt;
        private System.Guid _guid;

        public override bool Equals(object obj) 
        {
            IntPlusGuid other = obj as IntPlusGuid;
            if (other == null) return false;
            return (this.Int == other.Int && this.Guid == other.Guid);
        }

        public override int GetHashCode()
        {
            // XOR of the two field hashes, so two instances that are equal under Equals always
            // hash alike.
            return (_nInt.GetHashCode() ^ _guid.GetHashCode());
        }
    }
}
