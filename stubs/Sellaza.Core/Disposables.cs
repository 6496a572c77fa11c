// Stand-in for the maker's Sellaza.Core library: only the members PB Menu calls, written from
// those calls.
using System;
using System.Collections.Generic;

namespace Sellaza.Core
{
    /// <summary>
    /// Disposes every added item once, in the order added; items added after Dispose are disposed
    /// at once.
    /// </summary>
    public class CompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> _items = new List<IDisposable>();
        private bool _disposed;

        public void Add(IDisposable item)
        {
            lock (_items)
            {
                if (!_disposed)
                {
                    _items.Add(item);
                    return;
                }
            }
            item?.Dispose();
        }

        public void Dispose()
        {
            IDisposable[] items;
            lock (_items)
            {
                if (_disposed) return;
                _disposed = true;
                items = _items.ToArray();
                _items.Clear();
            }
            foreach (var item in items) item?.Dispose();
        }
    }

    public static class DisposableExtensions
    {
        public static T DisposeWith<T>(this T item, CompositeDisposable disposable) where T : IDisposable
        {
            disposable.Add(item);
            return item;
        }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ToSingleItemEnumerable<T>(this T item)
        {
            yield return item;
        }
    }
}
