// Stand-in for the GameSparks SDK's requests (GameSparks.Api.Requests). Each builds the request's
// JSON; Send hands it to the GS stand-in, which answers through the callback (see GS.cs).
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base(".LogEventRequest", r => new LogEventResponse(r))
        {
        }

        public LogEventRequest SetEventKey(string eventKey)
        {
            request.Add("eventKey", eventKey);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, string value)
        {
            request.Add(key, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, long value)
        {
            request.Add(key, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, GSData value)
        {
            request.Add(key, value);
            return this;
        }
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest", r => new AuthenticationResponse(r))
        {
            request.Add("deviceOS", "ANDROID");
        }

        public DeviceAuthenticationRequest SetDisplayName(string displayName)
        {
            request.Add("displayName", displayName);
            return this;
        }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base(".ChangeUserDetailsRequest", r => new ChangeUserDetailsResponse(r))
        {
        }

        public ChangeUserDetailsRequest SetDisplayName(string displayName)
        {
            request.Add("displayName", displayName);
            return this;
        }
    }

    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base(".FacebookConnectRequest", r => new AuthenticationResponse(r))
        {
        }

        public FacebookConnectRequest SetAccessToken(string accessToken)
        {
            request.Add("accessToken", accessToken);
            return this;
        }

        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLinkToCurrentPlayer)
        {
            request.Add("doNotLinkToCurrentPlayer", doNotLinkToCurrentPlayer);
            return this;
        }

        public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible)
        {
            request.Add("switchIfPossible", switchIfPossible);
            return this;
        }
    }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest() : base(".AroundMeLeaderboardRequest", r => new AroundMeLeaderboardResponse(r))
        {
        }

        public AroundMeLeaderboardRequest SetEntryCount(long entryCount)
        {
            request.Add("entryCount", entryCount);
            return this;
        }

        public AroundMeLeaderboardRequest SetIncludeFirst(long includeFirst)
        {
            request.Add("includeFirst", includeFirst);
            return this;
        }

        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string leaderboardShortCode)
        {
            request.Add("leaderboardShortCode", leaderboardShortCode);
            return this;
        }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base(".LeaderboardDataRequest", r => new LeaderboardDataResponse(r))
        {
        }

        public LeaderboardDataRequest SetEntryCount(long entryCount)
        {
            request.Add("entryCount", entryCount);
            return this;
        }

        public LeaderboardDataRequest SetLeaderboardShortCode(string leaderboardShortCode)
        {
            request.Add("leaderboardShortCode", leaderboardShortCode);
            return this;
        }
    }
}
