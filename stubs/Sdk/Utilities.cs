// Stand-in for the IDE's utility library (PELTELOR.ElreVia.Utilities): its collections and file
// helpers, on the BCL's collections and files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PELTELOR.ElreVia.Utilities
{
  public class LList<T> : List<T>
  {
    public LList() { }
    public LList(int capacity) : base(capacity) { }
    public LList(IEnumerable<T> items) : base(items) { }
  }

  public class LDictionary<TKey, TValue> : Dictionary<TKey, TValue>
  {
    public LDictionary() { }
  }

  public class LSortedList<TKey, TValue> : SortedList<TKey, TValue>
  {
  }

  public class LHashSet<T> : HashSet<T>
  {
  }

  public class LStack<T> : Stack<T>
  {
    public LStack() { }
    public LStack(IEnumerable<T> items) : base(items) { }
  }

  public class LStringBuilder
  {
    readonly StringBuilder _sb;
    public LStringBuilder() { _sb = new StringBuilder(); }
    public LStringBuilder(string value) { _sb = new StringBuilder(value); }
    public LStringBuilder Append(object value) { _sb.Append(value); return this; }
    public LStringBuilder Append(char[] value) { _sb.Append(value); return this; }
    public LStringBuilder AppendLine(string value = "") { _sb.AppendLine(value); return this; }
    public LStringBuilder AppendFormat(string format, params object[] args) { _sb.AppendFormat(format, args); return this; }
    public int Length { get => _sb.Length; set => _sb.Length = value; }
    public override string ToString() => _sb.ToString();
  }

  /// <summary>A cache of at most Capacity entries that drops the least recently used one; Values lists the most recent first.</summary>
  public class LRUCache<TKey, TValue>
  {
    readonly int _capacity;
    readonly LinkedList<KeyValuePair<TKey, TValue>> _order = new LinkedList<KeyValuePair<TKey, TValue>>();
    readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _nodes = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();

    public LRUCache(int capacity) { _capacity = capacity; }

    public void Add(TKey key, TValue value)
    {
      if (_nodes.TryGetValue(key, out var old))
        _order.Remove(old);
      _nodes[key] = _order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
      if (_order.Count > _capacity)
      {
        _nodes.Remove(_order.Last.Value.Key);
        _order.RemoveLast();
      }
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
      if (!_nodes.TryGetValue(key, out var node))
      {
        value = default(TValue);
        return false;
      }
      _order.Remove(node);
      _order.AddFirst(node);
      value = node.Value.Value;
      return true;
    }

    public IEnumerable<TValue> Values => _order.Select(kvp => kvp.Value).ToList();
  }

  public static class LListExtensions
  {
    public static LList<T> ToLList<T>(this IEnumerable<T> items) => new LList<T>(items);
  }

  /// <summary>File access as the IDE grants it; here plain file access.</summary>
  public static class AuthFile
  {
    public static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);
    public static void Delete(string path) => File.Delete(path);
    public static FileAttributes GetAttributes(string path) => File.GetAttributes(path);
    public static void WriteAllLines(string path, IEnumerable<string> lines) => File.WriteAllLines(path, lines);
  }

  public class AuthFileStream : FileStream
  {
    public AuthFileStream(string path, FileMode mode) : base(path, mode) { }
  }

  public class ChunkedMemoryStream : MemoryStream
  {
    public ChunkedMemoryStream() { }
    public ChunkedMemoryStream(byte[] buffer) : base(buffer) { }
  }
}
