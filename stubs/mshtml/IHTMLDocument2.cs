// Part of the stand-in for the platform: the HTML document interface of Internet Explorer's mshtml
// interop (Windows only), as far as part 083's documentation view asks it for the Copy and Select All
// commands. Under Mono the web browser's document is no such COM object, so the casts give null.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        bool queryCommandEnabled(string cmdID);
    }
}
