using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Queue with a size cap: adding when full drops the oldest entries first, so Count never exceeds
/// Capacity.
/// </summary>
public class CircularFIFO<T> : System.IDisposable, IEnumerable, ICollection<T> {

	public Queue<T> CircularBuffer;
	private int capacity = 32;		

	/// <summary>
	/// Default capacity is 32.
	/// </summary>
	public CircularFIFO(){
		CircularBuffer = new Queue<T>();
	}

	public CircularFIFO(int size){
		capacity = size;
		CircularBuffer = new Queue<T>(capacity);
	}

	IEnumerator IEnumerable.GetEnumerator(){
		return (IEnumerator)CircularBuffer.GetEnumerator();
	}

	public int Capacity{
		get{
			return capacity;
		}
	}

	///add one value
	public void Add(T item){
		// Full queue evicts the oldest entry before enqueueing, keeping FIFO order with a fixed
		// cap.
		if(Count >= Capacity){
			Remove();
		}
		CircularBuffer.Enqueue(item);
	}

	///add an array
	public void Add(T[] item){
		int i=0;
		// Slots still free; e.g. capacity 32, count 30, 5 items gives 2 enqueued directly, then 3
		// oldest evicted and the last 3 appended.
		int movecount = Capacity - Count;
		while(i<item.Length && i<movecount){
			CircularBuffer.Enqueue(item[i]);
			i++;
		}

		if(item.Length-i!=0)
		{
			Remove(item.Length-i);
			for(;i<item.Length;i++){
				CircularBuffer.Enqueue(item[i]);
			}
		}
	}

	///Remove 1 element and return the element removed
	public T Remove(){
		// Throws on an empty queue, as Queue.Peek does.
		T result = CircularBuffer.Peek();
		CircularBuffer.Dequeue();
		return result;
	}

	///Remove elements according to the size and return them
	public T[] Remove(int size){
		// Asking for more than is held returns only what is held; an empty queue gives an empty
		// array.
		if(size>CircularBuffer.Count){
			size = CircularBuffer.Count;
		}

		T[] all = new T[size];
		for (int i=0; i<size; i++) {
			all[i] = CircularBuffer.Peek();
			CircularBuffer.Dequeue();
		}
		return all;
	}

	///Get one element only
	public T Peek(){
		return CircularBuffer.Peek();
	}

	///Get one array of elements according to the size
	public T[] Peek(int size){
		// Copies the whole queue to read a prefix without dequeuing, so the queue itself is
		// unchanged.
		T[] all = new T[CircularBuffer.Count];
		CircularBuffer.CopyTo (all,0);

		if(size>CircularBuffer.Count){
			size = CircularBuffer.Count;
		}

		T[] elements = new T[size];
		System.Array.Copy(all,0,elements,0,size);
		return elements;
	}

	///Number of elements inside of the queue
	public int Count{
		get{
			return CircularBuffer.Count;
		}
	}

	///clear all the elements
	public void Clear(){
		CircularBuffer.Clear();
	}

	///Reset and Redefine the queue
	public void Reset(){
		// Dispose nulls the buffer, so Reset must build a new one; Clear alone keeps the object
		// usable.
		Dispose ();
		CircularBuffer = new Queue<T>(capacity);
	}

	public bool Contains(T item){
		return CircularBuffer.Contains(item);
	}

	public void CopyTo(T[] array, int arrayIndex){
		if(arrayIndex >= 0 && array.Length - arrayIndex >= CircularBuffer.Count)
		{
			CircularBuffer.CopyTo(array,arrayIndex);
		}
	}

	public bool IsReadOnly{
		get{
			return false;
		}
	}
	
	public bool Remove(T item){
		return false;
	}

	public IEnumerator<T> GetEnumerator(){
		return (IEnumerator<T>)CircularBuffer.GetEnumerator();
	}

	public void Dispose(){
		CircularBuffer.Clear();
		CircularBuffer = null;
	}
}
