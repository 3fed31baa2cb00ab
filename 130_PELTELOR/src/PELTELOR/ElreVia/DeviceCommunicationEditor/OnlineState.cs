/*
 * Three online states; DontKnow means neither Offline nor Online is known.
 */
namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	public enum OnlineState
	{
		DontKnow,
		Offline,
		Online
	}
}
