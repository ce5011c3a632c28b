/*
 * A set that keeps insertion order. A dictionary maps each item to its node in a linked list.
 * Adds, removals and lookups go through the dictionary, while enumeration, copying and ToString
 * follow the list. Every mutating method updates both structures, so they always hold the same
 * items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class OrderedSet<T> : ICollection<T>
{
    readonly IDictionary<T, LinkedListNode<T>> m_Dictionary;
    readonly LinkedList<T> m_LinkedList;

    public OrderedSet() : this(EqualityComparer<T>.Default)
    {
    }

    public OrderedSet(IEqualityComparer<T> comparer)
    {
        m_Dictionary = new Dictionary<T, LinkedListNode<T>>(comparer);
        m_LinkedList = new LinkedList<T>();
    }

    /// <summary>
    /// The explicit ICollection.Add drops the bool result, so adding a duplicate through the
    /// interface is ignored without notice.
    /// </summary>
    void ICollection<T>.Add(T item)
    {
        Add(item);
    }

    public bool Add(T item)
    {
        // Duplicates are judged by the comparer, and re-adding an existing item keeps its original
        // position. A null item throws from the dictionary.
        if (m_Dictionary.ContainsKey(item)) return false;
        LinkedListNode<T> node = m_LinkedList.AddLast(item);
        m_Dictionary.Add(item, node);
        return true;
    }

    public int Count
    {
        get { return m_Dictionary.Count; }
    }

    public virtual bool IsReadOnly
    {
        get { return m_Dictionary.IsReadOnly; }
    }

    public void Clear()
    {
        m_LinkedList.Clear();
        m_Dictionary.Clear();
    }

    /// <summary>
    /// Removal takes constant time because the stored node is unlinked directly instead of being
    /// searched for in the list.
    /// </summary>
    public bool Remove(T item)
    {
        LinkedListNode<T> node;
        bool found = m_Dictionary.TryGetValue(item, out node);
        if (!found) return false;
        m_Dictionary.Remove(item);
        m_LinkedList.Remove(node);
        return true;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return m_LinkedList.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public bool Contains(T item)
    {
        return m_Dictionary.ContainsKey(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        m_LinkedList.CopyTo(array, arrayIndex);
    }

    public override string ToString()
    {
        // Example: items added as 3, 1, 2 print as "3, 1, 2".
        return string.Join(", ", m_LinkedList.Select(x => x.ToString()).ToArray());
    }
}
