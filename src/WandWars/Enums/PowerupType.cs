namespace WandWars
{
    // Bit values agree with PowerupStatus: EntityInventory ors them into the entity's status.
    public enum PowerupType
    {
        Haste = 1,
        Shield = 1 << 1,
        SpellCard = 1 << 5,
        Ultimate = 1 << 6,
        Other = 1 << 7
    }
}
