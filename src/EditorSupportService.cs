/*
 * Implements the support service by only writing a log line for each call to the Unity console, so
 * initializing and opening the inbox, request form or FAQ show nothing.
 */
using UnityEngine;

public class EditorSupportService : ISupportService {

	public EditorSupportService() {
	}
	
	public void Initialize() {
		Debug.Log("EditorSupportService - Initialize");
	}

	public void ShowInbox() {
		Debug.Log("EditorSupportService - ShowInbox");
	}

	public void ShowRequestCreation() {
		Debug.Log("EditorSupportService - ShowRequestCreation");
	}

	public void ShowFAQ() {
		Debug.Log("EditorSupportService - ShowFAQ");
	}
} // class EditorSupportService
