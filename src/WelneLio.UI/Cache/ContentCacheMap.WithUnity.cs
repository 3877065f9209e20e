/*
 * Keeps one ContentCache per key, each built from a prefab supplied by an asynchronous loader.
 * GetContentAsync stores the loading task in the dictionary so callers asking for the same key
 * share one load. It replaces a task that ended faulted or canceled, and retries as long as the
 * caller's token is not canceled. ReleaseContent returns an instance to its key's cache, deferring
 * the return while the load is still running. DisposeAsync clears every cache and sets the
 * dictionary to null. After that, gets throw TaskCanceledException and releases destroy the
 * instance directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeneratedCommon.Tasks;
using SystemAsync;
using UnityEngine;

namespace WelneLio.UI.Cache
{
    public class ContentCacheMap<TKey, TContentType> : IAsyncDisposable where TContentType : Component
    {
        AsyncFunc<TKey, TContentType> _prefabLoader;
        private Transform _cacheLayer;
        private Dictionary<TKey, Task<ContentCache<TContentType>>> _cacheDictionary = new Dictionary<TKey, Task<ContentCache<TContentType>>>();

        public ContentCacheMap(AsyncFunc<TKey, TContentType> prefabLoader, Transform cacheLayer)
        {
            this._prefabLoader = prefabLoader;
            this._cacheLayer = cacheLayer;
        }

        public async Task<TContentType> GetContentAsync(TKey key, GameObject parent,
            System.Threading.CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                if (this._cacheDictionary == null)
                {
                    throw new TaskCanceledException();
                }

                Task<ContentCache<TContentType>> task;
                // A missing entry, or a task that completed without success (faulted or canceled),
                // is replaced, so a failed load is tried again on the next request.
                if (this._cacheDictionary.TryGetValue(key, out task) == false ||
                    (task.IsCompleted && TaskStatus.RanToCompletion != task.Status))
                {
                    // The task is stored before it completes, so a second caller arriving during
                    // the load reuses it instead of loading the prefab again; the stored task
                    // carries the first caller's token.
                    task = this.GetContentCacheAsync(key, ct);
                    this._cacheDictionary[key] = task;
                }

                // Awaiting a continuation waits for the load to end without rethrowing its fault
                // or cancellation, so its status can be checked next.
                await task.ContinueWith(_ =>
                {
                    // nothing do
                }, TaskContinuationOptions.ExecuteSynchronously);

                // A load canceled through another caller's token is retried by looping back, where
                // it is replaced; if this caller's own token is canceled the loop ends instead.
                if (!ct.IsCancellationRequested && task.IsCanceled)
                {
                    // retry but avoid to stack overflow
                    continue;
                }

                // Awaiting the task rethrows a faulted load's exception, or the cancellation of a
                // load canceled by this caller's token, before GetContent is reached.
                return (await task).GetContent(parent);
            }

            throw new TaskCanceledException();
        }

        async Task<ContentCache<TContentType>> GetContentCacheAsync(TKey key, System.Threading.CancellationToken ct)
        {
            var content = await this._prefabLoader(key, ct);
            // A cancellation arriving after the loader returns still fails the task, so no cache
            // is built for an abandoned request.
            ct.ThrowIfCancellationRequested();
            // Each new cache pre-creates one instance under the cache layer.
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
                Task<ContentCache<TContentType>> task;
                // Releasing under a key that was never requested throws, because there is no cache
                // to take the instance back.
                if (this._cacheDictionary.TryGetValue(key, out task) == false)
                {
                    throw new InvalidOperationException("Not construct ContentCache : " + key);
                }

                // A finished load takes the instance back at once.
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    task.Result.ReleaseContent(content);
                    return;
                }

                // Otherwise the release is attached to the pending load through OnSuccess and is
                // not awaited.
                task.OnSuccess(x => { x.ReleaseContent(content); }).FireAndForget();
            }
        }

        public async Task DisposeAsync()
        {
            if(_cacheDictionary == null) return;
            // The clear tasks are started before the dictionary is nulled, so later calls see the
            // disposed state at once while loads still pending are awaited afterwards.
            var t = Task.WhenAll(_cacheDictionary.Values.Select(x => ClearCache(x)).ToArray());
            _cacheDictionary.Clear();
            _cacheDictionary = null;
            
            await t;
        }

        static async Task ClearCache(Task<ContentCache<TContentType>> task)
        {
            // A completed load that faulted or was canceled has no cache to clear and is skipped.
            if (task.IsCompleted)
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    task.Result.ClearCache();
                }
            }
            else
            {
                // A load still running is awaited and its cache cleared when it arrives;
                // cancellation is swallowed, while a fault propagates through Task.WhenAll to
                // DisposeAsync.
                try
                {
                    (await task).ClearCache();
                }
                catch (OperationCanceledException)
                {
                }
            }
        }
    }
}
