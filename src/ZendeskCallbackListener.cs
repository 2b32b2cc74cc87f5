/*
 * MonoBehaviour that passes each string received by OnZendeskCallback to the Callback delegate, or
 * drops it when no delegate is set.
 */
using UnityEngine;

public class ZendeskCallbackListener : MonoBehaviour {

    public System.Action<string> Callback;       

	void OnZendeskCallback(string results) {
        if (Callback != null)
        {
            Callback(results);
        }
	}
} // class ZendeskCallbackListener
