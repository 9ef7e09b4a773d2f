namespace Core.Multithreading
{
  using System.Collections.Concurrent;

  /// <summary>
  /// First in, first out queue whose Get waits until an item is there.
  /// </summary>
  public class BlockingQueue<T>
  {
    private readonly BlockingCollection<T> items = new BlockingCollection<T>(new ConcurrentQueue<T>());

    public void Put(T item)
    {
      items.Add(item);
    }

    public T Get()
    {
      return items.Take();
    }
  }
}
