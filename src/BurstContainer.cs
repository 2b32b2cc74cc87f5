/*
 * Pools burst tween objects and releases them in a staggered stream from one start position. Awake
 * clones the templates into a fixed-size pool of inactive instances. Tween restarts a coroutine
 * that takes random pooled instances, activates them and plays them at a steady interval. Each
 * instance's completion callback deactivates it and returns it to the pool for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BurstContainer : MonoBehaviour
{
    #region Fields
    [Header("References")]
    [SerializeField]
    private List<BurstTween> burstTweenTemplates;

    private Coroutine tweenRoutine;

    [Header("Settings")]
    [SerializeField]
    private int burstTweensMax = 40;
    [SerializeField]
    private float burstSpawnDuration = 0.3f;

    private readonly List<BurstTween> retiredBurstTweens = new List<BurstTween>();
    #endregion //Fields
    #region Properties

    /// <summary>
    /// Uses only the first template's duration, so at least one template must be assigned.
    /// </summary>
    public float TotalTweenDuration { get { return burstTweenTemplates[0].TotalTweenDuration; } }
    #endregion //Properties
    #region Methods

    /// <summary>
    /// Stopping the previous routine halts further spawning from an earlier call, but instances it
    /// already launched keep playing and still return to the pool.
    /// </summary>
    public void Tween(Vector3 startPosition, int amount)
    {
        CoroutineHelper.Stop(tweenRoutine);
        tweenRoutine = CoroutineHelper.Start(TweenOverTime(startPosition, amount));
    }

    private void Awake()
    {
        for(int i = 0; i < burstTweensMax; i++)
        {
            // Templates are cycled round-robin: with 3 templates and a max of 40, the first gets
            // 14 clones and the others 13, each parented beside its template.
            BurstTween burstTweenTemplate = burstTweenTemplates[i % burstTweenTemplates.Count];
            BurstTween burstTween = Instantiate(burstTweenTemplate, burstTweenTemplate.transform.parent);
            burstTween.gameObject.SetActive(false);
            retiredBurstTweens.Add(burstTween);
        }

        burstTweenTemplates.ForEach(x => x.gameObject.SetActive(false));
    }

    private IEnumerator TweenOverTime(Vector3 startPosition, int amount)
    {
        // The interval would fit all of amount into burstSpawnDuration, but from 10 up only half
        // are spawned, rounded up. So amount 20 gives 10 spawns 0.015 s apart, with the last at
        // 0.135 s.
        float durationPerSpawn = burstSpawnDuration / amount;

        //Spawn fewer coins if becomes too much to do at once.
        int reducedAmount = (amount < 10) ? amount : Mathf.CeilToInt(amount * 0.5f);
        int burstsToSpawn = Mathf.Min(reducedAmount, retiredBurstTweens.Count);
        int burstsSpawned = 0;

        float time = Time.timeSinceLevelLoad;
        while(true)
        {
            // Waits for the next spawn's time slot; the first slot is zero, so the first burst
            // goes out at once.
            while(Time.timeSinceLevelLoad - time < burstsSpawned * durationPerSpawn)
            {
                yield return new WaitForEndOfFrame();
            }

            //All burstTweens have been spawned.
            if(retiredBurstTweens.Count == 0 || burstsSpawned >= burstsToSpawn)
            {
                break;
            }

            BurstTween burstTween = ListHelper.GetRandom(retiredBurstTweens);
            burstTween.gameObject.SetActive(true);
            // Removed from the pool before playing, so the random pick cannot return it again
            // until its callback adds it back.
            retiredBurstTweens.Remove(burstTween);
            burstsSpawned++;

            burstTween.Play(startPosition, doneBurstTween =>
            {
                doneBurstTween.gameObject.SetActive(false);
                retiredBurstTweens.Add(doneBurstTween);
            });
        }
    }
    #endregion //Methods
}
