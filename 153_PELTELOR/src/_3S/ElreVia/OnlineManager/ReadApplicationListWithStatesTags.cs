using System.Windows.Forms;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Commands;
using _3S.ElreVia.Core.Logger;
using _3S.ElreVia.Core.Object;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.Online;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.PlcLogicObject;

namespace _3S.ElreVia.OnlineManager
{
	#region enums

	/// <summary>
	/// Reply = 129 as in ReadApplicationListTags. StateAndName = 4 is used in place of Name = 3.
	/// </summary>
	internal enum ReadApplicationListWithStatesTags : uint
	{
		Request = 1,
		Reply = 129,
		StateAndName = 4,
	}

	#endregion
		
}
