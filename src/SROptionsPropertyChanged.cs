/// <summary>
/// Change-notification delegate that carries the sender and the changed property's name.
/// </summary>
public delegate void SROptionsPropertyChanged(object sender, string propertyName);
