// Stand-in for the GameSparks SDK's core (GameSparks.Core: GS, GSTypedRequest, GSTypedResponse), a
// game's server, which is not rebuilt: it serves no game data, keeps no scores and finds no
// opponents, but answers as a reachable server with no other players. GS.Available is true once a
// login (device or Facebook) has answered. Device authentication answers one user id per device
// and the display name last set for it (by this request or ChangeUserDetailsRequest, which answers
// success), both kept across starts in GameSparksDevice.json beside the save
// (Application.persistentDataPath).
// FacebookConnectRequest answers the same once the Facebook stand-in let a login through (the
// request carries that login's access token; a device with no name takes the Facebook user's), and
// an error with any other token. The player's last cloud save is kept in GameSparksCloud.json
// beside the save, with the device's user id and name: SET_SAVE stores it (attribute "SAVE") and
// answers empty script data; GET_SAVE_METADATA answers its "Metadata" as scriptData "metadata"
// (none before the first save); GET_SAVE answers it as scriptData "save" (an error before then).
// Log events: GET_SERVER_TIME answers this machine's time (scriptData "time", ISO 8601 UTC);
// FIND_COMPETITIVE_RUN answers no run data (a solo match); SUBMIT_SCORE answers percentage "0" (the
// only player tops the board); the other submissions, GET_RANK_INFO and GET_COMPETITIVE_RANK answer
// empty script data (no rank), REDEEM_GIFTS too (no gifts). AroundMeLeaderboardRequest answers the
// error NO_ENTRY (the player has no rank) with entryCount 0, LeaderboardDataRequest a list with no
// entries. Anything else answers an error (error "timeout"), as an unreachable server would.
// Requests sent are kept in GS.SentRequests (as JSON) and logged.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameSparks.Core
{
    public static class GS
    {
        const string DeviceFile = "GameSparksDevice.json";
        const string CloudFile = "GameSparksCloud.json";
        static readonly List<string> sent = new List<string>();

        /// <summary>Whether the SDK holds a connection to a server: once a login answered.</summary>
        public static bool Available { get; private set; }

        /// <summary>True after a device login or Facebook connection answered, until Reset.</summary>
        public static bool Authenticated { get; private set; }

        /// <summary>The requests sent so far, as the JSON the SDK would send.</summary>
        public static IReadOnlyList<string> SentRequests => sent;

        public static void Reset()
        {
            Authenticated = false;
        }

        internal static GSData Answer(GSRequestData request)
        {
            sent.Add(request.JSON);
            UnityEngine.Debug.Log("GameSparks: " + request.JSON);
            var kind = request.GetString("@class");
            var answer = new Dictionary<string, object> { ["@class"] = kind == null ? null : kind.Replace("Request", "Response") };
            string folder = UnityEngine.Application.persistentDataPath;
            string path = Path.Combine(folder, DeviceFile);
            var device = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            string cloudPath = Path.Combine(folder, CloudFile);
            // The stored cloud save, read only by the requests that answer it.
            GSData Cloud() => new GSData(GSData.Parse(File.ReadAllText(cloudPath))).GetGSData("save");
            switch (kind == ".LogEventRequest" ? request.GetString("eventKey") : kind)
            {
                case ".FacebookConnectRequest":
                    // Only the access token of a login that the Facebook stand-in let through.
                    var token = Facebook.Unity.AccessToken.CurrentAccessToken;
                    if (token == null || request.GetString("accessToken") != token.TokenString)
                        break;
                    // A Facebook account always has a name: the player without one takes it.
                    if (!device.ContainsKey("displayName"))
                        device["displayName"] = Facebook.Unity.FB.StandInUserName;
                    goto case ".DeviceAuthenticationRequest";
                case ".DeviceAuthenticationRequest":
                    if (!device.ContainsKey("userId"))
                        device["userId"] = Guid.NewGuid().ToString("N").Substring(0, 24);
                    if (!string.IsNullOrEmpty(request.GetString("displayName")))
                        device["displayName"] = request.GetString("displayName");
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(path, JsonConvert.SerializeObject(device));
                    Authenticated = Available = true;
                    answer["userId"] = device["userId"];
                    answer["displayName"] = device.TryGetValue("displayName", out var name) ? name : null;
                    answer["newPlayer"] = false;
                    return new GSData(answer);
                case ".ChangeUserDetailsRequest":
                    device["displayName"] = request.GetString("displayName");
                    File.WriteAllText(path, JsonConvert.SerializeObject(device));
                    return new GSData(answer);
                case "GET_SERVER_TIME":
                    answer["scriptData"] = new GSData(new Dictionary<string, object> { ["time"] = DateTime.UtcNow.ToString("o") });
                    return new GSData(answer);
                case "SUBMIT_SCORE":
                    answer["scriptData"] = new GSData(new Dictionary<string, object> { ["percentage"] = "0" });
                    return new GSData(answer);
                case "FIND_COMPETITIVE_RUN":
                case "SUBMIT_COMPETITIVE_RUN":
                case "SUBMIT_SCORE_DAILY":
                case "GET_RANK_INFO":
                case "GET_COMPETITIVE_RANK":
                case "REDEEM_GIFTS":
                    answer["scriptData"] = new GSData();
                    return new GSData(answer);
                case "SET_SAVE":
                    var stored = new Dictionary<string, object> { ["userId"] = device.GetValueOrDefault("userId"), ["displayName"] = device.GetValueOrDefault("displayName"), ["save"] = request.GetGSData("SAVE") };
                    File.WriteAllText(cloudPath, new GSData(stored).JSON);
                    answer["scriptData"] = new GSData();
                    return new GSData(answer);
                case "GET_SAVE_METADATA":
                    answer["scriptData"] = new GSData(File.Exists(cloudPath) ? new Dictionary<string, object> { ["metadata"] = Cloud().GetGSData("Metadata") } : new Dictionary<string, object>());
                    return new GSData(answer);
                case "GET_SAVE" when File.Exists(cloudPath):
                    answer["scriptData"] = new GSData(new Dictionary<string, object> { ["save"] = Cloud() });
                    return new GSData(answer);
                case ".AroundMeLeaderboardRequest":
                    answer["error"] = new GSData(new Dictionary<string, object> { ["leaderboardShortCode"] = "NO_ENTRY" });
                    answer["scriptData"] = new GSData(new Dictionary<string, object> { ["entryCount"] = 0L });
                    return new GSData(answer);
                case ".LeaderboardDataRequest":
                    answer["data"] = new List<object>();
                    return new GSData(answer);
            }
            answer["error"] = new GSData(new Dictionary<string, object> { ["error"] = "timeout" });
            return new GSData(answer);
        }
    }

    public abstract class GSTypedResponse
    {
        protected readonly GSData response;

        protected GSTypedResponse(GSData response)
        {
            this.response = response;
        }

        public GSData BaseData => response;
        public string JSONString => response.JSON;
        public GSData Errors => response.GetGSData("error");
        public bool HasErrors => Errors != null;
        public GSData ScriptData => response.GetGSData("scriptData");
    }

    public abstract class GSTypedRequest<T, R> where T : GSTypedRequest<T, R> where R : GSTypedResponse
    {
        protected readonly GSRequestData request = new GSRequestData();
        readonly Func<GSData, R> makeResponse;
        long maxResponseTimeInMillis;

        protected GSTypedRequest(string requestClass, Func<GSData, R> makeResponse)
        {
            request.Add("@class", requestClass);
            this.makeResponse = makeResponse;
        }

        public T SetScriptData(GSRequestData scriptData)
        {
            request.Add("scriptData", scriptData);
            return (T)this;
        }

        public T SetMaxResponseTimeInMillis(long millis)
        {
            maxResponseTimeInMillis = millis;
            return (T)this;
        }

        public void Send(Action<R> callback)
        {
            var answer = makeResponse(GS.Answer(request));
            callback?.Invoke(answer);
        }

        public void Send(Action<R> callback, long timeoutMillis)
        {
            SetMaxResponseTimeInMillis(timeoutMillis);
            Send(callback);
        }
    }
}
