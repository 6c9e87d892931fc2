// Stand-in for the maker's FunctionalProgramming library (not served by any registry): Some, None,
// TryCatch with its result, Unit and TaskEx, as the DAL calls them.
namespace FunctionalProgramming;

public readonly struct Unit
{
    public static Unit Default => default;
}

/// <summary>The value of a call that succeeded, or the exception of one that threw.</summary>
public readonly struct Result<T>
{
    private readonly T _value;
    private readonly Exception? _exception;

    internal Result(T value, Exception? exception)
    {
        _value = value;
        _exception = exception;
    }

    public R Match<R>(Func<T, R> value, Func<Exception, R> exception) =>
        _exception is null ? value(_value) : exception(_exception);
}

public static class ResultExtensions
{
    public static async Task<R> Match<T, R>(this Task<Result<T>> result, Func<T, Task<R>> value,
        Func<Exception, Task<R>> exception) => await (await result).Match(value, exception);
}

public static class Prelude
{
    public static OptionNone None => default;

    public static Option<T> Some<T>(T value) => value;

    public static Result<Unit> TryCatch(Action action) => TryCatch(() =>
    {
        action();
        return Unit.Default;
    });

    public static Result<T> TryCatch<T>(Func<T> func)
    {
        try
        {
            return new Result<T>(func(), null);
        }
        catch (Exception exception)
        {
            return new Result<T>(default!, exception);
        }
    }

    public static async Task<Result<T>> TryCatch<T>(Func<Task<T>> func, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            return new Result<T>(await func(), null);
        }
        catch (Exception exception)
        {
            return new Result<T>(default!, exception);
        }
    }
}

public static class TaskEx
{
    /// <summary>The value, once the task has finished.</summary>
    public static async Task<T> Pure<T>(Task task, T value)
    {
        await task;
        return value;
    }
}
