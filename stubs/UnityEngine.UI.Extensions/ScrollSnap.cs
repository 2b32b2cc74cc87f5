// Stand-in for the scroll-snap classes of the Unity UI extensions (UnityEngine.UI.Extensions):
// ScrollSnapBase, HorizontalScrollSnap and VerticalScrollSnap. The pages are the children of
// _screensContainer; the current page changes at once (there is no scroll animation) and each
// change fires OnSelectionPageChangedEvent. Dragging needs input, which is not rebuilt, so
// OnDragStart is never raised and _pointerDown stays as set.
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

        // A page that exists and is not the current one becomes current and fires the event.
        public int CurrentPage
        {
            get { return page; }
            set
            {
                if (value == page || _screensContainer != null && (value < 0 || value >= _screensContainer.childCount))
                    return;
                page = value;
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
        }

        void Awake()
        {
            if (_scroll_rect == null)
                _scroll_rect = GetComponent<ScrollRect>();
            if (_screensContainer == null)
                _screensContainer = _scroll_rect.content != null ? _scroll_rect.content : transform;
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
    }

    public class HorizontalScrollSnap : ScrollSnapBase
    {
    }

    public class VerticalScrollSnap : ScrollSnapBase
    {
    }
}

