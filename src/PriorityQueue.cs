/*
 * A min-priority queue of float elements. It keeps a binary heap in a list: Enqueue appends and
 * sifts up, and Dequeue moves the last item to the root and sifts down. The item with the
 * numerically lowest Priority is returned first. Items with equal priority come out in no
 * guaranteed order.
 */
using System.Collections.Generic;

public class PriorityQueue
{
    /// <summary>
    /// Flat binary heap: the item at index i has children at 2i+1 and 2i+2 and its parent at
    /// (i-1)/2. The lowest priority is always kept at index 0.
    /// </summary>
    private List<QueueItem> heap;

    private struct QueueItem
    {
        public float Element;
        public float Priority;

        public QueueItem(float element, float priority)
        {
            Element = element;
            Priority = priority;
        }
    }

    public PriorityQueue()
    {
        heap = new List<QueueItem>();
    }

    public int Count
    {
        get { return heap.Count; }
    }

    public bool IsEmpty
    {
        get { return heap.Count == 0; }
    }

    public void Enqueue(float element, float priority)
    {
        // Add the new item at the end of the heap
        heap.Add(new QueueItem(element, priority));
        // Example: with priorities [1,3,2], enqueuing priority 0 lands at index 3. It swaps with
        // parent 1 (priority 3), then with parent 0 (priority 1), and ends at the root.
        int currentIndex = heap.Count - 1;
        BubbleUp(currentIndex);
    }

    public float Peek()
    {
        if (IsEmpty)
        {
            throw new System.InvalidOperationException("Priority queue is empty.");
        }
        return heap[0].Element;
    }

    public float Dequeue()
    {
        if (IsEmpty)
        {
            throw new System.InvalidOperationException("Priority queue is empty.");
        }

        float result = heap[0].Element;

        // Move the last item to the root position
        heap[0] = heap[heap.Count - 1];
        // With a single item, the root overwrites itself and is then removed, leaving the list
        // empty, so the sift-down below is skipped.
        heap.RemoveAt(heap.Count - 1);

        if (heap.Count > 0)
        {
            BubbleDown(0);
        }

        return result;
    }

    private void BubbleUp(int index)
    {
        while (index > 0)
        {
            int parentIndex = (index - 1) / 2;

            // Equal priorities also stop the climb, so a new item never passes an equal one.
            if (heap[parentIndex].Priority <= heap[index].Priority)
                break; // The condition for a min-heap holds true.

            // Swap
            QueueItem temp = heap[index];
            heap[index] = heap[parentIndex];
            heap[parentIndex] = temp;

            index = parentIndex;
        }
    }

    private void BubbleDown(int index)
    {
        int smallest = index;

        while (true)
        {
            int leftChildIndex = 2 * index + 1;
            int rightChildIndex = 2 * index + 2;

            // Left and right are compared in turn, so the smaller child wins, and the left child
            // wins a tie between children.
            if (leftChildIndex < heap.Count && heap[leftChildIndex].Priority < heap[smallest].Priority)
            {
                smallest = leftChildIndex;
            }

            if (rightChildIndex < heap.Count && heap[rightChildIndex].Priority < heap[smallest].Priority)
            {
                smallest = rightChildIndex;
            }

            if (smallest == index)
                break; // The condition for a min-heap is satisfied.

            // Swap
            QueueItem temp = heap[index];
            heap[index] = heap[smallest];
            heap[smallest] = temp;

            index = smallest;
        }
    }
}
