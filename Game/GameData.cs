public static class GameData
{
    /// <summary>
    /// Team numbers as Squad.team holds them.
    /// </summary>
    public enum BotTeam
    {
        FRIENDLY = 0,
        ENEMY = 1
    }
}
