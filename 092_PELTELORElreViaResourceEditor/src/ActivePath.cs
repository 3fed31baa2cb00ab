using System;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// OnlineState enumeration.
	/// </summary>
	public enum OnlineState	
	{
		/// <summary>
		/// DontKnow is first, so it is the value of an unset OnlineState. It is also the state a
		/// gateway gets when it is removed from polling.
		/// </summary>
		DontKnow,
		Offline,
		Online
	}

	/// <summary>
	/// The ActivePathChangedHandler event.
	/// </summary>
	public delegate void ActivePathChangedHandler(object sender, EventArgs e);

	/// <summary>
	/// The BeforeActivePathChangedHandler event.
	/// </summary>
	public delegate void BeforeActivePathChangedHandler(object sender, CancelEventArgsEx e);
}
