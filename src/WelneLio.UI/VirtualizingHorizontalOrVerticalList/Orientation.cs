/*
 * Lists the two layout orientations, horizontal and vertical.
 */
namespace WelneLio.UI.Controls
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
