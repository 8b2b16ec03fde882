/// <summary>
/// A ranked match seats two players; campaign and tutorial seat the player alone.
/// </summary>
public enum MatchType
{
    RankedMatch,
    CampaignMatch,
    Tutorial
}
