namespace Chasm.Gameplay
{
    /// <summary>
    /// Defines what kind of thing an item is; Item.Spot maps each kind to where it goes. Item
    /// definitions and NPC trade lists store the member name, not the number.
    /// </summary>
    public enum ItemType
    {
        None,

        // Weapon hand
        Sword,
        Knife,
        TwoHanded,
        /// <summary>
        /// Any one-handed weapon; used when asking for a random weapon drop.
        /// </summary>
        OneHanded,
        Whip,
        Pole,
        Rod,
        Fist,
        Shovel,
        Shield,
        Unarmed,

        // Item hand
        Spell,
        HandItem,

        // Worn
        Head,
        Armor,
        Accessory,

        // Inventory
        Potion,
        Elixir,
        Food,
        Gem,
        Key,
        Scroll,
        Spellbook,
        Note,
        Ingredient,
        Material,
        Recipe,
        Treasure,
        Token,
        Seal,
        Moneybag,
        PowerUp,
    }
}
