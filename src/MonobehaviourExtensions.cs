/*
 * Wraps callbacks of one to three arguments so that each call is skipped once the owning
 * MonoBehaviour compares equal to null, as Unity reports for destroyed objects.
 */
using System;
using UnityEngine;

public static class MonobehaviourExtensions
{
  public static Action<T> VerifyCallback<T>(this MonoBehaviour obj, Action<T> callback)
  {
    return delegate(T item)
    {
      // The check runs at call time, so a callback wrapped while the object was alive is still
      // skipped after it is destroyed.
      if (obj != null)
      {
        callback(item);
      }
    };
  }

  public static Action<T, U> VerifyCallback<T, U>(this MonoBehaviour obj, Action<T, U> callback)
  {
    return delegate(T item, U item1)
    {
      if (obj != null)
      {
        callback(item, item1);
      }
    };
  }

  public static Action<T, U, V> VerifyCallback<T, U, V>(this MonoBehaviour obj, Action<T, U, V> callback)
  {
    return delegate(T item, U item1, V item2)
    {
      if (obj != null)
      {
        callback(item, item1, item2);
      }
    };
  }
}
