/*
 * Base for part conditions; each subclass decides in Check whether it holds.
 */
using UnityEngine;

public abstract class SurvivalPartCondition : MonoBehaviour
{
	public abstract bool Check();
}
