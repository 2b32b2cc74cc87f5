// Stand-in for the event-argument types of Json.NET for Unity's ObservableSupport namespace
// (Newtonsoft.Json.ObservableSupport), which the Newtonsoft.Json package doesn't have. The in-src
// fragment src/Newtonsoft/Json/ObservableSupport/ObservableTypes.cs declares the handlers that take
// them; these are only the types it lacks.
using System;
using System.Collections;

namespace Newtonsoft.Json.ObservableSupport
{
    public class AddingNewEventArgs : EventArgs
    {
        public AddingNewEventArgs()
        {
        }

        public AddingNewEventArgs(object newObject)
        {
            NewObject = newObject;
        }

        public object NewObject { get; set; }
    }

    public class NotifyCollectionChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedEventArgs(IList newItems, IList oldItems, int newStartingIndex, int oldStartingIndex)
        {
            NewItems = newItems;
            OldItems = oldItems;
            NewStartingIndex = newStartingIndex;
            OldStartingIndex = oldStartingIndex;
        }

        public IList NewItems { get; }
        public IList OldItems { get; }
        public int NewStartingIndex { get; }
        public int OldStartingIndex { get; }
    }

    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public virtual string PropertyName { get; }
    }
}
