/*
 * Stretches the finish line's box collider to an enormous height on Awake, so the line spans any
 * altitude.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class FinishLine : MonoBehaviour
{
	private void Awake()
	{
		base.transform.localScale = new Vector3(base.transform.localScale.x, 2.1474836E+09f, base.transform.localScale.z);
	}
}
