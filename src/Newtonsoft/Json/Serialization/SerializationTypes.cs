/*
 * Serialization contracts for resolving a contract by Type, getting and setting values on a
 * target, and a generic constructor delegate.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
  public interface IContractResolver
  {
    JsonContract ResolveContract(Type type);
  }

  internal interface IMetadataTypeAttribute
  {
    Type MetadataClassType { get; }
  }

  public interface IValueProvider
  {
    void SetValue(object target, object value);

    object GetValue(object target);
  }

  /// <summary>
  /// Because of params, callers can pass constructor arguments one by one or as a single object
  /// array.
  /// </summary>
  public delegate object ObjectConstructor<T>(params object[] args);
}
