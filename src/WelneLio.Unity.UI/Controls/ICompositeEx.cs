/*
 * Implements a string-keyed data bag that is inherited along the composite tree. Setting a value
 * stores it on one element and returns a registration whose Dispose removes that key. Reading a
 * value checks the element first, then recurses through its nearest composite ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneLio.Support.Unity;

namespace WelneLio.UI.Controls
{
    public static class CompositeExtensions
    {
        /// <summary>
        /// The key defaults to the simple type name, so an int is stored under "Int32".
        /// </summary>
        public static T GetDataBagValue<T>(this IComposite x) => x.GetDataBagValue<T>(typeof(T).Name);

        public static T GetDataBagValue<T>(this IComposite x, string key)
        {
            // The cast throws InvalidCastException if the stored value is not a T.
            if (x.DataBag.TryGetValue(key, out var val)) return (T)val;

            foreach (var p in x.Parents)
            {
                var d = p.GetDataBagValue<T>(key);
                // A parent's value equal to default(T), such as null, 0 or false, counts as
                // missing, and the next parent is tried. A local hit is returned even when it is
                // the default.
                if (!Equals(d, default(T))) return d;
            }
            return default;
        }

        public static DataBagRegistration SetDataBagValue<T>(this IComposite x, T val) => SetDataBagValue<T>(x, typeof(T).Name, val);

        public static DataBagRegistration SetDataBagValue<T>(this IComposite x, string key, T val)
        {
            // Overwrites any existing value. Disposing any registration for this key removes
            // whatever value is stored under it at that moment.
            x.DataBag[key] = val;
            return new DataBagRegistration(x, key);
        }

        public struct DataBagRegistration : IDisposable
        {
            IComposite _composite;
            string _key;

            internal DataBagRegistration(IComposite composite, string key)
            {
                _composite = composite;
                _key = key;
            }

            public void Dispose()
            {
                _composite.DataBag.Remove(_key);
            }
        }
    }

    static class ICompositeTransformExtensions
    {
        /// <summary>
        /// Returns every IComposite on the nearest ancestor that has one. If no ancestor has one,
        /// it returns those on a FrameworkRootElement found anywhere in the scene, and otherwise an
        /// empty sequence.
        /// </summary>
        public static IEnumerable<IComposite> GetVisualParent(this UnityEngine.Transform t)
        {
            // IComposite を発見した一番近い親を返す
            for (var parent = t.parent; parent != null; parent = parent.parent)
            {
                var reses = parent.GetComponents<IComposite>().ToArray();
                if (reses.Any())
                    return reses;
            }

            // Root があったら、ここでヒットする
            var root = UnityEngine.Object.FindObjectOfType<FrameworkRootElement>();
            if (root != null)
            {
                var reses = root.GetComponents<IComposite>().ToArray();
                if (reses.Any())
                    return reses;
            }

            return Enumerable.Empty<IComposite>();
        }
    }
}
