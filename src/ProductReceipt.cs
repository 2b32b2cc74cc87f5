using System;
using UnityEngine;

/// <summary>
/// Represents the structure of a google play/appstore product purchase receipt.
/// </summary>
[Serializable]
public class ProductReceipt
{
    public string Store;
    public string TransactionID;
    public string Payload;

    public ReceiptPayloadAndroid PayloadAndroid { get; private set; }

    /// <summary>
    /// Creates a product receipt instance from string JSON. 
    /// </summary>
    public static ProductReceipt Create(string jsonReceipt)
    {
        ProductReceipt receipt = JsonUtility.FromJson<ProductReceipt>(jsonReceipt);
        // Payload is itself JSON held in a string, so it is parsed in a second pass; a null
        // receipt from bad JSON throws here.
        receipt.PayloadAndroid = JsonUtility.FromJson<ReceiptPayloadAndroid>(receipt.Payload);

        return receipt;
    }

    [Serializable]
    public struct ReceiptPayloadAndroid
    {
        public string json;
        public string signature;
    }
}
