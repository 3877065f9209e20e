/*
 * Exposes a single content prefab and an array of content prefabs.
 */
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public interface IContentFactory
    {
        GameObject ContentPrefab { get; }
        GameObject[] ContentPrefabs { get; }

    }
}
