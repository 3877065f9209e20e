namespace WelneLio.UI.Controls
{
    /// <summary>
    /// Recycling is 0, so an unset field defaults to recycling.
    /// </summary>
    public enum ItemRecyclingMode
    {
        /// <summary>
        /// Recycle the item content (default)
        /// </summary>
        Recycling = 0,
        
        /// <summary>
        /// When ItemsSource is empty, the item content is destroyed and the object is discarded
        /// </summary>
        ClearWhenEmpty = 1,
        
        /// <summary>
        /// Always destroys the item content
        /// </summary>
        Clear = 2
    }
}
