/*
 * A fire that water bomb explosions put out, tracked in static lists of all fires and of burning
 * ones. SetActive puts a fire into the burning state or the flushed state. A flush raises
 * OnFlushed and completes the fire quest. A burning fire that the camera's left edge passes raises
 * OnOutOfScreen, and NotifySurvived lets outside code report that the fire was left burning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Fire : MonoBehaviour
{
	/// <summary>
	/// Static lists outlive scene objects, so OnDestroy must remove each fire from both.
	/// </summary>
	private static readonly List<Fire> instances = new List<Fire>();

	private static readonly List<Fire> activeInstances = new List<Fire>();

	[Header("Settings")]
	[SerializeField]
	private float width = 6f;

	[Header("Resources")]
	[SerializeField]
	private AudioSource flushSound;

	[Header("References")]
	[SerializeField]
	private List<GameObject> deactivateOnFlush;

	[SerializeField]
	private List<GameObject> activateOnFlush;

	// Found when asked: the level's Awake can set its fires active before their own Awake has run.
	private CameraTarget cameraTarget => base.gameObject.GetOrCreateComponent<CameraTarget>();

	private bool isOutOfScreen;

	public static IEnumerable<Fire> Instances
	{
		get
		{
			return instances;
		}
	}

	public static IEnumerable<Fire> ActiveInstances
	{
		get
		{
			return activeInstances;
		}
	}

	public bool IsFlushed { get; private set; }

	public event Action<Fire, bool> OnFlushed;

	public event Action<Fire> OnSurvived;

	public event Action<Fire> OnOutOfScreen;

	/// <summary>
	/// The object itself is enabled in both cases; passing false shows the flushed visuals and
	/// counts the fire as flushed. AddDistinct keeps repeated calls from listing a fire twice.
	/// </summary>
	public void SetActive(bool active)
	{
		base.gameObject.SetActive(value: true);
		deactivateOnFlush.ForEach(delegate(GameObject x)
		{
			x.SetActive(active);
		});
		activateOnFlush.ForEach(delegate(GameObject x)
		{
			x.SetActive(!active);
		});
		IsFlushed = !active;
		cameraTarget.IsBurning = active;
		isOutOfScreen = false;
		if (active)
		{
			activeInstances.AddDistinct(this);
		}
		else
		{
			activeInstances.Remove(this);
		}
	}

	public void NotifySurvived()
	{
		if (this.OnSurvived != null)
		{
			this.OnSurvived(this);
		}
		// Raises OnOutOfScreen here if Update has not already done so, at most once until
		// SetActive runs again.
		if (!isOutOfScreen && this.OnOutOfScreen != null)
		{
			isOutOfScreen = true;
			this.OnOutOfScreen(this);
		}
	}

	private void Awake()
	{
		instances.Add(this);
		base.gameObject.GetOrCreateComponent<CameraTarget>();
	}

	private void OnDestroy()
	{
		instances.Remove(this);
		activeInstances.Remove(this);
		this.OnFlushed = null;
		this.OnSurvived = null;
		this.OnOutOfScreen = null;
	}

	private void Update()
	{
		// Fires when the camera's farthest left edge passes the fire's right side: a fire at x 100
		// with width 6 goes out of screen once that edge exceeds 103.
		if (!IsFlushed && !isOutOfScreen && SingletonMonoBehaviour<CameraPositioner>.Instance.MaxLeftEdgePositionX > base.transform.position.x + width * 0.5f)
		{
			isOutOfScreen = true;
			if (this.OnOutOfScreen != null)
			{
				this.OnOutOfScreen(this);
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (!IsFlushed)
		{
			WaterBombExplosion waterBomb = other.GetComponent<WaterBombExplosion>();
			if ((bool)waterBomb)
			{
				Flush(waterBomb.IsAcrobatic);
			}
		}
	}

	/// <summary>
	/// Guarded so that a second explosion during the same burn does nothing; the bomb's acrobatic
	/// flag is passed on to listeners.
	/// </summary>
	private void Flush(bool isAcrobatic)
	{
		if (!IsFlushed)
		{
			IsFlushed = true;
			cameraTarget.IsBurning = false;
			activateOnFlush.ForEach(delegate(GameObject x)
			{
				x.SetActive(value: true);
			});
			deactivateOnFlush.ForEach(delegate(GameObject x)
			{
				x.SetActive(value: false);
			});
			Audio.PlaySound(flushSound);
			Persistence.CompleteQuest(Quest.FlushFire);
			if (this.OnFlushed != null)
			{
				this.OnFlushed(this, isAcrobatic);
			}
		}
	}
}
