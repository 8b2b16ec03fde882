/// <summary>
/// The tutorial targets a TutorialElementDescriptor can name.
/// </summary>
public enum eHLElement
{
    NONE,
    GUIDE_DISMISSED_BUTTON,
    FIRST_RESOURCE_POINT,
    SECOND_RESOURCE_POINT,
    SQUAD_BUTTON,
    PLAYER_SQUAD,
    ENEMY_SQUAD,
    ENEMY_POINTS,
    VICTORY_POINT,
    HP_BAR_PLAYER,
    HP_BAR_ENEMY
}
