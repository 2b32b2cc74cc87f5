using System;

/// <summary>
/// Represents an item that can be rewarded as part of a sale transaction.
/// </summary>
[Serializable]
public class TransactionItem
{
    public readonly ItemType ItemType;

    /// <summary>
    /// Kept as IConvertible so enums or strings can name the item.
    /// </summary>
    public readonly IConvertible ItemName;

    public readonly int ItemCount;

    public TransactionItem(ItemType itemType, IConvertible itemName, int itemCount = 1)
    {
        this.ItemType = itemType;
        ItemName = itemName;
        ItemCount = itemCount;
    }
}
