/*
 * Keeps a bundle's localized title centred over that bundle's plane icons. Initialize stores the
 * bundle, sets the title keyword and keeps the icon list. Every LateUpdate then moves the title to
 * the mean position of those icons. Initialize must run before the first LateUpdate, because that
 * list is only set there.
 */
using System.Collections.Generic;
using UnityEngine;


public class PlaneBundleTitle : MonoBehaviour
{
	public PlaneBundle PlaneBundle { get; private set; }

	public AnimatedWidget AnimatedWidget
	{
		get
		{
			return this.animatedWidget;
		}
	}

	[Header("References")]

	[SerializeField]
	private LocalizedTextProUI titleText;

	[SerializeField]
	private AnimatedWidget animatedWidget;

	private List<PlaneIconVisual> planeIconVisuals;


	public void Initialize(PlaneBundle planeBundle, List<PlaneIconVisual> planeIconVisuals)
	{
		this.PlaneBundle = planeBundle;

		this.titleText.LocalizedText.Keyword = planeBundle.Title.Keyword;

		this.planeIconVisuals = planeIconVisuals;
	}


	/// <summary>
	/// Checks membership by equality against each plane in the bundle.
	/// </summary>
	public bool ContainsPlane(Plane planeToCheck)
	{
		foreach (var plane in this.PlaneBundle.Planes)
		{
			if (plane == planeToCheck)
			{
				return true;
			}
		}

		return false;
	}


	private void LateUpdate()
	{
		var averagePosition = Vector2.zero;
		for (int i = 0; i < this.planeIconVisuals.Count; i++)
		{
			averagePosition += (Vector2) this.planeIconVisuals[i].transform.position;
		}
		// Example: icons at x 0, 100 and 200 give an x of 100. The Vector2 cast drops z, so the
		// title's z becomes 0.
		averagePosition /= this.planeIconVisuals.Count;

		this.transform.position = averagePosition;
	}
}
