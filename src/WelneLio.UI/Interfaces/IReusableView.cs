namespace WelneLio.UI.Controls
{
    /// <summary>
    /// Reusable View that can be pooled.
    /// Attach this to Collection View's item content object
    /// </summary>
    public interface IReusableView
    {
        /// <summary>
        /// Takes no arguments, so all state to clear lives in the view itself.
        /// </summary>
        void Reset();
    }
}
