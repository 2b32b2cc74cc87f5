/// <summary>
/// Marks a component whose own animation other code must wait for. It has no members: it is only
/// the key under which AnimatedWidget.AddAnimating and RemoveAnimating register the component.
/// </summary>
public interface IAnimatingWidget
{
}
