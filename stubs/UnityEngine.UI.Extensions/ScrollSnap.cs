// Stand-in for the scroll-snap classes of the Unity UI extensions (UnityEngine.UI.Extensions):
// ScrollSnapBase, HorizontalScrollSnap and VerticalScrollSnap. The pages are the children of
// _screensContainer (unless set, the scroll rect's content, made when the scroll rect has none).
// They are laid out each the size of the scroll snap's rect, one page step (its width, or height)
// after the other, left to right or top to bottom; the content sits so that the current page fills
// the scroll snap's rect. The current page changes at once (there is no scroll animation): the
// content moves to it and the change fires OnSelectionPageChangedEvent. Dragging needs input, which
// is not rebuilt, so OnDragStart is never raised and _pointerDown stays as set.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public abstract class ScrollSnapBase : MonoBehaviour
    {
        [Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int>
        {
        }

        public int StartingScreen;
        public bool JumpOnEnable;
        public Transform _screensContainer;
        public ScrollRect _scroll_rect;
        public bool _pointerDown;
        public SelectionPageChangedEvent OnSelectionPageChangedEvent = new SelectionPageChangedEvent();

        int page;
        bool started;

        public event Action OnDragStart;

        // The direction from one page to the next.
        protected abstract Vector2 Axis { get; }

        // A page that exists and is not the current one becomes current and fires the event.
        public int CurrentPage
        {
            get { return page; }
            set
            {
                if (value == page || _screensContainer != null && (value < 0 || value >= _screensContainer.childCount))
                    return;
                page = value;
                LayOut();
                OnSelectionPageChangedEvent.Invoke(value);
            }
        }

        public void GoToScreen(int screenIndex)
        {
            CurrentPage = screenIndex;
        }

        public void AddChild(GameObject GO)
        {
            GO.transform.SetParent(_screensContainer, false);
            LayOut();
        }

        void Awake()
        {
            if (_scroll_rect == null)
                _scroll_rect = GetComponent<ScrollRect>();
            if (_scroll_rect.content == null)
            {
                var content = new GameObject("Content").AddComponent<RectTransform>();
                content.SetParent(transform, false);
                _scroll_rect.content = content;
            }
            if (_screensContainer == null)
                _screensContainer = _scroll_rect.content;
        }

        void OnEnable()
        {
            if (started && JumpOnEnable)
                CurrentPage = StartingScreen;
        }

        void Start()
        {
            started = true;
            CurrentPage = StartingScreen;
        }

        // Lays the pages out and moves the content so that the current page fills the rect.
        void LayOut()
        {
            var rect = (RectTransform)transform;
            float step = Mathf.Abs(Vector2.Dot(rect.sizeDelta, Axis));
            for (int i = 0; i < _screensContainer.childCount; i++)
            {
                var child = _screensContainer.GetChild(i);
                if (child is RectTransform pageRect)
                {
                    pageRect.pivot = new Vector2(0.5f, 0.5f) - Axis * 0.5f;
                    pageRect.sizeDelta = rect.sizeDelta;
                }
                child.localPosition = Axis * (step * i);
            }
            _screensContainer.localPosition = rect.rect.center - Axis * (step / 2f + step * page);
        }
    }

    public class HorizontalScrollSnap : ScrollSnapBase
    {
        protected override Vector2 Axis => Vector2.right;
    }

    public class VerticalScrollSnap : ScrollSnapBase
    {
        protected override Vector2 Axis => Vector2.down;
    }
}
