/*
 * Internal helper delegates and interfaces for wrapped collections, dictionaries and lists, each
 * exposing its underlying object.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
  internal delegate T Creator<T>();

  public delegate object D1();

  internal interface IWrappedCollection : IList, IEnumerable, ICollection
  {
    object UnderlyingCollection { get; }
  }

  internal interface IWrappedDictionary : IDictionary, IEnumerable, ICollection
  {
    object UnderlyingDictionary { get; }
  }

  internal interface IWrappedList : IList, IEnumerable, ICollection
  {
    object UnderlyingList { get; }
  }

  /// <summary>
  /// The target is typed T, and params lets the remaining arguments be passed one by one or as an
  /// object array.
  /// </summary>
  internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
