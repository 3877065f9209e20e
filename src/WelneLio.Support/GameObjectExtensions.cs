/*
 * Two GameObject helpers: one sets the layer on an object and, through recursion, on every
 * descendant; the other instantiates a prefab under a parent.
 */
using UnityEngine;

namespace WelneLio.Support
{
    public static class GameObjectExtensions
    {
        public static void SetLayerRecursively(this GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform child in obj.transform)
            {
                child.gameObject.SetLayerRecursively(layer);
            }
        }
    }
}

namespace WelneLio.Support.Unity
{
    public static class PrefabExtensions
    {
        public static GameObject Create(this GameObject prefab, GameObject parent)
        {
            // Passing false keeps the prefab's local position and scale relative to the new
            // parent.
            return Object.Instantiate(prefab, parent.transform, false);
        }
    }
}
