// Stand-in for the Google billing plug-in (GoogleIAB, GoogleIABEventListener, GooglePurchase,
// GoogleSkuInfo): no store is reached and nothing is paid. A purchase fails as unpaid unless a test
// has put one in with GoogleIAB.addPurchase; prices are those given to GoogleIAB.addSkuInfo. The
// answers come on the next frame of a GoogleIABEventListener, as the game sets its callbacks after
// each call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
    public string productId;
    public string originalJson;
    public string signature;
}

public class GoogleSkuInfo
{
    public string productId;
    public string price;
}

public static class GoogleIAB
{
    private static readonly List<GooglePurchase> s_purchases = new List<GooglePurchase>();
    private static readonly List<GooglePurchase> s_delivered = new List<GooglePurchase>();
    private static readonly List<GoogleSkuInfo> s_skuInfos = new List<GoogleSkuInfo>();
    private static readonly Queue<Action> s_answers = new Queue<Action>();

    /// <summary>For tests only: a purchase that the store holds as paid.</summary>
    public static void addPurchase(GooglePurchase purchase)
    {
        s_purchases.Add(purchase);
    }

    /// <summary>A product with its price, as the store lists it.</summary>
    public static void addSkuInfo(GoogleSkuInfo skuInfo)
    {
        s_skuInfos.Add(skuInfo);
    }

    /// <summary>Billing is supported once a public key is given.</summary>
    public static void init(string publicKey)
    {
        if (string.IsNullOrEmpty(publicKey))
            Answer(() => Raise(GoogleIABEventListener.OnBillingNotSupported, "No public key"));
        else
            Answer(() => { if (GoogleIABEventListener.OnBillingSupported != null) GoogleIABEventListener.OnBillingSupported(); });
    }

    /// <summary>Answers the held purchases and prices of the products asked for.</summary>
    public static void queryInventory(string[] skus)
    {
        var purchases = s_purchases.FindAll(p => Array.IndexOf(skus, p.productId) >= 0);
        var skuInfos = s_skuInfos.FindAll(s => Array.IndexOf(skus, s.productId) >= 0);
        Answer(() =>
        {
            if (GoogleIABEventListener.OnQueryInventorySucceeded != null)
                GoogleIABEventListener.OnQueryInventorySucceeded(purchases, skuInfos);
        });
    }

    /// <summary>Succeeds only with a paid purchase of the product that was not handed out yet.</summary>
    public static void purchaseProduct(string sku)
    {
        GooglePurchase purchase = s_purchases.Find(p => p.productId == sku && !s_delivered.Contains(p));
        if (purchase == null)
        {
            string unpaid = string.Format("Purchase of {0} is not paid", sku);
            Debug.Log("GoogleIAB: " + unpaid);
            Answer(() => Raise(GoogleIABEventListener.OnPurchaseFailed, unpaid));
            return;
        }
        s_delivered.Add(purchase);
        Answer(() => Raise(GoogleIABEventListener.OnPurchaseSucceeded, purchase));
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase purchase = s_purchases.Find(p => p.productId == sku);
        if (purchase == null)
        {
            Answer(() => Raise(GoogleIABEventListener.OnConsumeFailed, string.Format("{0} is not owned", sku)));
            return;
        }
        s_purchases.Remove(purchase);
        s_delivered.Remove(purchase);
        Answer(() => Raise(GoogleIABEventListener.OnConsumeSucceeded, purchase));
    }

    public static void consumeProducts(string[] skus)
    {
        foreach (string sku in skus)
            consumeProduct(sku);
    }

    /// <summary>Hands the answers waiting since the last frame to the listener's callbacks.</summary>
    internal static void DeliverAnswers()
    {
        int count = s_answers.Count;
        for (int i = 0; i < count; i++)
            s_answers.Dequeue()();
    }

    private static void Answer(Action answer)
    {
        s_answers.Enqueue(answer);
    }

    private static void Raise<T>(Action<T> callback, T value)
    {
        if (callback != null)
            callback(value);
    }
}

/// <summary>Calls the game's callbacks with the billing answers, one frame after each call.</summary>
public class GoogleIABEventListener : MonoBehaviour
{
    public static Action OnBillingSupported;
    public static Action<string> OnBillingNotSupported;
    public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> OnQueryInventorySucceeded;
    public static Action<string> OnQueryInventoryFailed;
    public static Action<GooglePurchase> OnPurchaseSucceeded;
    public static Action<string> OnPurchaseFailed;
    public static Action<GooglePurchase> OnConsumeSucceeded;
    public static Action<string> OnConsumeFailed;

    private void Update()
    {
        GoogleIAB.DeliverAnswers();
    }
}
