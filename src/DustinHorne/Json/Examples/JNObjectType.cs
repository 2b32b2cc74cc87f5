/*
 * Declares a two-member enum, BaseClass (0) and SubClass (1), inside a JSON region.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using Object = UnityEngine.Object;

namespace DustinHorne.Json.Examples
{
  #region JSON
  
  public enum JNObjectType
  {
    BaseClass,
    SubClass
  }

  
  #endregion
}
