// Stand-in for the DeltaDNA analytics SDK (DDNA, Singleton<T>, GameEvent, Product, Transaction,
// Engagement, Configuration, Logger), an analytics service, which is not rebuilt. Nothing is sent:
// recorded events are kept in memory (DDNA.Instance.RecordedEvents) and written to the log.
// RequestEngagement answers with no parameters, so the game's A/B test defaults hold.
// EngageResponse is not here: src/DeltaDNA/EngageResponse.cs holds it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace DeltaDNA
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }

    public static class Logger
    {
        public enum Level
        {
            DEBUG,
            INFO,
            WARNING,
            ERROR
        }
    }

    /// <summary>Read from the XML resource with XmlSerializer, so it keeps public fields.</summary>
    public class Configuration
    {
        public string environmentKeyDev = "";
        public string environmentKeyLive = "";
        public int environmentKey;
        public string collectURL = "";
        public string engageURL = "";
        public string clientVersion = "";
        public bool useApplicationVersion;
    }

    public class Engagement
    {
        public Engagement(string decisionPoint)
        {
            DecisionPoint = decisionPoint;
        }

        public string DecisionPoint { get; }
    }

    public class DDNA : Singleton<DDNA>
    {
        static readonly string userId = Guid.NewGuid().ToString();
        readonly List<KeyValuePair<string, Dictionary<string, object>>> recorded = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public string UserID => userId;
        public string ClientVersion { get; set; }
        public bool HasStarted { get; private set; }
        public Logger.Level LoggingLevel { get; private set; } = Logger.Level.WARNING;

        /// <summary>The events recorded so far: name and parameters.</summary>
        public IReadOnlyList<KeyValuePair<string, Dictionary<string, object>>> RecordedEvents => recorded;

        /// <summary>
        /// The level is only stored here: the Debug.Log lines in StartSDK and RecordEvent are
        /// written at every level, whereas the SDK's own logging follows this level.
        /// </summary>
        public void SetLoggingLevel(Logger.Level level)
        {
            LoggingLevel = level;
        }

        /// <summary>
        /// config and userID are ignored, and UserID stays the GUID made once per run, whereas the
        /// SDK starts with the user ID it is given.
        /// </summary>
        public void StartSDK(Configuration config, string userID)
        {
            HasStarted = true;
            Debug.Log("DeltaDNA: started (nothing is sent from this machine)");
        }

        public DDNA RecordEvent<T>(T gameEvent) where T : GameEvent<T>
        {
            var parameters = gameEvent.parameters.AsDictionary();
            recorded.Add(new KeyValuePair<string, Dictionary<string, object>>(gameEvent.Name, parameters));
            Debug.Log("DeltaDNA event " + gameEvent.Name + ": " + MiniJSON.Json.Serialize(parameters));
            return this;
        }

        /// <summary>No Engage service answers, so the response has no parameters.</summary>
        public DDNA RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> callback)
        {
            // The callback runs at once, before RequestEngagement returns, whereas the SDK calls
            // back only after its Engage request completes.
            callback?.Invoke(new Dictionary<string, object> { ["parameters"] = new Dictionary<string, object>() });
            return this;
        }
    }

    public class Params
    {
        protected readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return values.ToDictionary(p => p.Key, p => p.Value is Params inner ? inner.AsDictionary() : p.Value);
        }
    }

    public class GameEvent<T> where T : GameEvent<T>
    {
        public GameEvent(string name)
        {
            Name = name;
            parameters = new Params();
        }

        public string Name { get; }
        public Params parameters { get; }

        public T AddParam(string key, object value)
        {
            parameters.AddParam(key, value);
            return (T)this;
        }
    }

    public class GameEvent : GameEvent<GameEvent>
    {
        public GameEvent(string name) : base(name)
        {
        }
    }

    public class Product<T> : Params where T : Product<T>
    {
        static readonly string[] noMinorUnit = { "BIF", "CLP", "DJF", "GNF", "ISK", "JPY", "KMF", "KRW", "PYG", "RWF", "UGX", "VND", "VUV", "XAF", "XOF", "XPF" };
        static readonly string[] threeMinorUnits = { "BHD", "IQD", "JOD", "KWD", "LYD", "OMR", "TND" };

        public T SetRealCurrency(string type, int amount)
        {
            AddParam("realCurrency", new Dictionary<string, object> { ["realCurrencyType"] = type, ["realCurrencyAmount"] = amount });
            return (T)this;
        }

        public T AddVirtualCurrency(string name, string type, int amount)
        {
            List("virtualCurrencies").Add(new Dictionary<string, object>
            {
                ["virtualCurrency"] = new Dictionary<string, object> { ["virtualCurrencyName"] = name, ["virtualCurrencyType"] = type, ["virtualCurrencyAmount"] = amount }
            });
            return (T)this;
        }

        public T AddItem(string name, string type, int amount)
        {
            List("items").Add(new Dictionary<string, object>
            {
                ["item"] = new Dictionary<string, object> { ["itemName"] = name, ["itemType"] = type, ["itemAmount"] = amount }
            });
            return (T)this;
        }

        List<object> List(string key)
        {
            if (!values.TryGetValue(key, out var list))
                values[key] = list = new List<object>();
            return (List<object>)list;
        }

        /// <summary>The amount in the currency's minor units (ISO 4217); 0 for a code that is not a currency.</summary>
        public static int ConvertCurrency(string code, decimal value)
        {
            if (code == null || code.Length != 3 || !code.All(c => c >= 'A' && c <= 'Z'))
            {
                Debug.LogWarning("DeltaDNA: unknown currency code '" + code + "'");
                return 0;
            }
            int exponent = noMinorUnit.Contains(code) ? 0 : threeMinorUnits.Contains(code) ? 3 : 2;
            return decimal.ToInt32(decimal.Truncate(value * (decimal)Math.Pow(10, exponent)));
        }
    }

    public class Product : Product<Product>
    {
    }

    public class Transaction<T> : GameEvent<T> where T : Transaction<T>
    {
        public Transaction(string name, string type, Params productsReceived, Params productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }

        public T SetTransactionId(string transactionId) => AddParam("transactionID", transactionId);
        public T SetServer(string server) => AddParam("transactionServer", server);
        public T SetReceipt(string receipt) => AddParam("transactionReceipt", receipt);
        public T SetReceiptSignature(string signature) => AddParam("transactionReceiptSignature", signature);
    }

    public class Transaction : Transaction<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent)
            : base(name, type, productsReceived, productsSpent)
        {
        }
    }
}
