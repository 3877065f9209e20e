/*
 * Declares a cancellable async function delegate and an interface for asynchronous disposal.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SystemAsync
{
    public delegate Task<TResult> AsyncFunc<T, TResult>(T arg, CancellationToken ct);

    public interface IAsyncDisposable
    {
        Task DisposeAsync();
    }
}
