/*
 * Timer contract that extends IGameSparksTimer with an Update method taking a tick count as a
 * long.
 */
namespace GameSparks.Platforms
{
  public interface IControlledTimer : IGameSparksTimer
  {
    void Update(long ticks);
  }
}
