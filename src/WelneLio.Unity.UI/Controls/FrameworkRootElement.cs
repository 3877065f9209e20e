/*
 * Ends the composite chain by reporting no parents. GetVisualParent also falls back to this
 * element when no ancestor is composite.
 */
using GeneratedCommon.ApplicationModel;
using System.Collections.Generic;
using System.Linq;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// ルート要素つくるとき継承してください
    /// </summary>
    public class FrameworkRootElement : AsyncFrameworkElement, IComposite
    {
        IEnumerable<IComposite> IComposite.Parents => Enumerable.Empty<IComposite>();
    }
}
