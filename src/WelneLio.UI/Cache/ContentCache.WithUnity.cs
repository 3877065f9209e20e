/*
 * Pools inactive instances of a prefab under a holding layer object and hands them out as their
 * TComponent. The constructor pre-creates initialCount instances. GetContent pops one, or creates
 * one when the stack is empty, reparents it under the given parent, copies that parent's layer
 * recursively and activates it. ReleaseContent deactivates the object, clears its data contexts
 * recursively, moves it back to the cache layer and pushes it. ClearCache destroys only the pooled
 * objects, not those currently handed out.
 */
using System.Collections.Generic;
using WelneLio.Support;
using WelneLio.Support.Unity;
using WelneLio.UI.Controls;
using UnityEngine;

namespace WelneLio.UI.Cache
{
    public class ContentCache<TComponent> where TComponent: Component
    {
        private GameObject _cacheLayer;

        private Stack<GameObject> _cache = new Stack<GameObject>();
        private GameObject _contentPrefab;

        public ContentCache(int initialCount, GameObject contentPrefab, GameObject cacheLayer)
        {
            this._cacheLayer = cacheLayer;
            this._contentPrefab = contentPrefab;
            
            for (int i = 0; i < initialCount; i++)
            {
                var content = CreateContent();
                this._cache.Push(content);
            }
        }

        public TComponent GetContent(GameObject parent)
        {
            var result = this._cache.Count > 0 ? this._cache.Pop() : CreateContent();
            Activate(result, parent);
            return result.GetComponent<TComponent>();
        }

        public void ReleaseContent(TComponent content)
        {
            var obj = content.gameObject;
            Deactivate(obj);
            this._cache.Push(obj);
        }

        public void ClearCache()
        {
            foreach (var c in this._cache)
            {
                DestroyCache(c);
            }

            this._cache.Clear();
        }

        /// <summary>
        /// Used by the cache maps to destroy content released after they were disposed.
        /// </summary>
        internal static void DestroyCache(TComponent x)
        {
            DestroyCache(x.gameObject);
        }

        static void DestroyCache(GameObject x)
        {
            // Unity's overloaded null check is also true for objects already destroyed, so those
            // are skipped.
            if (x == null) return;
            Object.Destroy(x);
        }

        GameObject CreateContent()
        {
            var t = this._contentPrefab.Create(this._cacheLayer);
            // New instances start inactive, so pooled objects stay hidden until GetContent
            // activates them.
            t.SetActive(false);
            return t;
        }


        void Activate(GameObject obj, GameObject parent)
        {
            // With worldPositionStays false the object keeps its local transform values under the
            // new parent.
            obj.transform.SetParent(parent.transform, false);
            obj.SetLayerRecursively(parent.layer);
            obj.SetActive(true);
        }

        void Deactivate(GameObject obj)
        {
            obj.SetActive(false);

            obj.ClearDataContextRecursive();
            // Without a live cache layer the object stays inactive under its current parent.
            if (this._cacheLayer)
                obj.transform.SetParent(this._cacheLayer.transform, false);
        }
    }
}
