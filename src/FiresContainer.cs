/*
 * A grouping object for fires that only supplies a hierarchy icon name.
 */
using UnityEngine;

public class FiresContainer : MonoBehaviour, IHierarchyIcon
{
	public string HierarchyIconName
	{
		get
		{
			return "Fires";
		}
	}
}
