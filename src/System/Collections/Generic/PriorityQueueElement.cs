using System;

namespace System.Collections.Generic
{
  /// <summary>
  /// What PriorityQueue stores: PQIndex is the element's slot in the heap, written by the queue at
  /// every move, and CompareTo orders the elements (the smallest comes out first).
  /// </summary>
  public interface PriorityQueueElement
  {
    int PQIndex { get; set; }
    int CompareTo(PriorityQueueElement other);
  }
}
