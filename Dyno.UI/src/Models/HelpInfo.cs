/*
 * One help entry, found by Key, with title and text.
 */
namespace Dyno.UI.Models;

public class HelpInfo
{
    public string Key { get; set; }
    public string Language { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
}
