/*
 * A view that also exposes its child views.
 */
using System.Collections.Generic;

namespace WelneLio.UI.Controls
{
    public interface IViewPanel : IView
    {
        IEnumerable<IView> Children { get; }
    }
}
