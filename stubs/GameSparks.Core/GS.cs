// Stand-in for the GameSparks SDK's core (GameSparks.Core: GS, GSTypedRequest, GSTypedResponse), a
// game's server, which is not rebuilt and serves no game data. No server is reachable: GS.Available
// stays false. Device authentication answers, through its callback, with a user id made on this
// machine; every other request answers with an error response (HasErrors, error "timeout"), as an
// unreachable server would. Requests sent are kept in GS.SentRequests (as JSON) and logged.
using System;
using System.Collections.Generic;

namespace GameSparks.Core
{
    public static class GS
    {
        static string deviceUserId;
        static string deviceDisplayName;
        static readonly List<string> sent = new List<string>();

        /// <summary>Whether the SDK holds a connection to a server: never, here.</summary>
        public static bool Available => false;

        /// <summary>True after a device authentication answered, until Reset.</summary>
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
            if (kind == ".DeviceAuthenticationRequest")
            {
                // The player of this device is made here, once per run.
                if (deviceUserId == null)
                    deviceUserId = Guid.NewGuid().ToString("N").Substring(0, 24);
                var name = request.GetString("displayName");
                if (!string.IsNullOrEmpty(name))
                    deviceDisplayName = name;
                Authenticated = true;
                return new GSData(new Dictionary<string, object>
                {
                    ["@class"] = ".AuthenticationResponse",
                    ["userId"] = deviceUserId,
                    ["displayName"] = deviceDisplayName,
                    ["newPlayer"] = false
                });
            }
            return new GSData(new Dictionary<string, object>
            {
                ["@class"] = kind == null ? null : kind.Replace("Request", "Response"),
                ["error"] = new GSData(new Dictionary<string, object> { ["error"] = "timeout" })
            });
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
