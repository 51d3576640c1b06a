/*
 * Which campaign chapter is played: the first or the second.
 */
namespace WandWars
{
    public enum CampaignType
    {
        ChapterOne,
        ChapterTwo
    }
}
