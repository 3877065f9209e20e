namespace WelneLio.UI.Controls
{
    /// <summary>
    /// ResetAll is 0, so it is the enum's default value.
    /// </summary>
    public enum CollectionResetMode
    {
        /// <summary>
        /// On Reset, recreate all item views
        /// </summary>
        ResetAll = 0,
        /// <summary>
        /// On Reset, rebind only the item views whose DataContext is different
        /// </summary>
        ResetIfDataContextChanged = 1,
    }
}
