/// <summary>
/// Callback contracts for deferred deep links given as strings and for resolved link parameters.
/// </summary>
public interface SingularDeferredDeepLinkHandler
{
  void OnDeferredDeepLink(string deepLink);
}

public interface SingularLinkHandler
{
  void OnSingularLinkResolved(SingularLinkParams linkParams);
}
