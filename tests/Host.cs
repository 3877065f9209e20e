// The host's part of the tests: a scene made as Unity makes one, and the caller's own item views.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using WelneLio.UI.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelneLio.UI.Tests
{
    /// <summary>Each test's scene is unloaded when it ends.</summary>
    public abstract class SceneTest : IDisposable
    {
        readonly GameObject _prefabs = new GameObject("Prefabs");

        /// <summary>
        /// The holder is inactive so prefabs under it stay active themselves yet don't wake; copies
        /// made from them wake under an active parent.
        /// </summary>
        protected SceneTest() => _prefabs.SetActive(false);

        /// <summary>
        /// Every test's objects share one world, so all are destroyed after each test.
        /// </summary>
        public virtual void Dispose() => EngineLoop.DestroyAll();

        /// <summary>As Unity's scene loader sets a serialized field.</summary>
        public static void SetField(object target, string name, object value)
        {
            // DeclaredOnly on each base type reaches private fields declared by base classes;
            // every match up the chain is set.
            for (var type = target.GetType(); type != null; type = type.BaseType)
                type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(target, value);
        }

        /// <summary>A prefab: an active object kept under an inactive holder, with a Button and a view of TView.</summary>
        protected GameObject Prefab<TView>(float height = 40) where TView : Component
        {
            var prefab = new GameObject(typeof(TView).Name);
            prefab.transform.SetParent(_prefabs.transform, false);
            // Height 40 unless given.
            prefab.AddComponent<LayoutElement>().preferredHeight = height;
            prefab.AddComponent<Button>();
            prefab.AddComponent<TView>();
            return prefab;
        }

        /// <summary>Runs the action on this thread as Unity's main thread: with the engine's context installed.</summary>
        protected static void OnMainThread(Action action)
        {
            var context = SynchronizationContext.Current;
            // The engine's context makes the action see this thread as the main thread; the
            // caller's context comes back even if it throws.
            SynchronizationContext.SetSynchronizationContext(EngineLoop.MainThread);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        /// <summary>Polls with a generous bound: these machines are noisy.</summary>
        protected static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // After 10 seconds it returns without failing; the caller's asserts decide.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(10);
        }

        /// <summary>What the stand-in's Debug.LogException wrote while the action ran.</summary>
        protected static string LoggedWhile(Action action)
        {
            var error = Console.Error;
            var log = new StringWriter();
            // Console.Error is restored in finally; if the action throws, the exception propagates
            // and no log is returned.
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }
    }

    public class ItemView : CommonView, IToggleContent, IReusableView
    {
        public bool IsOn { get; set; }
        public int ResetCount { get; private set; }
        public int Rebinds { get; private set; }
        public void Reset() => ResetCount++;
        public override void OnDataContextChanging() => Rebinds++;
    }

    public class OtherView : ItemView
    {
    }

    public class Entry : WelneLio.Inventories.IIdentifiable
    {
        public Entry(string id) => Id = id;
        public string Id { get; }
    }

    public class Item
    {
        public Item(string name) => Name = name;
        public string Name { get; }
    }

    public class SpecialItem : Item
    {
        public SpecialItem(string name) : base(name) { }
    }

    public class ItemViewOfItem : ItemView, IDataContextType
    {
        public Type DataContextType => typeof(Item);
    }
}
