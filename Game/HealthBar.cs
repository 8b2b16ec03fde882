/*
 * Keeps a health bar over a target character or squad, projecting the target's world position to
 * the screen each frame. With auto-hide on, the bar stays visible for five seconds of unscaled
 * time after its value changes. Hiding also disables the component, so LateUpdate stops polling
 * the target until UpdateBar, ShowBar or SetAutoHide(false) is called from outside. Squad bars
 * fade when their squad is not selected.
 */
using UnityEngine;

public class HealthBar : NGBehaviour
{
	public UIProgressBar healthBar;
	public UIWidget healthBarRoot;
	public UISprite healthBarFill;
	public UISprite emptyBar;
	public UISprite typeSprite;
	public UnitStars stars;
    public UILabel playerName;


	private bool bHidden = false;
    [System.NonSerialized]
	public Transform target = null;
    [System.NonSerialized]
    public Character targetCharacter = null;
    [System.NonSerialized]
	public Squad targetSquad = null;
    [System.NonSerialized]
	public Vector3 targetOffset;
    private bool selected = false;
	private float fDisplayTime = 5; // amount of seconds the health bar stays on after receiving damage
	public bool bAutoHide = true;
	/// <summary>
	/// Turning auto-hide off shows the bar at once; turning it on hides nothing until the countdown
	/// next runs out.
	/// </summary>
	public void SetAutoHide(bool b){
		bAutoHide = b;
		if(!b){
			ShowBar();
		}
	}

	void Start()
	{
		if (healthBar != null)healthBar.value = 1;
		if (healthBarFill != null)healthBarFill.fillAmount = 1;
		// Starts hidden under auto-hide; the UpdateBar call below shows the bar again only when
		// the target's health differs from the full value set just above.
		if(bAutoHide)HideBar();

        if (targetCharacter)
            UpdateBar(targetCharacter.healthPercentage);
        else if (targetSquad)
        {
            UpdateBar(targetSquad.healthPercentage);
            selected = targetSquad.IsSelected();
            UpdateBarAlpha(selected);
        }

	}
	
	void LateUpdate()
	{
		// fDisplayTime implements a added health bar visibility
		// time after an event -having any custom false on bAutoHide will
		// make health bars visible always
		if(bHidden)
			return;

		if (bAutoHide)
		{
			// Unscaled time keeps the countdown running while game time is slowed or paused.
			fDisplayTime -= Time.unscaledDeltaTime;
			if (fDisplayTime <= 0)
			{
				fDisplayTime = 0;
				HideBar();
			}
		}

        if (target != null)
        {
            var posOnScreen = ToolKit.GetPositionOnScreen(target.position + targetOffset);
			// Places the bar at the target's screen position raised by 90 units.
			cachedTransform.localPosition = new Vector3(posOnScreen.x, posOnScreen.y + 90 /* health bar offset */, 0);
        }

		if (targetCharacter)
			UpdateBar(targetCharacter.healthPercentage);
		else if(targetSquad)
			UpdateBar(targetSquad.healthPercentage);
        
        // Alpha is reapplied only when the selection changes, so the child sprite lookup does not
        // run every frame.
        if (targetSquad && targetSquad.IsSelected() != selected)
        {
            selected = targetSquad.IsSelected();
            UpdateBarAlpha(selected);
        }
	}

    private void UpdateBarAlpha(bool isSelected)
    {

		// Unselected bars drop every sprite except those named SquadBackground or Background to
		// half alpha, and selected bars return them to full.
		var sprites = GetComponentsInChildren<UISprite>();

		foreach(var s in sprites)
		{
			// If unselected fade all but the background sprites
			if (s.name != "SquadBackground" && s.name != "Background")
				s.alpha = (isSelected == false) ? 0.5f : 1f;
		}
    }

	public void UpdateBar(float fValue)
	{
		if (healthBar != null)
		{
	        // Only a changed value shows the bar and restarts the five-second timer; unchanged
	        // health lets the countdown continue.
	        if (healthBar.value != fValue)
	        {
	            healthBar.value = fValue;
	            ShowBar();
				fDisplayTime = 5; // show bar for 5 after an update
	        }
		}
	}

	public void ShowBar()
	{
		// ShowBar and HideBar do nothing when the bar is already in the requested state; since
		// bHidden starts false, the first HideBar in Start takes effect.
		if(!bHidden)return;
		bHidden = false;
		Show(healthBarRoot, true);
		Show(healthBarFill, true);
		Show(emptyBar, true);
		enabled = true;
	}
	void Show(UIRect bar, bool status)
	{
		if (bar != null)
		{
			NGUITools.SetActive(bar.cachedGameObject, status);
			// Besides being deactivated, hidden parts are left at alpha 0.01 rather than 0.
			bar.alpha = (status) ? 1f : 0.01f;
		}
	}

	public void HideBar()
	{
		if(bHidden)return;
		bHidden = true;
		Show(healthBarRoot, false);
		Show(healthBarFill, false);
		Show(emptyBar, false);
		enabled = false;
	}
	
	public bool IsHidden()
	{
		return bHidden;
	}

	public void SetColor(Color color)
	{
		if (healthBarFill)
			healthBarFill.color = color;

	}

	public void OnClick()
	{
		// A click selects the squad only when it is on the player squad's team.
		if (targetSquad && targetSquad.team == Squad.playerInstance.team)
			targetSquad.SetSelected(true);
	}

	public void AddTutorialComponents(bool player)
	{
		var desc = new TutorialElementDescriptor();
		desc.element = player ? eHLElement.HP_BAR_PLAYER : eHLElement.HP_BAR_ENEMY;
		var tut = gameObject.AddComponent<TutorialElement>();
		tut.descriptor = desc;
	}

	public void SetCharacterType(CharacterModule.CharacterManager.CharacterTypes type)
	{
		if(!typeSprite)
			return;
		
		typeSprite.SetSpriteKeepProportins(PlayerUnitsModule.PlayerUnitsManager.GetUnitInsigniaSprite(type));
	}

	public void SetStars(int count)
	{
		if (stars)
			stars.SetStars(count, 7);
	}
}
