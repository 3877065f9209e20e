/*
 * Accepts prefab GameObjects one at a time through AddPrefab.
 */
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public interface IEditorContentFactory
    {
        void AddPrefab(GameObject prefab);
    }
}
