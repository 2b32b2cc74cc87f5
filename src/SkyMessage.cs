/*
 * Shows a message on the first trigger entry. The message slides in from the side to the centre
 * under a parent that follows the main camera. It slides out only after two things have happened,
 * in either order: the slide-in has finished and the collider has left. It slides out at most
 * once.
 */
using DG.Tweening;
using UnityEngine;

public class SkyMessage : MonoBehaviour
{
    private const float DURATION = 1.5f;

    [SerializeField]
    private GameObject messagePrefab;
    [SerializeField]
    private float offset;
    [SerializeField]
    private float offsetY;

    private bool isEntered;
    private bool isExited;
    private bool isCentered;
    private bool isHidden;

    private GameObject messageParent;
    private GameObject message;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isEntered)
        {
            return;
        }

        isEntered = true;
        messageParent = new GameObject("MessageParent");
        messageParent.transform.SetParent(transform, false);
        messageParent.transform.localPosition = Vector3.zero;

        message = Instantiate(messagePrefab, messageParent.transform, false);
        message.transform.localPosition = Vector3.zero;
        // The message starts offset units to the side and is tweened to local x 0, then later to
        // -offset, so it leaves on the opposite side.
        message.transform.localPosition = Vector3.right * offset;

        message.transform.DOLocalMoveX(0, DURATION).SetEase(Ease.OutBack).OnComplete(() =>
        {
            isCentered = true;
            HideIfItIsTime();
        });
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        isExited = true;
        // If the exit comes before the slide-in finishes, only the flag is recorded; the tween's
        // completion callback then triggers the hide.
        HideIfItIsTime();
    }

    private void Update()
    {
        if (!isEntered)
        {
            return;
        }

        // Only the parent follows the camera, so the tweened local x stays relative to the view
        // centre.
        var position = messageParent.transform.position;
        position.x = Camera.main.transform.position.x;
        position.y = Camera.main.transform.position.y + offsetY;
        messageParent.transform.position = position;
    }

    private void HideIfItIsTime()
    {
        if (!isExited)
        {
            return;
        }

        if (!isCentered)
        {
            return;
        }

        if (isHidden)
        {
            return;
        }

        isHidden = true;
        message.transform.DOLocalMoveX(-offset, DURATION).SetEase(Ease.InSine);
    }
}
