/*
 * Observable-collection contracts: collection-changed and property-changing events, their handler
 * delegates, and the five collection change actions valued 0 to 4.
 */
namespace Newtonsoft.Json.ObservableSupport
{
  /// <summary>
  /// This handler and the others here follow the (object sender, args) event pattern.
  /// </summary>
  public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);

  public interface INotifyCollectionChanged
  {
    event NotifyCollectionChangedEventHandler CollectionChanged;
  }

  public interface INotifyPropertyChanging
  {
    event PropertyChangingEventHandler PropertyChanging;
  }

  public enum NotifyCollectionChangedAction
  {
    Add = 0,
    Remove = 1,
    Replace = 2,
    Move = 3,
    Reset = 4
  }

  public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);

  public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
