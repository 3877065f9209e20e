/*
 * Exposes a settable on/off state.
 */
namespace WelneLio.UI.Controls
{
    public interface IToggleContent
    {
        bool IsOn { get; set; }
    }
}
