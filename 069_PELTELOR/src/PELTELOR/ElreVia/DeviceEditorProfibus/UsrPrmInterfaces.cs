using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	/// <summary>
	/// The user parameter bytes of a slave or module, as the user parameter views edit them.
	/// </summary>
	internal interface IUsrPrmContainer
	{
		byte[] DataImage { get; set; }

		void SetToDefault();
	}

	/// <summary>
	/// The extended user parameter definitions of a GSD file (data references, texts, private ranges).
	/// </summary>
	internal interface IExtUsrPrmDataProvider
	{
		bool HasData { get; }

		IList DataRef { get; }

		Dictionary<ushort, ExtUserPrmData> Data { get; }

		PrmText GetPrmText(ushort usReferenceNumber);

		bool RangeIsPublic(long lOffset, long lSize);
	}

	/// <summary>
	/// Makes the container and provider of the user parameters of one connector editor.
	/// </summary>
	internal interface IUsrPrmFactory
	{
		IUsrPrmContainer CreateContainer(bool bToModify);

		IExtUsrPrmDataProvider CreateProvider(bool bToModify);

		DPEditorPageHelper Helper { get; }
	}

	/// <summary>
	/// A page of the DP connector editors: loaded, saved and told of changed parameters by its editor.
	/// </summary>
	internal interface IDPEditorPage : IEditorPage
	{
		void Reload();

		void Save(bool bCommit);

		void UpdateParameter(IParameter parameter, IDataElement dataelement, string[] path);
	}
}
