/*
 * Contract for assets that carry a settable integer order index.
 */
using System;

using Object = UnityEngine.Object;

public interface IOrderedAsset
{
  int AssetOrderIndex { get; set; }
}
