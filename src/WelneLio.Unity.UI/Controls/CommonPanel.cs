/*
 * A view panel whose children are the IView components on its direct child transforms only.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public class CommonPanel : CommonView, IViewPanel
    {
        public IEnumerable<IView> Children => transform.Cast<Transform>().SelectMany(x => x.GetComponents<IView>());
    }
}
