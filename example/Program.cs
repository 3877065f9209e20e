// The host's part only: it makes the objects as a Unity scene would, binds 1,000 items to a
// VirtualizingVerticalListView, runs frames of the stand-in engine and prints which items have views.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using WelneLio.UI.Controls;

/// <summary>
/// Adds nothing to CommonView; it gives the item template a component type that Show can find to
/// read each view's DataContext.
/// </summary>
class ItemView : CommonView
{
}

static class Program
{
    // As Unity's scene loader sets a serialized field
    static void SetField(object target, string name, object value)
    {
        // Walks up from the runtime type and sets the field of that name declared at each level; a
        // name that is found nowhere is skipped silently.
        for (var type = target.GetType(); type != null; type = type.BaseType)
            type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.SetValue(target, value);
    }

    static void Main()
    {
        var prefabs = new GameObject("Prefabs");
        // Under an inactive parent the template is out of the active hierarchy, while its own
        // active flag stays set.
        prefabs.SetActive(false);
        var itemPrefab = new GameObject("Item");
        itemPrefab.transform.SetParent(prefabs.transform, false);
        itemPrefab.AddComponent<LayoutElement>().preferredHeight = 40;
        itemPrefab.AddComponent<ItemView>();

        var scrollView = new GameObject("Scroll View");
        var scrollRect = scrollView.AddComponent<ScrollRect>();
        var viewport = new GameObject("Viewport");
        viewport.transform.SetParent(scrollView.transform, false);
        ((RectTransform)viewport.transform).sizeDelta = new Vector2(300, 400);
        var content = new GameObject("Content");
        content.transform.SetParent(viewport.transform, false);
        content.AddComponent<VirtualizingVerticalLayoutGroup>();
        var list = content.AddComponent<VirtualizingVerticalListView>();
        SetField(list, "_itemsContainer", content);
        SetField(list, "_itemPrefab", itemPrefab);
        SetField(list, "_defaultContentSize", 40f);
        scrollRect.content = (RectTransform)content.transform;
        scrollRect.viewport = (RectTransform)viewport.transform;

        EngineLoop.RunFrame();
        // Each item is a boxed int, which Show casts back from DataContext.
        list.DataContext = Enumerable.Range(0, 1000).ToList();
        Show("top", list);

        Drag(scrollRect, 0.5f);
        Show("middle", list);

        Drag(scrollRect, 0f);
        Show("end", list);
    }

    // As a finger drags the list: the content moves 100 px a frame
    static void Drag(ScrollRect scrollRect, float to)
    {
        var content = scrollRect.content;
        // If the content is 40,000 px (1,000 items of 40) in the 400 px viewport, Room is 39,600,
        // so reaching 0.5 takes 198 steps.
        while (scrollRect.verticalNormalizedPosition > to)
        {
            content.anchoredPosition = new Vector2(0, content.anchoredPosition.y + 100);
            EngineLoop.RunFrame();
        }
        // The last step can overshoot by up to 100 px, so this sets the position to the target
        // exactly.
        scrollRect.verticalNormalizedPosition = to;
    }

    static void Show(string position, VirtualizingVerticalListView list)
    {
        // Layout runs after LateUpdate, which raises the scroll event, so a change can take
        // several frames to settle.
        for (int i = 0; i < 5; i++)
            EngineLoop.RunFrame();
        var indices = list.Items.Select(x => (int)x.GetComponent<ItemView>().DataContext).OrderBy(x => x).ToArray();
        Console.WriteLine($"{position,-6}: {indices.Length} views: {string.Join(" ", indices)}");
    }
}
