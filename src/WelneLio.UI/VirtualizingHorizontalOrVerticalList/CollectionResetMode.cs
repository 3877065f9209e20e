namespace WelneLio.UI.Controls
{
    public enum CollectionResetMode
    {
        /// <summary>
        /// Reset all event daily settings
        /// </summary>
        ResetAll = 0,
        /// <summary>
        /// Reset when the Reset Event Data Context is different.
        /// </summary>
        ResetIfDataContextChanged = 1,
    }
}
