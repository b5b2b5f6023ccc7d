/*
 * Keeps PriorityQueueElement objects in a binary min-heap stored in a list, where slot i has
 * children 2i+1 and 2i+2 and parent (i-1)/2. Every move writes the element's new slot into
 * PQIndex. That lets Update re-place an element directly after its key changes. The smallest
 * element by CompareTo sits at index 0.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
  public class PriorityQueue
  {
    public List<PriorityQueueElement> data;

    public PriorityQueue()
    {
      data = new List<PriorityQueueElement>();
    }

    public PriorityQueue(int initSize)
    {
      data = new List<PriorityQueueElement>(initSize);
    }

    public bool IsEmpty()
    {
      return data.Count == 0;
    }

    public void Clear()
    {
      data.Clear();
    }

    /// <summary>
    /// Sifts a hole up from the end instead of swapping. Inserting key 0 into [1,5,3] moves 5 to
    /// slot 3 and 1 to slot 1, then places 0 at slot 0.
    /// </summary>
    public void Insert(PriorityQueueElement obj)
    {
      int hole = data.Count;
      data.Add(obj);
      for (; hole > 0 && obj.CompareTo(data[(hole - 1) / 2]) < 0; hole = (hole - 1) / 2)
      {
        data[hole] = data[(hole - 1) / 2];
        data[hole].PQIndex = hole;
      }
      data[hole] = obj;
      obj.PQIndex = hole;
    }


    public PriorityQueueElement DeleteMin()
    {
      // An empty queue throws a plain Exception, so callers should check IsEmpty first.
      if (IsEmpty()) throw new Exception();
      PriorityQueueElement x = data[0];
      // The last element fills the root and sinks into place; if the removed element was the only
      // one, the list is left empty and nothing is re-placed.
      data[0] = data[data.Count - 1];
      data.RemoveAt(data.Count - 1);
      if (data.Count > 0)
      {
        data[0].PQIndex = 0;
        PercolateDown(0);
      }
      return x;
    }

    public PriorityQueueElement GetMin()
    {
      if (IsEmpty()) throw new Exception();
      return data[0];
    }

    /// <summary>
    /// Call this after changing obj's key. PercolateUp may move obj and rewrite PQIndex, so
    /// PercolateDown reads the updated slot; at most one of the two actually moves it.
    /// </summary>
    public void Update(PriorityQueueElement obj)
    {
      //obj.PQIndex may be changed
      PercolateUp(obj.PQIndex);
      PercolateDown(obj.PQIndex);
    }



    void PercolateUp(int hole)
    {
      PriorityQueueElement tmp = data[hole];
      for (; hole > 0 && tmp.CompareTo(data[(hole - 1) / 2]) < 0;
            hole = (hole - 1) / 2)
      {
        int nowhole = (hole - 1) / 2;
        PriorityQueueElement x = data[nowhole];
        data[hole] = data[nowhole];
        x.PQIndex = hole;
      }
      data[hole] = tmp;
      tmp.PQIndex = hole;
    }

    void PercolateDown(int hole)
    {
      PriorityQueueElement tmp = data[hole];
      while (hole * 2 + 1 < data.Count)
      {
        int child = hole * 2 + 1;
        // Picks the smaller child, and skips the right child when the left one is the last
        // element.
        if (child != data.Count - 1 && data[child + 1].CompareTo(data[child]) < 0)
          child++;

        PriorityQueueElement x = data[child];
        // The strict comparison stops the sift on equal keys, so ties stay where they are.
        if (x.CompareTo(tmp) < 0)
        {
          data[hole] = x;
          x.PQIndex = hole;
          hole = child;
        }
        else
          break;
      }
      data[hole] = tmp;
      tmp.PQIndex = hole;
    }



  }
}
