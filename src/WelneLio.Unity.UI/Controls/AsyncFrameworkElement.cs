/*
 * Adds no members to FrameworkElement; it only forms a distinct type.
 */
namespace WelneLio.UI.Controls
{
    public class AsyncFrameworkElement : FrameworkElement
    {
    }
}
