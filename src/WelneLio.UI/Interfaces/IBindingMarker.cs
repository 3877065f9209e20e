/*
 * Empty marker interface with no members to implement.
 */
namespace WelneLio.UI.Controls
{
    public interface IBindingMarker
    {
    }
}
