/*
 * Lists the selection modes: none, single or multiple items.
 */
namespace WelneLio.UI.Controls
{
    public enum ItemsSelectionMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }
}
