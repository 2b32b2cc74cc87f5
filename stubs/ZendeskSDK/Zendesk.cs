// Stand-in for the Zendesk support SDK (ZendeskSDK): the help center and request screens. Calls are
// accepted and logged; no screen opens and nothing is sent.
using UnityEngine;

namespace ZendeskSDK
{
    public static class ZDKConfig
    {
        public static void Initialize(GameObject gameObject, string zendeskUrl, string applicationId, string oauthClientId)
        {
            Debug.Log("Zendesk: initialized for " + zendeskUrl);
        }

        public static void AuthenticateAnonymousIdentity()
        {
            Debug.Log("Zendesk: anonymous identity");
        }

        public static void CallbackResponse(string results)
        {
            Debug.Log("Zendesk: callback " + results);
        }
    }

    public class ZDKRequestCreationConfig
    {
        public string AdditionalRequestInfo { get; set; }
    }

    public static class ZDKRequests
    {
        public static void ShowRequestList()
        {
            Debug.Log("Zendesk: request list");
        }

        public static void ShowRequestCreationWithConfig(ZDKRequestCreationConfig config)
        {
            Debug.Log("Zendesk: new request (" + config?.AdditionalRequestInfo + ")");
        }
    }

    public static class ZDKHelpCenter
    {
        public static void ShowHelpCenter()
        {
            Debug.Log("Zendesk: help center");
        }
    }
}
