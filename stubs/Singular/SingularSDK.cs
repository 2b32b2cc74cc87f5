// Stand-in for the Singular attribution SDK (SingularSDK, SingularLinkParams). Calls are accepted
// and logged; nothing is sent. The link handler interfaces are in src (SingularLinkHandlers.cs).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class SingularSDK : MonoBehaviour
{
    public static void InAppPurchase(Product product, Dictionary<string, object> attributes = null, bool isRestored = false)
    {
        Debug.Log("Singular: in-app purchase of " + (product == null ? "null" : product.definition.id) + (isRestored ? " (restored)" : ""));
    }
}

public class SingularLinkParams
{
    public string Deeplink { get; set; }
    public string Passthrough { get; set; }
    public bool IsDeferred { get; set; }
}
