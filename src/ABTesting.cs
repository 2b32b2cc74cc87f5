/*
 * Picks an A/B-testing backend once at startup and exposes it through the static Service property.
 * Editor runs get a backend whose two shop flags are hard-coded to true. Other runs get one that
 * sends a "gameLoaded" engagement request and reads the flags from the response parameters.
 * Initialize must run before Service is read, because Service stays null until then.
 */
using UnityEngine;

public static class ABTesting
{
    public static IABTestingService Service { get; private set; }

    public static void Initialize()
    {
        if (Application.isEditor)
        {
            Service = new EditorABTestingService();
        }
        else
        {
            Service = new DeltaDNAABTestingService();
        }

        // Runs after the assignment so whichever backend was chosen does its own setup; the editor
        // backend does nothing here.
        Service.Initialize();
    }
}

public class DeltaDNAABTestingService : IABTestingService
{
    public void Initialize()
    {
        DeltaDNA.Engagement gameLoaded = new DeltaDNA.Engagement("gameLoaded");
        // The response arrives asynchronously, so both flags read false until the callback below
        // has run.
        DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance.RequestEngagement(
                gameLoaded,
                response => {
                    var parameters = response["parameters"] as System.Collections.Generic.Dictionary<string, object>;

                    IsShopSubscriptionOnFirstPage = GetBoolean(parameters, "showSubscriptionOnFirstPage", false);
                    IsShopCoinsOrderDecending = GetBoolean(parameters, "showCoinsOrderDecending", false);
                });
    }

    public bool IsShopSubscriptionOnFirstPage { get; private set; }
    public bool IsShopCoinsOrderDecending { get; private set; }

    private string GetString(System.Collections.Generic.Dictionary<string, object> parameters, string key, string defaultValue)
    {
        if (parameters.ContainsKey(key))
        {
            Debug.Log("DeltaDNAABTestingService: Key \"" + key + "\" is set to " + parameters[key]);
            return System.Convert.ToString(parameters[key]);
        }

        Debug.Log("DeltaDNAABTestingService: Parameters did not contain key:" + key);
        return defaultValue;
    }

    private bool GetBoolean(System.Collections.Generic.Dictionary<string, object> parameters, string key, bool defaultValue)
    {
        if (parameters.ContainsKey(key))
        {
            Debug.Log("DeltaDNAABTestingService: Key \"" + key + "\" is set to " + parameters[key]);
            // Convert.ToBoolean accepts a boolean or a string such as "true"; a missing key
            // returns defaultValue instead.
            return System.Convert.ToBoolean(parameters[key]);
        }

        Debug.Log("DeltaDNAABTestingService: Parameters did not contain key:" + key);
        return defaultValue;
    }
}

public class EditorABTestingService : IABTestingService
{
    public void Initialize()
    {}

    public bool IsShopSubscriptionOnFirstPage { get { return true; } }
    public bool IsShopCoinsOrderDecending { get { return true; } }
}
