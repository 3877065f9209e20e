/*
 * Tests for the content caches: a single-prefab cache that pools released views under a hidden
 * cache object, and two keyed maps that load each key's prefab once, one loading synchronously and
 * one asynchronously. Each test builds its cache from the prefab made in the constructor and the
 * shared cache and parent objects. It then checks placement, reuse, disposal and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using WelneLio.UI.Cache;
using Xunit;

namespace WelneLio.UI.Tests
{
    public class ContentCacheTests : SceneTest
    {
        /// <summary>
        /// Released content is parented here while it waits to be handed out again.
        /// </summary>
        readonly GameObject _cacheLayer = new GameObject("Cache");
        /// <summary>
        /// Layer 5 lets the first test check that fetched content takes the parent's layer.
        /// </summary>
        readonly GameObject _parent = new GameObject("Parent") { layer = 5 };
        readonly GameObject _prefab;

        public ContentCacheTests() => _prefab = Prefab<ItemView>();

        [Fact]
        public void ContentCachePoolsReleasedContent()
        {
            var cache = new ContentCache<ItemView>(1, _prefab, _cacheLayer);

            var content = cache.GetContent(_parent);
            // Fetched content is parented under the requested parent, takes its layer and is
            // active.
            Assert.Equal((_parent.transform, 5, true), (content.transform.parent, content.gameObject.layer, content.gameObject.activeInHierarchy));

            content.DataContext = "a";
            cache.ReleaseContent(content);
            // Release reparents the view to the cache object, deactivates it and clears its
            // DataContext, so a pooled view keeps no earlier data.
            Assert.Equal((_cacheLayer.transform, false, null), (content.transform.parent, content.gameObject.activeSelf, content.DataContext));

            // The pooled view is handed out first; once the pool is empty, the next request makes
            // a new view.
            Assert.Same(content, cache.GetContent(_parent));
            var second = cache.GetContent(_parent);
            Assert.NotSame(content, second);

            cache.ReleaseContent(second);
            cache.ClearCache();
            // Unity's overloaded == reports a destroyed object as null, so this checks that
            // ClearCache destroyed the pooled view.
            Assert.True(second == null);
        }

        [Fact]
        public void SyncContentCacheMapLoadsEachKeyOnce()
        {
            int loads = 0;
            // The loader counts its calls, so the test can tell whether the second request for "a"
            // reused the loaded prefab.
            var map = new SyncContentCacheMap<string, ItemView>(key => { loads++; return _prefab.GetComponent<ItemView>(); }, _cacheLayer.transform);

            var content = map.GetContent("a", _parent);
            map.ReleaseContent("a", content);
            map.GetContent("a", _parent);
            Assert.Equal(1, loads);
            // Releasing content under a key other than the one it came from throws.
            Assert.Throws<InvalidOperationException>(() => map.ReleaseContent("b", content));

            map.Dispose();
            // After Dispose, released content is destroyed rather than pooled, and a later
            // GetContent throws TaskCanceledException.
            map.ReleaseContent("a", content);
            Assert.True(content == null);
            Assert.Throws<TaskCanceledException>(() => map.GetContent("a", _parent));
        }

        [Fact]
        public async Task ContentCacheMapLoadsEachKeyOnce()
        {
            int loads = 0;
            var map = new ContentCacheMap<string, ItemView>(async (key, ct) =>
            {
                loads++;
                if (key == "slow")
                    await Task.Delay(Timeout.Infinite, ct);
                return _prefab.GetComponent<ItemView>();
            }, _cacheLayer.transform);

            var content = await map.GetContentAsync("a", _parent, CancellationToken.None);
            await map.GetContentAsync("a", _parent, CancellationToken.None);
            Assert.Equal(1, loads);
            Assert.Throws<InvalidOperationException>(() => map.ReleaseContent("b", content));
            // An already-canceled token fails the call even for a key whose prefab is already
            // loaded.
            await Assert.ThrowsAsync<TaskCanceledException>(() => map.GetContentAsync("a", _parent, new CancellationToken(true)));
            using (var cts = new CancellationTokenSource())
            {
                var loading = map.GetContentAsync("slow", _parent, cts.Token);
                cts.Cancel();
                // ThrowsAny also accepts TaskCanceledException, since it derives from
                // OperationCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => loading);
            }

            await map.DisposeAsync();
            map.ReleaseContent("a", content);
            Assert.True(content == null);
        }

        [Theory]
        [InlineData("failing")]
        [InlineData("canceled")]
        public async Task ContentCacheMapLoadsAgainAfterAFailedOrCanceledLoad(string key)
        {
            int loads = 0;
            // The first load faults or is canceled, depending on the key, and every later load
            // succeeds. A later request can therefore succeed only if the map drops the failed
            // load instead of keeping it.
            var map = new ContentCacheMap<string, ItemView>((_, ct) => ++loads == 1
                ? (key == "failing" ? Task.FromException<ItemView>(new InvalidOperationException()) : Task.FromCanceled<ItemView>(new CancellationToken(true)))
                : Task.FromResult(_prefab.GetComponent<ItemView>()), _cacheLayer.transform);

            // For the "canceled" key nothing is awaited first, yet two loads are expected
            // afterwards, so that single request must load again after the canceled result.
            if (key == "failing")
                await Assert.ThrowsAnyAsync<Exception>(() => map.GetContentAsync(key, _parent, CancellationToken.None));

            Assert.NotNull(await map.GetContentAsync(key, _parent, CancellationToken.None));
            Assert.Equal(2, loads);
        }
    }
}
