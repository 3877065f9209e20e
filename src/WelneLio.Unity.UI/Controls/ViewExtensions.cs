/*
 * Shows or hides a bound UI object by visiting each TypedMonoBehaviour on it. Depending on the
 * interfaces each one implements, it toggles IsVisible, announces the change with
 * OnDataContextChanging, and then sets or clears the DataContext.
 */
using UnityEngine;

namespace WelneLio.UI.Controls {
    /// <summary>
    /// DataBindで作成したUIオブジェクトに値の受け渡しをする
    /// </summary>
    public static class ViewExtensions {
        public static void Enable(this GameObject view, object dataContext) {
            if (view == null)
                return;

            // GetComponents looks only at this GameObject, not its children, and only at
            // components derived from TypedMonoBehaviour.
            var behaviors = view.GetComponents<TypedMonoBehaviour>();
            foreach (var behavior in behaviors) {
                if (behavior is IView viewBehavior)
                    viewBehavior.IsVisible = true;
                // OnDataContextChanging runs before the new DataContext is assigned, so the
                // behaviour can still see the old value there.
                if (behavior is IBindingTargetInternal internalBehavior)
                    internalBehavior.OnDataContextChanging();
                if (behavior is IBindingTarget bindingTargetBehavior)
                    bindingTargetBehavior.WithDataContext(dataContext);
            }
        }

        public static void Disable(this GameObject view) {
            if (view == null)
                return;

            var behaviors = view.GetComponents<TypedMonoBehaviour>();
            foreach (var behavior in behaviors) {
                if (behavior is IView viewBehavior)
                    viewBehavior.IsVisible = false;
                if (behavior is IBindingTargetInternal internalBehavior)
                    internalBehavior.OnDataContextChanging();
                // Same notification order as Enable, with the DataContext then cleared to null.
                if (behavior is IBindingTarget bindingTargetBehavior)
                    bindingTargetBehavior.WithDataContext(null);
            }
        }
    }
}
