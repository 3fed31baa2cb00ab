/*
 * Wraps a text list for the alarm editor: IDs can be checked, added, removed, renamed and given
 * text, and each row reports a TextListRowState.
 */
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
    /// <summary>
    /// Existing is the first member, so it is the value 0 and the default.
    /// </summary>
    public enum TextListRowState
    {
        Existing,
        NotExisting,
        CreatedNew,
        Modified
    }

    public interface ITextListRowAdapter
    {
        TextListRowState State { get; }
        string ID { get; set; }
        string Default { get; set; }
    }
    
    public interface ITextListAdapter
    {
        string Name { get; }
        string TechnicalName { get; }
        bool Available { get; }
        bool ContainsId( string stID );
        bool AddId( string stID );
        bool RemoveId( string stID );
        bool RenameId( string stOldID, string stNewID );
        void SetText( string stID, string stText );
        ITextListRowAdapter GetText( string stID );
        ITextListObject TextListObject { get; }
    }
}
