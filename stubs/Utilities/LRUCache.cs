// Part of the stand-in for the platform: the platform's cache that keeps the most recently used
// entries up to a capacity and drops the least recently used one when it is full.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
    public class LRUCache<TKey, TValue>
    {
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _map = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LRUCache(int capacity)
        {
            _capacity = capacity;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (_map.TryGetValue(key, out node))
            {
                _order.Remove(node);
                _order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public void Add(TKey key, TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (_map.TryGetValue(key, out node))
            {
                _order.Remove(node);
                _map.Remove(key);
            }
            while (_map.Count >= _capacity && _order.Last != null)
            {
                _map.Remove(_order.Last.Value.Key);
                _order.RemoveLast();
            }
            _map[key] = _order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
