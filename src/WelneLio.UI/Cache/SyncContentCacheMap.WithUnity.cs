/*
 * Keeps one ContentCache per key, each created on first request from the prefab returned by a
 * plain loader function. GetContent builds the key's cache lazily and takes an instance from it.
 * ReleaseContent hands the instance back to the same key's cache. Dispose clears every cache and
 * sets the dictionary to null. After that, GetContent throws TaskCanceledException and
 * ReleaseContent destroys the released object instead of pooling it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.UI.Cache
{
    public class SyncContentCacheMap<TKey, TContentType> :IDisposable where TContentType : Component
    {
        private Func<TKey, TContentType> _prefabLoader;
        private Transform _cacheLayer;
        private Dictionary<TKey, ContentCache<TContentType>> _cacheDictionary = new Dictionary<TKey, ContentCache<TContentType>>();

        public SyncContentCacheMap(Func<TKey, TContentType> prefabLoader, Transform cacheLayer)
        {
            this._prefabLoader = prefabLoader;
            this._cacheLayer = cacheLayer;
        }

        public TContentType GetContent(TKey key, GameObject parent)
        {
            if (this._cacheDictionary == null)
            {
                // The disposed state is reported as a cancellation, as the asynchronous map also
                // does.
                throw new TaskCanceledException();
            }

            ContentCache<TContentType> cacheData;
            if (this._cacheDictionary.TryGetValue(key, out cacheData) == false)
            {
                // The loader runs once per key; its component's GameObject becomes the prefab, and
                // one instance is pre-created.
                cacheData = this.GetContentCache(key);
                this._cacheDictionary[key] = cacheData;
            }

            return cacheData.GetContent(parent);
        }

        ContentCache<TContentType> GetContentCache(TKey key)
        {
            var content = this._prefabLoader(key);
            return new ContentCache<TContentType>(1, content.gameObject, this._cacheLayer.gameObject);
        }
        
        public void ReleaseContent(TKey key, TContentType content)
        {
            if (this._cacheDictionary == null)
            {
                ContentCache<TContentType>.DestroyCache(content);
            }
            else
            {
                ContentCache<TContentType> cacheData;
                if (this._cacheDictionary.TryGetValue(key, out cacheData) == false)
                {
                    // A key never passed to GetContent has no cache, so the release is rejected.
                    throw new InvalidOperationException("Not construct ContentCache : " + key);
                }
                
                cacheData.ReleaseContent(content);
            }
        }

        public void Dispose()
        {
            if(_cacheDictionary == null) return;
            
            foreach (var contentCache in _cacheDictionary.Values)
            {
                // ClearCache destroys only pooled instances; instances still handed out are not
                // touched.
                contentCache.ClearCache();
            }

            _cacheDictionary.Clear();
            _cacheDictionary = null;
        }
    }
}
