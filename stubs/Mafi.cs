// Stand-in for the host game's API (the game is not here): base types, units and collections.
using System;
using System.Collections;
using System.Collections.Generic;
using Mafi.Collections.ImmutableCollections;

namespace Mafi
{
    /// <summary>The game's log; here every line goes to the console.</summary>
    public static class Log
    {
        public static void Info(string message) => Console.WriteLine("INFO  " + message);
        public static void Warning(string message) => Console.WriteLine("WARN  " + message);
        public static void Error(string message) => Console.WriteLine("ERROR " + message);
    }

    public struct Option<T> where T : class
    {
        public static readonly Option<T> None = default(Option<T>);
        public Option(T value) { Value = value; }
        public T Value { get; }
        public bool HasValue => Value != null;
        public static implicit operator Option<T>(T value) => new Option<T>(value);
    }

    public sealed class DependencyResolver { }
    public sealed class DependencyResolverBuilder { }
    public struct VersionSlim { }

    public struct Duration
    {
        public readonly float Seconds;
        public Duration(float seconds) { Seconds = seconds; }
        public override string ToString() => Seconds + " s";
    }

    public static class DurationExtensions
    {
        public static Duration Seconds(this int seconds) => new Duration(seconds);
    }

    public struct Electricity
    {
        public readonly int Kw;
        public Electricity(int kw) { Kw = kw; }
    }

    public static class ElectricityExtensions
    {
        public static Electricity Kw(this int kw) => new Electricity(kw);
    }

    public struct Percent
    {
        public readonly int Value;
        public Percent(int value) { Value = value; }
    }

    public static class PercentExtensions
    {
        public static Percent Percent(this int percent) => new Mafi.Percent(percent);
    }

    public struct RelTile1f
    {
        public readonly float Value;
        public RelTile1f(float value) { Value = value; }
        public static RelTile1f operator +(RelTile1f a, RelTile1f b) => new RelTile1f(a.Value + b.Value);
    }

    public struct RelTile2i
    {
        public readonly int X, Y;
        public RelTile2i(int x, int y) { X = x; Y = y; }
    }

    /// <summary>The mod passes only its default value.</summary>
    public struct RelTile3i { }
}

namespace Mafi.Core.Maths
{
    public struct Tile3i
    {
        public readonly int X, Y, Z;
        public Tile3i(int x, int y, int z) { X = x; Y = y; Z = z; }
        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }
}

namespace Mafi.Collections
{
    public class Lyst<T> : List<T>
    {
        public ImmutableArray<T> ToImmutableArray() => new ImmutableArray<T>(ToArray());
    }

    public class Dict<TKey, TValue> : Dictionary<TKey, TValue> { }
}

namespace Mafi.Collections.ImmutableCollections
{
    public struct ImmutableArray<T> : IEnumerable<T>
    {
        private readonly T[] m_items;
        public ImmutableArray(T[] items) { m_items = items; }
        public int Length => m_items == null ? 0 : m_items.Length;
        public T this[int index] => m_items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_items ?? new T[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

// The mod imports these namespaces and calls nothing in them; a namespace exists for the
// compiler only while a type stands in it.
namespace Mafi.Serialization { internal static class NamespaceAnchor { } }
namespace Mafi.Unity.InputControl { internal static class NamespaceAnchor { } }
