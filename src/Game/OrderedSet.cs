/*
 * Keeps each item's node in a dictionary beside the linked list, so Add, Remove and Contains cost
 * one lookup while enumeration walks the list in insertion order.
 */
using System.Collections.Generic;

namespace GalsaNia.Core.Game
{
	/// <summary>
	/// A set that enumerates its items in the order they were added.
	/// </summary>
	public class OrderedSet<T> : IEnumerable<T>
	{
		readonly Dictionary<T, LinkedListNode<T>> _nodes = new Dictionary<T, LinkedListNode<T>>();
		readonly LinkedList<T> _items = new LinkedList<T>();

		public bool Add(T item)
		{
			// A duplicate is refused and keeps its place; after Remove, adding it again puts it
			// last.
			if(_nodes.ContainsKey(item))
				return false;
			_nodes.Add(item, _items.AddLast(item));
			return true;
		}

		public bool Remove(T item)
		{
			LinkedListNode<T> node;
			if(!_nodes.TryGetValue(item, out node))
				return false;
			_nodes.Remove(item);
			_items.Remove(node);
			return true;
		}

		public bool Contains(T item)
		{
			return _nodes.ContainsKey(item);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
