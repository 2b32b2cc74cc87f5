using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Represents a vernacular class for all app transactions that may occur within the game.
/// </summary>
public class Transaction
{
    public readonly int SpentCoins;

    /// <summary>
    /// Writable after construction, unlike SpentCoins, so rewards can be adjusted before Process.
    /// </summary>
    public int ReceivedCoins;

    public readonly TransactionName Name;

    private readonly List<TransactionItem> receivedItems = new List<TransactionItem>();

    public Transaction(TransactionName name)
    {
        Name = name;
    }

    /// <summary>
    /// Spent and received amounts are applied only by Process, not here.
    /// </summary>
    public Transaction(TransactionName name, int spentCoins, int receivedCoins = 0) : this(name)
    {
        SpentCoins = spentCoins;
        ReceivedCoins = receivedCoins;
    }

    /// <summary>
    /// Gets the purchased product.
    /// </summary>
    public Product PurchasedProduct { get; private set; }

    /// <summary>
    /// Gets the receipt of a purchased product.
    /// </summary>
    public ProductReceipt PurchasedProductReceipt { get; private set; }

    /// <summary>
    /// Gets all items received during this transaction.
    /// </summary>
    public IEnumerable<TransactionItem> ReceivedItems
    {
        get => receivedItems;
    }

    /// <summary>
    /// Adds the specified amount of items to the received list.
    /// </summary>
    public void AddReceivedItem(ItemType itemType, IConvertible itemName, int itemCount = 1)
    {
        TransactionItem item = new TransactionItem(itemType, itemName, itemCount);
        receivedItems.Add(item);
    }

    /// <summary>
    /// Adds the specified purchased product.
    /// </summary>
    public void AddPurchasedProduct(Product purchasedProduct)
    {
        PurchasedProduct = purchasedProduct;
        if (purchasedProduct != null)
        {
            if (purchasedProduct.hasReceipt)
            {
                // The receipt is parsed only when the store reports one; otherwise it stays null.
                PurchasedProductReceipt = ProductReceipt.Create(purchasedProduct.receipt);
            }
        }
    }

    /// <summary>
    /// Processes the transaction by subtracting and gaining coins and creating an analytics event.
    /// </summary>
    public void Process(TransactionType type)
    {
        // INTENT only records analytics; every other type changes the coin balance and saves.
        if (type != TransactionType.INTENT)
        {
            // Spent coins are subtracted before received coins are added; the balance is not
            // checked against going negative.
            Persistence.Coins -= SpentCoins;
            Persistence.Coins += ReceivedCoins;

            Debug.Log("[Transaction]Receive coins: "+ReceivedCoins);
            CloudSave.SaveToCloud(2f);
        }

        // Dispatched for every type, including INTENT, after any coin change.
        Analytics.Service.DispatchTransaction(this, type);
    }
}
