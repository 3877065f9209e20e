/*
 * Exposes a result value of the given type.
 */
namespace WelneLio.UI.Controls
{
    public interface IViewResult<TResult>
    {
        TResult Result { get; }
    }
}
