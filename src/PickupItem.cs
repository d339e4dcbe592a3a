/*
 * Data asset for one pickup: display information plus stat fields grouped by header, created from
 * the Assets Create menu under ScriptableObject/PickupItem. Fields ending in Mult, plus critDamage
 * and lifelineAttackSpeed, default to 1, except parryReductionMult, which has no initializer and
 * so is 0.
 */
using UnityEngine;

// Create this as a ScriptableObject to define items
[CreateAssetMenu(menuName = "ScriptableObject/PickupItem")]
public class PickupItem : ScriptableObject
{
    [Header("Item Information")]
    public string itemName = "New Item";
    [TextArea(2, 4)]
    public string description = "Item description";
    /// <summary>
    /// itemIcon is shown in the world by ItemDisplayer and in inventory slots by HoldedItem.
    /// </summary>
    public Sprite itemIcon;
    public ItemRarity rarity;

    [Header("Health Upgrades")]
    public float healthMult = 1;
    public float healthRegen = 0;
    public float damageTakenMult = 1;
    public int damageAfterIframes = 0;
    public float vamparismPercentage = 0;

    [Header("Damage Upgrades")]
    public float attackDamage = 0;
    public float critChance = 0.0f;
    public float critDamage = 1;
    public float thunderStrikeChance = 0;
    public float attackSpeedPerProjectile = 0;
    [Header("Speed")]
    public float attackSpeedMult = 1;
    public float parryReductionMult;


    [Header("Range and Swing")]
    public float swingSizeMult = 1;
    public float swingArcMult = 1;
    
    [Header("Movement")]
    public float movementSpeedMult = 1;
    public bool whirlWindAbility = false;
    public int weaponPierce;
    public float movementAbilityCooldownMult = 1;
    public float dashSpeed = 0;
    public bool smokeDash = false;

    [Header("Parrying")]
    public int parryIframes = 0;
    public float parryVamparism = 0;

    [Header("Special")]
    public int retriggerSwing = 0;
    public float killComboIncrease = 0;
    public bool timeDialationOrbAbility = false;
    public bool lifelineAbility = false;
    public float lifelineAttackSpeed = 1;

    [Header("Cards")]
    public bool redCard;
    public bool blueCard;
    public bool greenCard;
}
