/*
 * Lets a caller push a batch of values into an implementer through one untyped Hashtable, with
 * object keys and values.
 */
using System.Collections;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ConvertedIECCode;


namespace PELTELOR.ElreVia.VisuGenerated {
	[ReleasedInterface]
	[RegisterIdentifiers(RegisterIdentifiersOrdinal._200)]
	public interface IGenericAccess {
		void SetValuesGeneric(Hashtable values);
	}
}
