/*
 * Implements tap twice to skip. A first tap fades the overlay in over 0.2 s, then arms isTapped. A
 * tap while armed raises OnSkipRequest; otherwise, after a 1 s delay, the overlay fades out over 1
 * s and disarms.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class SkipCinematicScreen : AbstractScreen<SkipCinematicScreen>
{
	[SerializeField]
	private CanvasGroup canvasGroup;

	private bool isTapped;

	public event Action OnSkipRequest;

	protected override void OnInitialize()
	{
	}

	protected override void OnShow()
	{
		gameObject.SetActive(true);

		canvasGroup.alpha = 0f;

		isTapped = false;
	}

	protected override void OnHide()
	{
		gameObject.SetActive(false);
	}

	protected override void Update()
	{
		base.Update();

		if(Input.GetMouseButtonDown(0))
		{
			if(isTapped)
			{
				if(OnSkipRequest != null)
				{
					OnSkipRequest();
				}
			}
			else
			{
				canvasGroup.DOFade(1f, 0.2f).OnComplete(delegate() {

					isTapped = true;

					canvasGroup.DOFade(0f, 1f).SetDelay(1f).OnComplete(delegate() {
						
						isTapped = false;

					});

				});
			}
		}
	}

	public void Reset()
	{
		isTapped = false;
	}
}
