// Stand-in for the maker's FunctionalProgramming library (not served by any registry): an immutable
// list with the members the DAL calls.
using System.Collections;
using System.Collections.Immutable;

namespace FunctionalProgramming;

public sealed class FList<T> : IEnumerable<T>
{
    private readonly ImmutableList<T> _items;

    internal FList(ImmutableList<T> items) => _items = items;

    public static FList<T> Empty { get; } = new(ImmutableList<T>.Empty);

    public static implicit operator FList<T>(EmptyFList _) => Empty;

    public bool IsEmpty => _items.IsEmpty;

    public T Head => IsEmpty ? throw new InvalidOperationException("The list is empty.") : _items[0];

    public FList<T> AddFirst(T item) => new(_items.Insert(0, item));

    internal FList<T> AddLast(T item) => new(_items.Add(item));

    public FList<R> Select<R>(Func<T, R> selector) => new(_items.Select(selector).ToImmutableList());

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>The empty list of no element type yet; it converts to any FList.</summary>
public readonly struct EmptyFList;

public static class FList
{
    public static EmptyFList Empty => default;

    public static FList<T> CreateRange<T>(params T[] items) => new(items.ToImmutableList());
}

public static class FListExtensions
{
    public static FList<T> Add<T>(this FList<T> list, T item) => list.AddLast(item);

    public static FList<T> ToFList<T>(this IEnumerable<T> items) => new(items.ToImmutableList());

    /// <summary>Keeps the values of the options that the chooser gives, in order.</summary>
    public static FList<R> Choose<T, R>(this IEnumerable<T> items, Func<T, Option<R>> chooser) =>
        items.Aggregate(FList<R>.Empty, (chosen, item) => chooser(item).Match(chosen.AddLast, () => chosen));
}
