// Stand-in for the maker's FunctionalProgramming library (not served by any registry): an optional
// value and the chain the DAL calls on it and on its task. Null is never a value: Some(null),
// AsOption on null and a Map to null all give none.
namespace FunctionalProgramming;

public readonly struct OptionNone;

public readonly struct Option<T>
{
    private readonly T _value;
    private readonly bool _isSome;

    private Option(T value)
    {
        _value = value;
        _isSome = true;
    }

    public static implicit operator Option<T>(T? value) => value is null ? default : new Option<T>(value);

    public static implicit operator Option<T>(OptionNone _) => default;

    public Option<R> Map<R>(Func<T, R> map) => _isSome ? map(_value) : default;

    public async Task<Option<R>> Bind<R>(Func<T, Task<Option<R>>> bind) => _isSome ? await bind(_value) : default;

    public Option<T> Tap(Action<T> action)
    {
        if (_isSome)
            action(_value);
        return this;
    }

    /// <summary>Runs the action on the value and finishes only when the task it returns has.</summary>
    public async Task<Option<T>> Tap(Func<T, Task> action)
    {
        if (_isSome)
            await action(_value);
        return this;
    }

    public R Match<R>(Func<T, R> some, Func<R> none) => _isSome ? some(_value) : none();

    public T GetOrElse(Func<T> orElse) => _isSome ? _value : orElse();

    /// <summary>The value, or the type's default (null) when there is none.</summary>
    public T? Unwrap() => _value;

    public Option<T> If(Func<T, bool> predicate, Action<T> action)
    {
        if (_isSome && predicate(_value))
            action(_value);
        return this;
    }
}

public static class OptionExtensions
{
    public static Option<T> AsOption<T>(this T? value) => value;

    public static async Task<Option<T>> AsOption<T>(this Task<T?> task) => await task;

    /// <summary>The value as an R when it is one, none otherwise.</summary>
    public static Option<R> AsOption<R>(this object? value) => value is R result ? result : default;

    public static async Task<Option<R>> Map<T, R>(this Task<Option<T>> task, Func<T, R> map) => (await task).Map(map);

    public static async Task<Option<R>> Bind<T, R>(this Task<Option<T>> task, Func<T, Option<R>> bind) =>
        (await task).Match(bind, () => default);

    public static async Task<Option<R>> Bind<T, R>(this Task<Option<T>> task, Func<T, Task<Option<R>>> bind) =>
        await (await task).Bind(bind);

    public static async Task<Option<T>> Tap<T>(this Task<Option<T>> task, Func<T, Task> action) =>
        await (await task).Tap(action);

    public static Task Ignore<T>(this Task<Option<T>> task) => task;
}
