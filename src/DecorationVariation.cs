/*
 * Marks one decoration variant and whether automatic random selection may pick it.
 */
using UnityEngine;

public class DecorationVariation : MonoBehaviour
{
	[SerializeField]
	private bool disableAutomatedSelection;

	public bool IsAutomatedSelectionEnabled
	{
		get
		{
			return !disableAutomatedSelection;
		}
	}
}
