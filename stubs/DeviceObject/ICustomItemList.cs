// Part of the stand-in for the platform: the custom items of a device's description (data that only
// particular editors read).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface ICustomItemList
    {
        System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>Custom items that editors add and remove (each given as its XML text, e.g. "&lt;EnablePG /&gt;").</summary>
    public interface ICustomItemList2 : ICustomItemList
    {
        /// <summary>Adds the item at the position (-1: at the end).</summary>
        void Add(string stXml, int nIndex);

        void Clear();

        void RemoveAt(int nIndex);

        /// <summary>The positions of the items whose element has the name.</summary>
        int[] FindCustomItems(string stName);
    }
}
