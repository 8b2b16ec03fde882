/*
 * Shows one deployable unit card and keeps it current every frame. Initialize binds a unit or
 * hides the card. Update redraws the insignia, card art, deploy cost, stars and level from the
 * stats for the unit's type, rank and level. It dims the card while the player's team lacks the
 * manpower to deploy it. A cloned copy takes the unit from its source, and releasing the drag
 * hands the copy's transform to the scene's CharacterSelection, which spawns the unit.
 */
using PlayerUnitsModule;
using CharacterModule;

using UnityEngine;

public class CharacterSelectionButton : MonoBehaviour
{
    public CharacterManager.CharacterTypes _type;

    internal PlayerUnit _unit;
    public UIWidget _widget;
    public UISprite _icon;
    public UISprite _image;

    public UILabel _deployCost;
    public UILabel _unitLevel;
    public UnitStars _stars;
    
    public Vector2 insigniaIconSize = new Vector2(120f, 120f);

    private void OnClone(GameObject source)
    {
        // Copying the unit and type lets the clone be spawned as the same unit the source card
        // showed.
        CharacterSelectionButton cmp = source.GetComponent<CharacterSelectionButton>();
        if (cmp)
        {
            _unit = cmp._unit;
            _type = cmp._type;
        }
    }

    /// <summary>
    /// The dragged copy is let go: the deploy panel spawns its unit where it was dropped.
    /// </summary>
    private void OnDragEnd()
    {
        CharacterSelection selection = FindObjectOfType<CharacterSelection>();
        if (selection)
            selection.OnDragEnd(transform);
    }

    internal void Initialize(PlayerUnit unit)
    {
        // A null unit or the NONE type hides the card; Update then does nothing because _unit
        // stays null.
        if (unit == null || unit.Type == CharacterManager.CharacterTypes.NONE)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        NGUITools.SetActive(gameObject, true);
        _unit = unit;
        _type = _unit.Type;        
        if (_widget == null)
            _widget = this.GetComponent<UIWidget>();
    }

    void Update()
    {
        if (_unit == null) return;
        // With no stats for this type, rank and level combination, the whole refresh is skipped,
        // costs and dimming included.
        CharacterStat _stat = CharacterManager.GetCharacterStats(_type, _unit.Rank, _unit.Level);
        if (_stat == null)
            return;

        if (_icon != null)
            _icon.SetSpriteKeepProportins(PlayerUnitsManager.GetUnitInsigniaSprite(_type), (int)insigniaIconSize.x, (int)insigniaIconSize.y);

        if (_image != null)
            _image.spriteName = PlayerUnitsManager.GetCardSprite(_type);

        if (_deployCost != null && _stat != null)
            _deployCost.text = _stat.Deploycost.ToString();

        if (_stars != null)        
            _stars.SetStars(_unit.Rank, 7);

        if (_unitLevel)
            _unitLevel.text = _unit.Level.ToString();

        if (_widget && MatchManager.instance)
        {
            int team = !Squad.playerInstance ? -1 : Squad.playerInstance.team;

            // Dimming snaps straight to 0.5, but recovery fades at 2 per second: from 0.5, the
            // alpha reaches 1 after 0.25 s.
            if (team == -1 || MatchManager.instance.GetManPower(team) < _stat.Deploycost)
                _widget.alpha = 0.5f;
            else
                _widget.alpha = Mathf.Min(1, _widget.alpha + Time.deltaTime * 2f);
        }
    }
}
