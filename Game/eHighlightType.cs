/// <summary>
/// The kind of tutorial arrow, set by AddTutorialHighlight on TutorialHLArrow.hlType.
/// </summary>
public enum eHighlightType
{
    DEFAULT,
    POINT_BAR,
    VICTORY_POINT,
    ENEMY_UNIT
}
