/*
 * Campaign difficulty levels: a normal one and a legendary one.
 */
namespace WandWars
{
    public enum CampaignDifficulty
    {
        Normal,
        Legendary
    }
}
