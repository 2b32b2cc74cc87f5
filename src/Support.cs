/*
 * Holds the app-wide support service. Service stays null until Initialize creates and initializes
 * the Zendesk-backed service.
 */
using UnityEngine;

public static class Support {
	public static ISupportService Service { get; private set; }
	public static void Initialize() {
	    Service = new ZendeskSupportService();
	    Service.Initialize();
	}
} // class Support
