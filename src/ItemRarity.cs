/// <summary>
/// Rarity of a PickupItem. RandomItemGenerator weights items by these names: Common 4, Rare 3, Epic 2,
/// Legendary 1.
/// </summary>
public enum ItemRarity
{
    Common,
    Rare,
    Epic,
    Legendary
}
