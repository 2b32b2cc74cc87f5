/*
 * Exposes a read-only icon name string for hierarchy display.
 */
using UnityEngine;

public interface IHierarchyIcon
{
  string HierarchyIconName { get; }
}
