/*
 * Exposes a string-keyed data bag and a sequence of parent composites.
 */
using System.Collections.Generic;

namespace WelneLio.UI.Controls
{
    public interface IComposite
    {
        Dictionary<string, object> DataBag { get; }
        IEnumerable<IComposite> Parents { get; }
    }
}
