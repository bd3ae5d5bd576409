using System;
using UnityEngine;

/// <summary>
/// Reads a Google Play receipt in Unity IAP's form: its Payload holds the purchase json and its
/// signature, and the json holds the productId. A null or empty receipt leaves productId empty.
/// </summary>
public class GooglePurchaseData
{
    public GooglePurchaseJson json = new GooglePurchaseJson();

    public GooglePurchaseData(string receipt)
    {
        if (string.IsNullOrEmpty(receipt))
        {
            return;
        }

        GooglePurchasePayload payload = JsonUtility.FromJson<GooglePurchasePayload>(JsonUtility.FromJson<GooglePurchaseReceipt>(receipt).Payload);
        json = JsonUtility.FromJson<GooglePurchaseJson>(payload.json);
    }

    [Serializable]
    public class GooglePurchaseReceipt
    {
        public string Payload;
    }

    [Serializable]
    public class GooglePurchasePayload
    {
        public string json;
    }

    [Serializable]
    public class GooglePurchaseJson
    {
        public string productId = string.Empty;
    }
}
