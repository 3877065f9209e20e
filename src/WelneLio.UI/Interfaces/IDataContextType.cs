using System;

namespace WelneLio.UI.Controls
{
    /// <summary>
    /// Put on a content prefab: the type of DataContext it shows
    /// </summary>
    public interface IDataContextType
    {
        /// <summary>
        /// The Name of this type is the key in CreatePrefabTables.
        /// </summary>
        Type DataContextType { get; }
    }
}
