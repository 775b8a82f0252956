// Stand-in for the "CircularBuffer" package (namespace and class CircularBuffer), which the registry does not serve.
// Only what TraceTrackingManager uses: a fixed-capacity ring that overwrites the oldest item, enumerated oldest first.
using System.Collections;

namespace CircularBuffer;

public class CircularBuffer<T> : IEnumerable<T>
{
    private readonly T[] _items;
    private int _start;
    private int _count;

    public CircularBuffer(int capacity)
    {
        if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
        _items = new T[capacity];
    }

    public bool IsFull => _count == _items.Length;

    public void PushBack(T item)
    {
        if (_count < _items.Length)
        {
            _items[(_start + _count++) % _items.Length] = item;
            return;
        }
        _items[_start] = item;
        _start = (_start + 1) % _items.Length;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (var i = 0; i < _count; i++)
            yield return _items[(_start + i) % _items.Length];
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
