using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Manages the visual for each water bomb on the water tank component.
/// </summary>
public class WaterBombAmmoVisual : MonoBehaviour
{
    /// <summary>
    /// Locator for where the tween animation will start from.
    /// </summary>
    [SerializeField]
    public Transform AmmoSpawnLocator;

    /// <summary>
    /// Locator for where the tween animation will end at.
    /// </summary>
    [SerializeField]
    public Transform AmmoIdleLocator;

    /// <summary>
    /// The created visual for the ammo.
    /// </summary>
    public GameObject Visual { get; private set; }

    /// <summary>
    /// The same list instance the WaterTank mutates; this class only reads it to see the count and
    /// the next bomb at index 0.
    /// </summary>
    private List<WaterBombAmmo> waterBombAmmoRef;

    private bool isShowingAmmo;

    private bool isSuppressingAmmoShow;

    private Coroutine showDelayRoutine;

    private WaterBombVisual bombVisual;

    /// <summary>
    /// Must run before any notify or suppress call, since every path touches Visual and
    /// waterBombAmmoRef.
    /// </summary>
    public void Initialize(GameObject visualPrefab, ref List<WaterBombAmmo> waterBombAmmo)
    {
        Visual = Instantiate(visualPrefab, transform);
        GameObjectHelper.Reset(Visual.transform);
        // Uses the locator's world position as a local position; HideAmmo then resets it to the
        // locator's local position.
        Visual.transform.localPosition = AmmoSpawnLocator.position;
        bombVisual = Visual.GetComponent<WaterBombVisual>();

        waterBombAmmoRef = waterBombAmmo;
        HideAmmo();
    }

    public void NotifyBombGained()
    {
        ShowAmmo();
    }

    public void NotifyBombDropped()
    {
        HideAmmo();
    }

    public void SetSuppressAmmoShow(bool suppressAmmoShow, bool instantHide)
    {
        // Repeated calls with the same value are ignored, so a hide or show happens only when the
        // flag changes.
        if (isSuppressingAmmoShow == suppressAmmoShow) return;
        isSuppressingAmmoShow = suppressAmmoShow;

        if (suppressAmmoShow && isShowingAmmo)
        {
            HideAmmo(instantHide);
        }
        else if (waterBombAmmoRef.Count > 0)
        {
            ShowAmmo();
        }
    }

    /// <summary>
    /// Stops all pending coroutines.
    /// </summary>
    private void OnDestroy()
    {
        if (showDelayRoutine != null)
        {
            CoroutineHelper.Stop(showDelayRoutine);
        }
    }

    /// <summary>
    /// Hides the ammo GameObject visual.
    /// </summary>
    private void HideAmmo(bool instant = true)
    {
        // Kills running tweens without completing them, so a half-played reveal stops where it is.
        Visual.transform.DOKill(false);
        if (instant)
        {
            Visual.transform.localScale = Vector3.zero;
            Visual.transform.localPosition = AmmoSpawnLocator.localPosition;
        }
        else
        {
            Visual.transform.DOLocalMove(AmmoSpawnLocator.localPosition, 0.2f).SetEase(Ease.InSine);
            Visual.transform.DOScale(0f, 0.1f).SetDelay(0.1f).SetEase(Ease.InSine);
        }

        // After any hide, the next bomb is revealed 0.2s later if ammo remains, which matches the
        // 0.2s non-instant hide tween.
        if (showDelayRoutine != null) CoroutineHelper.Stop(showDelayRoutine);
        showDelayRoutine = CoroutineHelper.Delay(0.2f, () =>
        {
            if (waterBombAmmoRef.Count > 0)
            {
                ShowAmmo();
            }
        }, true, false);

        // Cleared at the end, so a ShowAmmo call from inside this method would still see the old
        // value.
        isShowingAmmo = false;
    }

    /// <summary>
    /// Plays the tween reveal animation of the ammo GameObject visual.
    /// </summary>
    private void ShowAmmo()
    {
        // Each return leaves isShowingAmmo unchanged, so a later call can still reveal.
        if (waterBombAmmoRef.Count == 0) return;
        if (isSuppressingAmmoShow) return;
        if (isShowingAmmo) return;
        isShowingAmmo = true;

        if (bombVisual != null)
        {
            // Index 0 is the next bomb to drop, so the preview shows that bomb's theme.
            bombVisual.SetTheme(waterBombAmmoRef[0].ObtainedInTheme);
        }

        // Resets to the spawn pose at zero scale so every reveal plays from the same start,
        // whatever tween was running.
        Visual.transform.DOKill();
        Visual.transform.localPosition = AmmoSpawnLocator.localPosition;
        Visual.transform.localScale = Vector3.zero;
        Visual.transform.DOScale(1f, 0.1f);
        Visual.transform.DOLocalMove(AmmoIdleLocator.localPosition, 0.4f).SetEase(Ease.OutBack);
        Visual.transform.DOLocalRotateQuaternion(AmmoIdleLocator.localRotation, 0.4f);
    }
}
