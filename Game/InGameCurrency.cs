/// <summary>
/// The kinds of currency the game counts, with NONE and FREE.
/// </summary>
public enum InGameCurrency
{
    NONE,
    FREE,
    GOLD,
    GOLDEN_KEYS,
    SILVER_KEYS
}
