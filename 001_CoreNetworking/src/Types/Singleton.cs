namespace Core.Types
{
  using System;

  /// <summary>
  /// Gives the one instance of T, made on first use through T's private constructor.
  /// </summary>
  public abstract class Singleton<T> where T : class
  {
    private static readonly Lazy<T> instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

    public static T Instance
    {
      get { return instance.Value; }
    }
  }
}
