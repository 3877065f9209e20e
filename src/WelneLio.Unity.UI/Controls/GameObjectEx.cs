/*
 * Clears DataContext on every BindingTarget in the object and all its descendants, inactive ones
 * included.
 */
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public static class GameObjectExtensions
    {
        public static void ClearDataContextRecursive(this GameObject obj)
        {
            var bindings = obj.GetComponentsInChildren<BindingTarget>(true);
            foreach (var binding in bindings)
            {
                binding.DataContext = null;
            }
        }
    }
}
