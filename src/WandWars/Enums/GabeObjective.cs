/*
 * Test objectives: testing the campaign or testing the trials.
 */
namespace WandWars
{
    public enum GabeObjective
    {
        TestCampaign,
        TestTrials
    }
}
