/*
 * Shows a hint to accelerate while the plane is in water and its tank is not full. A single
 * instance is created on demand by Activate and removed by Deactivate; it subscribes to the plane
 * controller's loop event and unsubscribes on destroy. Each frame one step refills a hint timer
 * from the in-water conditions, and the next shows or hides the hint from that timer.
 */
using UnityEngine;

public class WaterFillHintTrigger : MonoBehaviour
{
	private const float TIME_IN_WATER_WITHOUT_ACCELERATION_BEFORE_HINT = 1.5f;
	private const float HINT_DURATION_MAX = 2.0f;

	private static WaterFillHintTrigger instance;
	private float timeInWaterWithoutAcceleration;
	private float hintDurationLeft;
	private float timeSinceLastWaterGain;
	private bool isShowingHint;

	public static void Activate()
	{
		// Unity reports a destroyed instance as null, so Activate works again after Deactivate.
		if (instance != null)
		{
			return;
		}

		GameObject go = new GameObject("WaterFillHintTrigger");
		instance = go.AddComponent<WaterFillHintTrigger>();
	}

	public static void Deactivate()
	{
		if (instance == null)
		{
			return;
		}

		Destroy(instance.gameObject);
	}

	private void Awake()
	{
		// Requires PlaneController.Instance to exist when Activate is called.
		PlaneController.Instance.OnLoop += OnPlaneLoop;
		timeInWaterWithoutAcceleration = 0;
	}
	
	private void OnDestroy()
	{
		if (PlaneController.Instance != null)
		{
			PlaneController.Instance.OnLoop -= OnPlaneLoop;
		}

		if (HintScreen.Instance != null)
		{
			HintScreen.Instance.HideHints(true, true);
		}
	}

	private void Update()
	{
		TriggerHintWhenNotAcceleratingInWater();
		UpdateHintVisibility();
	}

	private void TriggerHintWhenNotAcceleratingInWater()
	{
		if (PlaneController.Instance == null)
		{
			return;
		}

		if (PlaneController.Instance.WaterTank.IsFull)
		{
			return;
		}

		bool isInWater = PlaneController.Instance.PlanePhysics.WaterLevel > 0.0f;
		bool isNotAccelerating = !PlaneController.Instance.IsAccelerating;
		// Once 1.5 s pass in water without accelerating, the 2 s timer is refilled every frame,
		// keeping the hint up while the condition lasts.
		if (isInWater && isNotAccelerating)
		{
			timeInWaterWithoutAcceleration += Time.deltaTime;
			if (timeInWaterWithoutAcceleration > TIME_IN_WATER_WITHOUT_ACCELERATION_BEFORE_HINT)
			{
				hintDurationLeft = HINT_DURATION_MAX;
			}
		}
		else
		{
			timeInWaterWithoutAcceleration = 0;
		}
	}

	private void UpdateHintVisibility()
	{
		if (isShowingHint)
		{
			hintDurationLeft -= Time.deltaTime;
			if (hintDurationLeft <= 0.0f || PlaneController.Instance.WaterTank.IsFull)
			{
				HintScreen.Instance.HideHints(false, true);
				isShowingHint = false;
				hintDurationLeft = 0.0f;
			}
		}
		else if (hintDurationLeft > 0.0f)
		{
			HintScreen.Instance.ShowHint("AccelereToFillHint", false, false);
			isShowingHint = true;
		}
	}

	private void OnPlaneLoop()
	{
		if (PlaneController.Instance.WaterTank.IsFull)
		{
			return;
		}

		// Only a fully submerged plane at loop time triggers the hint.
		bool wasInWater = PlaneController.Instance.PlanePhysics.WaterLevel == 1.0f;
		if (wasInWater)
		{
			hintDurationLeft = HINT_DURATION_MAX;
		}
	}
}
