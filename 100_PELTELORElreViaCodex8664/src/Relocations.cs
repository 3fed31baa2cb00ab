using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

/// <summary>
/// Relocations are defined on instructions of variable length like move [rel32], rax.
/// When a code frame is compiled into an ipm, its code is independent of its position in the
/// codestructure. While emitting code from the ipms and writing it into a memory stream, there
/// may be addresses in subsequent blocks that have not been known when first creating the codehunk.
/// Relocations are used to fix these addresses.
/// </summary>
namespace PELTELOR.ElreVia.Codex86_64
{
	[TypeGuid("{A166E73D-AEFC-42a1-8868-6D7EA1412C73}")]
    [StorageVersion("3.4.2.0")]
	public class Relocation : GenericObject2, IRelocation
	{
        /// <summary>
        /// -1 means no offset was given; the parameterless constructor leaves it so.
        /// </summary>
        [DefaultSerialization("Offset"), StorageVersion("3.4.2.0")]
        int m_nOffset = -1;

		public Relocation()
		{ 
		
		}
		public Relocation(int nOffset)
		{
			m_nOffset = nOffset;
		}
        /// <summary>
        /// Gets the offset to the relocated descriptor,codestructure or other code relocation data.
        /// </summary>
        /// <returns>Offset in relocation structure</returns>
        public int Offset
        {
            get { return m_nOffset; }
            set { m_nOffset = value; }
        }

		/// <summary>
		/// Each subclass overrides this so the copy keeps its type and extra fields. CallRelocation
		/// also copies the signature id.
		/// </summary>
		public virtual Relocation Duplicate()
		{
			return (new Relocation(m_nOffset));
		}
	}

	/// <summary>
	/// A direct call relocation contains the information about relocationaddress and ipmId necessary to do the cpu independent codehandling.
	/// </summary>
	[TypeGuid("{A368C3DF-FC35-4e70-807E-2B53317021FE}")]
    [StorageVersion("3.4.2.0")]
	public	class CallRelocation : Relocation, IDirectCallRelocation
	{
        /// <summary>
        /// -1 until a signature id is supplied. The stored name "SignatureId" differs from the
        /// property name SignatureToCallId.
        /// </summary>
        [StorageVersion("3.4.2.0"), DefaultSerialization("SignatureId")]
        int m_nSignatureId = -1;
		public CallRelocation()
		{

		}

		public CallRelocation(int nOffset, int nSignatureId): base(nOffset)
		{
			m_nSignatureId = nSignatureId;
		}
		
		public int SignatureToCallId
		{
			get { return m_nSignatureId; }
            set { m_nSignatureId = value; }
		}

		public override Relocation Duplicate()
		{
			return (new CallRelocation(Offset, m_nSignatureId));
		}
	}
}
