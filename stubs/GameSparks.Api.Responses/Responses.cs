// Stand-in for the GameSparks SDK's responses (GameSparks.Api.Responses): typed views over the
// answer's GSData (Errors, ScriptData, the user of an authentication, leaderboard entries).
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data)
        {
        }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data)
        {
        }

        public string UserId => response.GetString("userId");
        public string DisplayName => response.GetString("displayName");
        public bool? NewPlayer => response.GetBoolean("newPlayer");
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        public ChangeUserDetailsResponse(GSData data) : base(data)
        {
        }
    }

    /// <summary>One leaderboard row: the player, the rank and the values the game posted.</summary>
    public class LeaderboardRow
    {
        readonly GSData row;

        public LeaderboardRow(GSData row)
        {
            this.row = row;
        }

        public string UserId => row.GetString("userId");
        public string UserName => row.GetString("userName");
        public long? Rank => row.GetLong("rank");
        public long? GetNumberValue(string name) => row.GetLong(name);

        internal static IEnumerable<T> List<T>(GSData response, string key, System.Func<GSData, T> make)
        {
            return (response.GetGSDataList(key) ?? new List<GSData>()).Select(make).ToList();
        }
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public AroundMeLeaderboardResponse(GSData data) : base(data)
        {
        }

        public IEnumerable<_LeaderboardData> Data => LeaderboardRow.List(response, "data", d => new _LeaderboardData(d));
        public IEnumerable<_LeaderboardData> First => LeaderboardRow.List(response, "first", d => new _LeaderboardData(d));

        public class _LeaderboardData : LeaderboardRow
        {
            public _LeaderboardData(GSData row) : base(row)
            {
            }
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData data) : base(data)
        {
        }

        public IEnumerable<_LeaderboardData> Data => LeaderboardRow.List(response, "data", d => new _LeaderboardData(d));

        public class _LeaderboardData : LeaderboardRow
        {
            public _LeaderboardData(GSData row) : base(row)
            {
            }
        }
    }
}
