/*
 * Sends the REDEEM_GIFTS log event to GameSparks and redeems each gift in the reply. When the
 * reply has errors or no script data, it only logs.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UnityEngine;

public static class Gifts
{
	public static void RedeemGifts()
	{
		var settings = new LogEventRequest().SetEventKey("REDEEM_GIFTS");
		settings.Send((response) => {
			if(response.HasErrors)
			{
				Debug.Log("Gifts: Redeeming gifts returned errors: " + response.Errors);
				return;
			}
			if(response.ScriptData == null)
			{
				Debug.Log("Gifts: No gifts were presented. Unfortunately.");
				return;
			}
			if(response.ScriptData.ContainsKey("gifts"))
			{
				// The gifts entry is turned back into JSON so JsonUtility can map it onto
				// GiftCollection.
				var collection =response.ScriptData.GetGSData("gifts").JSON;
				var giftCollection = JsonUtility.FromJson<GiftCollection>(collection);
				foreach (var gift in giftCollection.gifts)
				{
					gift.Redeem();
				} 
			}
		});
	}
}
