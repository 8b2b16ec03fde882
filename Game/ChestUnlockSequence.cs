/*
 * Runs a chest-opening UI as a linear state machine. OnChestUnlockStartClicked leaves NONE. Each
 * transition runs ExitState for the old state and then EnterState for the new one, and NextState
 * picks the next enum value in declaration order. Entering USER_ACTION starts the server request
 * alongside the tap prompt. PlayUnlockAnim waits on m_ServerCallDone, which OnChestOpenResponse
 * sets after it writes the gold, unit and key labels. The collect states read those labels to
 * decide whether to show their panel or skip on. END hides the dialogs and returns to NONE, so the
 * sequence can run again.
 */
using System.Linq;
using UnityEngine;
using System.Collections;

public class ChestUnlockSequence : MonoBehaviour
{
    /// <summary>
    /// Declaration order is the flow: NextState moves to the first value greater than the current
    /// one, so reordering or inserting members changes the sequence.
    /// </summary>
    enum UnlockState
    {
        NONE,
        START,
        USER_ACTION,
        UNLOCK_ANIM,
        COLLECT_GOLD,
        COLLECT_UNIT,
        COLLECT_KEYS,
        END
    };

	[Header("Tap To Unlock")]
	public GameObject m_UnlockStartObj;
	public UISprite m_ChestSprite;
	public UIButton m_UnlockChestButton;
	public Animator m_UnlockChestAnimator;
	public UIPlaySound m_UnlockPlaySound;
	public AudioClip m_UnlockSoundFree;
	public AudioClip m_UnlockSoundPremium;

	[Header("Unlock Animation")]
	public GameObject m_UnlockAnimObj;
	public UISprite m_ChestOpenSprite;
	public UIButton m_UnlockAnimSkipButton;
	public Animator m_UnlockBoomAnimator;

	[Header("Collect Gold")]
	public GameObject m_CollectGoldObj;
	public UILabel m_CollectGoldAmountLabel;
	public UIButton m_CollectGoldButton;

	[Header("Collect Unit")]
	public GameObject m_CollectUnitObj;
	public UIButton m_CollectUnitButton;
	public UnitInfoPanel m_UnitInfoPanel;
	public UnitStars m_CollectUnitStars;
	public UILabel m_CollectUnitNameLabel;
	public UILabel m_CollectUnitLevelLabel;
	public Animator m_CollectUnitAnimator;

	[Header("Collect Keys")]
	public GameObject m_CollectKeysObj;
	public UILabel m_CollectKeysAmountLabel;
	public UIButton m_CollectKeysButton;

	/// <summary>
	/// m_ServerCallDone is written by RequestChestOpen and OnChestOpenResponse and polled by
	/// PlayUnlockAnim. m_SkipUnlockBoom is set by the skip button. m_Stars carries the unit rank
	/// from the response to the unit reveal animator.
	/// </summary>
	private UnlockState m_State = UnlockState.NONE;
	private bool m_ServerCallDone = false;
	private bool m_SkipUnlockBoom = false;
	private int m_Stars = 1;
	/// <summary>
	/// The tap button goes through OnUnlockChestTap, the skip button only raises the skip flag, and
	/// every collect button simply advances the state; EventDelegate.Set replaces whatever handlers
	/// the list already held.
	/// </summary>
	void Start()
	{
		if (m_UnlockChestButton)
			EventDelegate.Set (m_UnlockChestButton.onClick, OnUnlockChestTap);

		if (m_UnlockAnimSkipButton)
			EventDelegate.Set (m_UnlockAnimSkipButton.onClick, UnlockAnimSkip);

		if (m_CollectGoldButton)
			EventDelegate.Set (m_CollectGoldButton.onClick, NextState);

		if (m_CollectUnitButton)
			EventDelegate.Set (m_CollectUnitButton.onClick, NextState);

		if (m_CollectKeysButton)
			EventDelegate.Set (m_CollectKeysButton.onClick, NextState);
	}

	void OnDestroy()
	{

	}
    
    void OnEnable()
    {

    }

    /// <summary>
    /// Ignored unless the sequence is idle, so clicks during a run do not restart it.
    /// </summary>
    public void OnChestUnlockStartClicked()
    {
        if (m_State > UnlockState.NONE)
            return;

        ChangeState(UnlockState.START);
    }

    #region internal
    /// <summary>
    /// From NONE or END nothing happens, which also keeps First from running with no greater value
    /// to find. Otherwise the next declared value is chosen; for example, COLLECT_GOLD leads to
    /// COLLECT_UNIT.
    /// </summary>
    public void NextState()
    {
        if (m_State == UnlockState.NONE || m_State == UnlockState.END)
            return;
        ChangeState(System.Enum.GetValues(typeof(UnlockState)).Cast<UnlockState>().First(e => e > m_State));
    }

    /// <summary>
    /// The old state is exited before m_State changes, so ExitState sees the state being left.
    /// EnterState may call ChangeState or NextState again (START to USER_ACTION, END to NONE,
    /// collect states skipping), so one call can pass through several states before it returns.
    /// </summary>
    void ChangeState(UnlockState _state)
    {
        ExitState(m_State);
        m_State = _state;
        EnterState(m_State);
    }

    /// <summary>
    /// Hides the panel owned by the state being left. Leaving USER_ACTION also disables the tap
    /// animator, so the first tap of the next run takes the play-animation path in
    /// OnUnlockChestTap.
    /// </summary>
    void ExitState(UnlockState _state)
    {
        switch (_state)
        {
            case UnlockState.NONE:
                break;

            case UnlockState.START:
                break;

            case UnlockState.USER_ACTION:
                {
                    NGUITools.SetActive(m_UnlockStartObj, false);
					m_UnlockChestAnimator.enabled = false;
                    break;
                }
            case UnlockState.UNLOCK_ANIM:
                {
                    NGUITools.SetActive(m_UnlockAnimObj, false);
                    GUIManager.instance.HideDialog(GUIManager.Dialog.ChestUnlockDialog);
                    break;
                }
            case UnlockState.COLLECT_GOLD:
                {
                    NGUITools.SetActive(m_CollectGoldObj, false);
                    break;
                }
            case UnlockState.COLLECT_UNIT:
                {
                    NGUITools.SetActive(m_CollectUnitObj, false);
					m_CollectUnitAnimator.enabled = false;
                    break;
                }
            case UnlockState.COLLECT_KEYS:
                {
                    NGUITools.SetActive(m_CollectKeysObj, false);
                    break;
                }
            case UnlockState.END:
                break;
        }
    }

    void EnterState(UnlockState _state)
    {
        switch (_state)
        {
            case UnlockState.NONE:
                break;

            case UnlockState.START:
                {
                    // Cleared here so a completion flag from an earlier run cannot let
                    // PlayUnlockAnim pass its server wait.
                    m_ServerCallDone = false;

                    // With no GUIManager or no selected chest, the nested jump to END drops
                    // straight back to NONE, so the NextState call below then does nothing.
                    if (!GUIManager.instance || ChestItem.m_SelectedItem == null)
                    {
                        ChangeState(UnlockState.END);
                    }
                    else
                    {
                        NGUITools.SetActive(m_UnlockStartObj, false);
                    }

					// Every later panel is hidden, and then the sequence moves straight on to
					// USER_ACTION; START has no visible phase of its own.
					NGUITools.SetActive(m_UnlockAnimObj, false);
					NGUITools.SetActive(m_CollectGoldObj, false);
					NGUITools.SetActive(m_CollectUnitObj, false);
					NGUITools.SetActive(m_CollectKeysObj, false);
					NextState();

					break;
                }
            case UnlockState.USER_ACTION:
                {
                    ChestItem selectedChest = ChestItem.m_SelectedItem;

                    m_ChestSprite.spriteName = selectedChest.m_Sprite.spriteName;
                    // The opened-chest sprite is the closed sprite's name with "C" appended, so a
                    // chest using sprite X shows X plus C when opened.
                    m_ChestOpenSprite.spriteName = selectedChest.m_Sprite.spriteName + "C";

                    // Free chests get the free clip, and silver or golden key chests get the
                    // premium clip; any other currency leaves the current clip unchanged.
                    if (m_UnlockPlaySound != null)
                    {
                        if(selectedChest.m_Currency == InGameCurrency.FREE && m_UnlockSoundFree != null)
                            m_UnlockPlaySound.audioClip = m_UnlockSoundFree;

                        if((selectedChest.m_Currency == InGameCurrency.SILVER_KEYS || selectedChest.m_Currency == InGameCurrency.GOLDEN_KEYS) && m_UnlockSoundPremium != null)
                            m_UnlockPlaySound.audioClip = m_UnlockSoundPremium;
                    }
                    GUIManager.instance.ShowDialog(GUIManager.Dialog.ChestUnlockDialog, true);

                    NGUITools.SetActive(m_UnlockStartObj, true);

                    // The request runs while the tap prompt is still shown, so the answer may
                    // already be in by the time the unlock animation needs it.
                    StartCoroutine(RequestChestOpen());

					// FreeChestManager is told about a free chest as soon as this state is
					// entered, before the server has answered.
					if(selectedChest.m_Currency == InGameCurrency.FREE)FreeChestManager.ChestOpened();

                    break;
                }
            case UnlockState.UNLOCK_ANIM:
                // Reset so a skip pressed during an earlier run does not cut this animation short.
                m_SkipUnlockBoom = false;
                GUIManager.instance.ShowDialog(GUIManager.Dialog.ChestUnlockDialog, true);
                NGUITools.SetActive(m_UnlockAnimObj, true);

                StartCoroutine(PlayUnlockAnim());

                break;

            case UnlockState.COLLECT_GOLD:
                {
                    // OnChestOpenResponse writes this label as "+" followed by the amount, so "+0"
                    // means no gold; the panel is then skipped and the unit step follows.
                    if (!m_CollectGoldAmountLabel || (m_CollectGoldAmountLabel.text == "+0"))
                    {
                        NextState();
                    }
                    else
                    {
                        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog, true);
                        NGUITools.SetActive(m_CollectGoldObj, true);
                    }
                    break;
                }
            case UnlockState.COLLECT_UNIT:
                {
                    // The name label holds the raw "unit" string from the response and is empty
                    // when that field was missing, which skips the unit panel.
                    if (!m_CollectUnitNameLabel || m_CollectUnitNameLabel.text == string.Empty)
                    {
                        NextState();
                    }
                    else
                    {
                        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog, true);
                        NGUITools.SetActive(m_CollectUnitObj, true);
						if(m_CollectUnitAnimator){
							m_CollectUnitAnimator.enabled = true;
							// The animator gets the rank and, as RevealType, one less than it; for
							// example, rank 3 gives Stars 3 and RevealType 2.
							m_CollectUnitAnimator.SetInteger("Stars", m_Stars);

							m_CollectUnitAnimator.SetInteger("RevealType", m_Stars-1);
						}
                    }
                    break;
                }
            case UnlockState.COLLECT_KEYS:
                {
                    // Same "+0" rule as gold, applied to the golden key amount.
                    if (!m_CollectKeysAmountLabel || (m_CollectKeysAmountLabel.text == "+0"))
                    {
                        NextState();
                    }
                    else
                    {
                        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog, true);
                        NGUITools.SetActive(m_CollectKeysObj, true);
                    }
                    break;
                }
            case UnlockState.END:
                // Both dialogs close, and the return to NONE lets OnChestUnlockStartClicked accept
                // a new run.
                GUIManager.instance.HideDialog(GUIManager.Dialog.ChestUnlockDialog);
                GUIManager.instance.HideDialog(GUIManager.Dialog.CollectDialog);

                ChangeState(UnlockState.NONE);
                break;
        }
    }
    #endregion internal

    /// <summary>
    /// The boom trigger follows the currency: golden keys give PremiumBoom, silver keys give
    /// CommonBoom, and anything else gives FreeBoom. The first loop waits for the server and hides
    /// the open sprite once the animator reaches a state tagged END. The second loop waits for a
    /// skip or that tag.
    /// </summary>
    IEnumerator PlayUnlockAnim()
    {
		if(m_UnlockBoomAnimator){
			
			m_UnlockBoomAnimator.enabled = true;
			m_UnlockBoomAnimator.SetTrigger((ChestItem.m_SelectedItem.m_Currency== InGameCurrency.GOLDEN_KEYS)?
				"PremiumBoom":(ChestItem.m_SelectedItem.m_Currency== InGameCurrency.SILVER_KEYS)?
				"CommonBoom":"FreeBoom");
			m_ChestOpenSprite.enabled = true;
		}
		
		// Both loops also stop once the state leaves UNLOCK_ANIM, for example when a server error
		// has already moved the run to END.
		while (!m_ServerCallDone && m_State == UnlockState.UNLOCK_ANIM)
		{
			if(m_UnlockBoomAnimator){
				var info = m_UnlockBoomAnimator.GetCurrentAnimatorStateInfo(0);
				if(info.IsTag("END"))m_ChestOpenSprite.enabled = false;
			}
			yield return null;
		}

		while (!m_SkipUnlockBoom && m_State == UnlockState.UNLOCK_ANIM)
        {
            yield return null;
            // The flag latches once it becomes true. The check runs after the yield, so at least
            // one frame passes, and with no animator the loop ends after that single frame.
            m_SkipUnlockBoom = m_SkipUnlockBoom || (!m_UnlockBoomAnimator || m_UnlockBoomAnimator.GetCurrentAnimatorStateInfo(0).IsTag("END"));
        }

		m_ChestOpenSprite.enabled = false;

		GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog, true);
		yield return null;

        // Advances only while still in UNLOCK_ANIM, since a failed request may already have ended
        // the run during the waits.
        if (m_State == UnlockState.UNLOCK_ANIM)
            NextState();
    }

    void UnlockAnimSkip()
    {
        m_SkipUnlockBoom = true;
    }

    /// <summary>
    /// Sends a request without post data to /chest/open/ followed by the player id and the selected
    /// chest id, using the profile headers. An error ends an active run. A success hands the body
    /// to OnChestOpenResponse, which fills in the rewards.
    /// </summary>
    IEnumerator RequestChestOpen()
    {
        m_ServerCallDone = false;

        WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/chest/open/" + ProfileManager.m_PlayerId + "/" + ChestItem.m_SelectedItem.m_Id, null, ProfileManager.GetWWWHeader());

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("/chest/open returned error: " + www.error);

            // Only an active run is pushed to END.
            if (m_State != UnlockState.NONE)
            {
                ChangeState(UnlockState.END);
            }
        }
        else
        {
            OnChestOpenResponse(www.text);
        }
    }

    /// <summary>
    /// A response containing "msg" ends the run without setting m_ServerCallDone. Otherwise the
    /// rewards are written to the labels and the profile balances are updated before the completion
    /// flag is raised.
    /// </summary>
    void OnChestOpenResponse(string jsonStr)
    {
        JSONObject json = new JSONObject(jsonStr);

        if (json)
        {
            if (json.HasField("msg"))
            {
                if (m_State != UnlockState.NONE)
                {
                    ChangeState(UnlockState.END);
                }
                return;
            }

            // A missing "unit" yields NONE and skips the info panel. A missing rank defaults to 1,
            // and the level shown is always 1.
            CharacterModule.CharacterManager.CharacterTypes unitType = json.GetEnum<CharacterModule.CharacterManager.CharacterTypes>("unit", CharacterModule.CharacterManager.CharacterTypes.NONE);
            int unitRank = json.GetInt("rank", 1);
            int unitLevel = 1;

            if (CharacterModule.CharacterManager.CharacterTypes.NONE != unitType && m_UnitInfoPanel != null)
				m_UnitInfoPanel.InitStats (unitType, unitLevel, unitRank);

            if (m_CollectUnitNameLabel)
					m_CollectUnitNameLabel.text = json.GetString("unit", string.Empty);

			if(m_CollectUnitStars){
				// The star display shows the unit rank, and the same rank is kept for the reveal
				// animator in COLLECT_UNIT.
				m_CollectUnitStars.SetStars (unitRank, 7);
			}
			m_Stars = unitRank;

			if (m_CollectGoldAmountLabel)
				m_CollectGoldAmountLabel.text = "+" + json.GetInt ("gold", 0);

			if (m_CollectKeysAmountLabel)
				m_CollectKeysAmountLabel.text = "+" + json.GetInt ("golden_keys", 0);

            {//analytics
                // Analytics only: the cost is named "Gold key" for golden key chests and "Silver
                // key" for every other currency, and one unit of the parsed type is reported as
                // the unit reward.
                string flowType = "TRADE";
                string itemType = ChestItem.m_SelectedItem.m_Id;
                
                IAPProductCurrency cost = new IAPProductCurrency
                    ("KEY", //id
                     (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS) ? "Gold key" : "Silver key",
                     ChestItem.m_SelectedItem.m_Cost);
                IAPProductCurrency rewardGold = new IAPProductCurrency
                    ("GOLD", //id
                     "Gold", //name
                     json.GetInt("gold", 0));
                IAPProductCurrency rewardKeys = new IAPProductCurrency
                    ("KEY", //id
                     "Gold key", //name
                     json.GetInt("golden_keys", 0));
                IAPProductCurrency rewardUnit = new IAPProductCurrency
                    ("Unit", //id
                     unitType.ToString(), //name
                     1);//amount

                AnalyticsEventSender.SendIAPEvent("Chest unlock", flowType, string.Empty, itemType, 
                                                  rewardGold, 
                                                  rewardKeys,
                                                  null,
                                                  rewardUnit,
                                                  cost,
                                                  null);
            }

            // Each balance takes the server value when it is present and otherwise keeps the
            // current one. Gold is clamped to 0 to 1,000,000,000 and keys to 0 to 1000; for
            // example, a gold_balance of -5 becomes 0.
            ProfileManager.m_PlayerGold = Mathf.Clamp(json.GetInt("gold_balance", ProfileManager.m_PlayerGold), 0, 1000000000);
			ProfileManager.m_PlayerSilverKeys = Mathf.Clamp(json.GetInt("silver_key_balance", ProfileManager.m_PlayerSilverKeys), 0, 1000);
			ProfileManager.m_PlayerGoldenKeys = Mathf.Clamp(json.GetInt("gold_key_balance", ProfileManager.m_PlayerGoldenKeys), 0, 1000);

            if (ProfileManager.OnProfileLoaded != null)
                ProfileManager.OnProfileLoaded();

			// When the full unit list is included, the player's units are reloaded and an existing
			// squad selection screen rebuilds its page.
			if(json.HasField("all_units")){
				PlayerUnitsModule.PlayerUnitsManager.LoadPlayerUnitsFromJSON(json.GetField("all_units"));
				if(SquadSelectionScreen.instance != null)SquadSelectionScreen.instance.InitPage();
			}
            
            var thisChestMenu = this.GetComponent<ChestMenu>();
            if (thisChestMenu)
                thisChestMenu.Refresh();
                

			// Set last, so PlayUnlockAnim moves past its server wait only after the labels and
			// balances are written.
			m_ServerCallDone = true;
		}
	}

    /// <summary>
    /// The first tap enables the animator, plays a tap clip chosen by currency (Premium, Common or
    /// Free), and schedules NextState 0.7 seconds later. A tap while the animator is already
    /// enabled cancels that pending call and advances at once. With no animator assigned, every tap
    /// advances immediately.
    /// </summary>
    void OnUnlockChestTap()
    {
        if (m_UnlockChestAnimator && !m_UnlockChestAnimator.enabled)
        {
            m_UnlockChestAnimator.enabled = true;
            m_UnlockChestAnimator.Play("ChestTapToUnlock_Tap_" + ((ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS) ? "Premium" :(ChestItem.m_SelectedItem.m_Currency == InGameCurrency.SILVER_KEYS)?"Common":"Free") );
            Invoke("NextState", 0.7f);
        }
        else
        {
            CancelInvoke("NextState");
            NextState();
        }

    }
}
