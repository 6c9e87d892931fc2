// Stand-in for the maker's FunctionalProgramming library (not served by any registry): disposal
// that waits until the task it was given has finished.
namespace FunctionalProgramming;

public static class UsingExtensions
{
    public static async Task<R> Using<TDisposable, R>(this TDisposable disposable, Func<TDisposable, Task<R>> use)
        where TDisposable : IDisposable
    {
        using (disposable)
            return await use(disposable);
    }

    public static async Task<R> UsingAsync<TDisposable, R>(this TDisposable disposable, Func<TDisposable, Task<R>> use)
        where TDisposable : IAsyncDisposable
    {
        await using (disposable)
            return await use(disposable);
    }

    public static async Task UsingAsync<TDisposable>(this TDisposable disposable, Func<TDisposable, Task> use)
        where TDisposable : IAsyncDisposable
    {
        await using (disposable)
            await use(disposable);
    }
}
