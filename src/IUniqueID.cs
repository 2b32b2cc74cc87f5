/*
 * Contract for objects that have a settable integer ID.
 */
using UnityEngine;

public interface IUniqueID
{
  int ID { get; set; }
}
