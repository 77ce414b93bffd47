/*
 * Implements a binary min-heap stored in a List. The element at index i has children at 2i+1 and
 * 2i+2, and the smallest item by CompareTo sits at index 0. Enqueue sifts the new last element up,
 * and Dequeue moves the last element to the root and sifts it down.
 */
using System;
using System.Collections.Generic;

public class PriorityQueue<T> where T : IComparable<T>
{
    /// <summary>
    /// Public heap storage. Writing to it directly can break the order that Enqueue, Dequeue and
    /// Peek rely on, and IsConsistent can detect such a break.
    /// </summary>
    public List<T> data;

    public PriorityQueue()
    {
        data = new List<T>();
    }

    public void Enqueue(T item)
    {
        data.Add(item);

        int childIndex = data.Count - 1;
        while (childIndex > 0)
        {
            int parentIndex = (childIndex - 1) / 2;
            // The loop stops on equal keys, so an item never climbs past an equal one.
            if (data[childIndex].CompareTo(data[parentIndex]) >= 0)
                break;

            T swap = data[childIndex];
            data[childIndex] = data[parentIndex];
            data[parentIndex] = swap;
            childIndex = parentIndex;
        }
    }

    public T Dequeue()
    {
        int lastIndex = data.Count - 1;
        // Throws ArgumentOutOfRangeException on an empty queue, as Peek does. With one item, the
        // root is overwritten by itself and then removed, which leaves an empty list.
        T frontItem = data[0];
        data[0] = data[lastIndex];
        data.RemoveAt(lastIndex);

        lastIndex--;
        int parentIndex = 0;
        while (true)
        {
            int childIndex = parentIndex * 2 + 1;
            if (childIndex > lastIndex)
                break;

            int rightChild = childIndex + 1;
            // Picks the smaller child so the value moved up is no larger than its sibling. For
            // example, with children 3 and 2 it chooses 2.
            if (rightChild <= lastIndex && data[rightChild].CompareTo(data[childIndex]) < 0)
                childIndex = rightChild;

            if (data[parentIndex].CompareTo(data[childIndex]) <= 0)
                break;

            T swap = data[parentIndex];
            data[parentIndex] = data[childIndex];
            data[childIndex] = swap;
            parentIndex = childIndex;
        }

        return frontItem;
    }

    public T Peek()
    {
        T frontItem = data[0];
        return frontItem;
    }

    public int Count()
    {
        return data.Count;
    }

    public override string ToString()
    {
        // Lists items in heap array order, not in sorted order.
        string result = string.Empty;
        for (int i = 0; i < data.Count; i++)
            result += data[i].ToString() + " ";

        result += "count = " + data.Count;
        return result;
    }

    public bool IsConsistent()
    {
        if (data.Count == 0)
            return true;

        int lastIndex = data.Count - 1;
        for (int parentIndex = 0; parentIndex < data.Count; parentIndex++)
        {
            int leftChild = 2 * parentIndex + 1;
            int rightChild = 2 * parentIndex + 2;

            if (leftChild <= lastIndex && data[parentIndex].CompareTo(data[leftChild]) > 0)
                return false;

            if (rightChild <= lastIndex && data[parentIndex].CompareTo(data[rightChild]) > 0)
                return false;
        }

        return true;
    }
}
