/// <summary>
/// A/B test variants of the shop layout, read by ShopScreen when it builds its pages.
/// </summary>
public interface IABTestingService
{
  void Initialize();

  bool IsShopSubscriptionOnFirstPage { get; }
  bool IsShopCoinsOrderDecending { get; }
}
