/*
 * Lists fourteen match kinds, numbered from 0 (Deathmatch) to 13 (Tutorial).
 */
namespace WandWars
{
    public enum MatchType
    {
        Deathmatch,
        TeamDeathmatch,
        Merlinball,
        Hexout,
        TeamHexout,
        Eggnarok,
        LastHenStanding,
        HenHunt,
        KingOfTheCoop,
        Spellstorm,
        Medley,
        ReverseSpellstorm,
        Trials,
        Tutorial
    }
}
