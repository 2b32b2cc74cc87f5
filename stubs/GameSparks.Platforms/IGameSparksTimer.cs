// Stand-in for the GameSparks SDK's timer interface (GameSparks.Platforms), which the in-src
// fragment src/GameSparks/Platforms/IControlledTimer.cs extends. The SDK's timers are not rebuilt.
namespace GameSparks.Platforms
{
    public interface IGameSparksTimer
    {
    }
}
