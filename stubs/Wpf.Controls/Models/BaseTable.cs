// Stand-in for the Wpf.Controls library (no registry serves it): the UI only names this type in a
// using alias, so it holds nothing.
namespace Wpf.Controls.Models;

public class BaseTable
{
}
