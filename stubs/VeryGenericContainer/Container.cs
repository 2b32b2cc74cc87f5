// Stand-in for the VeryGenericContainer library (Container<TItem,TData>, PoolContainer<TItem,TData>,
// ContainerItem<T>): a list widget that shows one item per datum. UpdateContainer makes one item per
// datum from the item prefab, under the item parent (the container's own transform when none is
// set), and calls OnSetup with the datum; items it removes get OnDispose. Container destroys the old
// items and makes new ones each time; PoolContainer keeps its items and reuses them, hiding the
// ones not needed. OnItemAdded is called when an item is made and OnItemDestroyed when it is
// destroyed, by an update (Container) or with the container.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeryGenericContainer
{
    public abstract class ContainerItem<T> : MonoBehaviour
    {
        public virtual void OnSetup(T data)
        {
        }

        public virtual void OnDispose()
        {
        }
    }

    public class Container<TItem, TData> : MonoBehaviour where TItem : ContainerItem<TData>
    {
        public TItem itemPrefab;
        public Transform itemParent;

        protected readonly List<TItem> items = new List<TItem>();

        public IReadOnlyList<TItem> Items => items;

        Transform Parent => itemParent != null ? itemParent : transform;

        public virtual void UpdateContainer(IEnumerable<TData> data)
        {
            foreach (var item in items)
            {
                item.OnDispose();
                OnItemDestroyed(item);
                Destroy(item.gameObject);
            }
            items.Clear();
            foreach (var datum in data ?? Enumerable.Empty<TData>())
            {
                var item = MakeItem();
                item.OnSetup(datum);
            }
        }

        protected TItem MakeItem()
        {
            var item = Instantiate(itemPrefab, Parent);
            item.gameObject.SetActive(true);
            items.Add(item);
            OnItemAdded(item);
            return item;
        }

        protected virtual void OnDestroy()
        {
            foreach (var item in items)
                OnItemDestroyed(item);
            items.Clear();
        }

        protected virtual void OnItemAdded(TItem item)
        {
        }

        protected virtual void OnItemDestroyed(TItem item)
        {
        }
    }

    public class PoolContainer<TItem, TData> : Container<TItem, TData> where TItem : ContainerItem<TData>
    {
        int inUse;

        public override void UpdateContainer(IEnumerable<TData> data)
        {
            for (int i = 0; i < inUse; i++)
                items[i].OnDispose();
            var list = (data ?? Enumerable.Empty<TData>()).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                var item = i < items.Count ? items[i] : MakeItem();
                item.gameObject.SetActive(true);
                item.OnSetup(list[i]);
            }
            for (int i = list.Count; i < items.Count; i++)
                items[i].gameObject.SetActive(false);
            inUse = list.Count;
        }
    }
}
