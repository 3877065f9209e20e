/*
 * Extensions that fill a list of binding targets, creating one view per item and assigning that
 * item as the view's DataContext.
 */
using System;
using System.Collections.Generic;

namespace WelneLio.UI.Controls {
    public static class ViewBindingExtensions {
        public static void CreateListView<TItem, TView>(this List<TView> views, IEnumerable<TItem> items,
                                                        Func<TView> create)
            where TView : IBindingTarget {
            // Existing entries are dropped, not reused, so the list ends with one view per item,
            // in item order. An empty sequence leaves the list empty.
            views.Clear();
            foreach (var item in items) {
                // WithDataContext returns the same view, so a null from create is still added,
                // just without a DataContext.
                TView view = create().WithDataContext(item);
                views.Add(view);
            }
        }

        /// <summary>
        /// 拡張メソッドで、引数viewがnullでない場合、itemをviewのDataContextにセットしてreturnする。
        /// nullの場合は、引数をそのままreturnする。
        /// </summary>
        /// <typeparam name="TView">View</typeparam>
        /// <param name="view">View</param>
        /// <param name="item">DataContextにセットする値</param>
        /// <returns>引数のViewそのまま</returns>
        public static TView WithDataContext<TView>(this TView view, object item)
            where TView : IBindingTarget {
            if (view != null)
                view.DataContext = item;
            return view;
        }
    }
}
