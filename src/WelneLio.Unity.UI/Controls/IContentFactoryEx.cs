/*
 * Builds a map from data-context type name to prefab, using each prefab's IDataContextType
 * component. It returns null when no list is set. It throws InvalidOperationException for a null
 * entry or a missing component, and ToDictionary throws ArgumentException when two prefabs map to
 * the same type name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public static class ContentFactoryExtensions
    {
        public static Dictionary<string, GameObject> CreatePrefabTables(this IContentFactory contentFactory)
        {
            if (contentFactory.ContentPrefabs?.Any(x => x == null) == true)
            {
                throw new System.InvalidOperationException($"All Contents in ContentPrefabs must not be null");
            }

            if (contentFactory.ContentPrefabs != null)
            {
                var table = contentFactory.ContentPrefabs.ToDictionary(x =>
                {
                    var idc = x.GetComponent<IDataContextType>();
                    if (idc == null) throw new System.InvalidOperationException($"Missing IDataContextType in {x.name}");
                    return idc.DataContextType.Name;
                });
                return table;
            }
            return null;
        }
    }
}
