/*
 * Runs the first-time tutorial as a numbered step machine. TutorialManager.Update calls Run every
 * frame until IsCompleted is true, and Run dispatches on CurrentTutorialStep to a helper. Each
 * helper shows a speech bubble, sets highlights through TutorialManager, or polls match state such
 * as captured points, squad counts and team1score. Steps that need one-time setup compare
 * CurrentDisplayedStep with CurrentTutorialStep, do the setup on the first frame, then raise
 * CurrentDisplayedStep so later frames only poll. The shared toHighlight and fromHighlight
 * descriptors are cleared and refilled before each highlight call, and most steps send a numbered
 * analytics event.
 */
using UnityEngine;

public class TutorialFTUE : BaseTutorial
{
    private Squad _firstSquad;

    private bool _completed;
    
    public override bool IsCompleted()
    {
        return _completed;
    }

    /// <summary>
    /// Sends analytics step 2, which follows step 1 sent by TutorialManager.StartTutorial when the
    /// FTUE is created.
    /// </summary>
    private void Start()
    {
        AnalyticsEventSender.SendTutorialStepEvent("Tutorial loading ends", 2, 1);
    }

    /// <summary>
    /// Called every frame while the tutorial is incomplete; result holds the speech bubble outcome
    /// for the cases that handle it inline.
    /// </summary>
    public override void Run()
    {
        SpeechResult result;
        switch (CurrentTutorialStep)
        {
            // Step 0 waits for the match to start. Until then the ManPower and VictoryPoint UI are
            // hidden again on every frame; SupplyPoints and VictoryPoint re-enable them later.
            case 0:
                if(MatchManager.instance != null && MatchManager.instance.matchStarted)
                {
                    AnalyticsEventSender.SendTutorialStepEvent("Tutorial starts", 3, 1);
                    AdvanceStep(1);
                }
                else
                {
                    TutorialManager.Instance.HideElement(TutorialUI.TutorialUIElement.ManPower);
                    TutorialManager.Instance.HideElement(TutorialUI.TutorialUIElement.VictoryPoint);
                }
                break;
            case 1:
                result = ShowSpeechBubble("\"Know thy self, know thy enemy. A thousand battles, a thousand victories.\"\n\n-Sun Tzu");
                if (result == SpeechResult.ADVANCE)
                    AnalyticsEventSender.SendTutorialStepEvent("Sun Tzu", 4, 1);
                break;
            case 2:
                SupplyPoints();
                break;
            case 3:
                CaptureSupplyPoint();
                break;
            case 4:
                ShowSpawn();
                break;
            // The same helper serves steps 5 and 8, needing one and then two Energy points.
            case 5:
                WaitForCapture(1);
                break;
            case 6:
                result = ShowSpeechBubble("Move your Rifleman to the next" + " " + "[FFDB32]SUPPLY POINT[-]");
                if (result == SpeechResult.ADVANCE)
                    AnalyticsEventSender.SendTutorialStepEvent("Move unit to 2nd supply point *tap*", 10, 1);
                break;
            case 7:
                CaptureOtherPoint();
                break;
            case 8:
                WaitForCapture(2);
                break;
            case 9:
                VictoryPoint();
                break;
            case 10:
                CaptureVictoryPoint();
                break;
            case 11:
                result = ShowSpeechBubble("You captured the VICTORY POINT! Enemy is now losing his points!");
                // SHOW_BUBBLE sets up this step's visuals: the enemy score bar is tweened and
                // highlighted, and Enemy() removes that tween in step 12.
                if(result == SpeechResult.SHOW_BUBBLE)
                {
                    TutorialManager.Instance.TweenElement(TutorialUI.TutorialUIElement.EnemyPoints);
                    toHighlight.Clear();
                    toHighlight.element = eHLElement.ENEMY_POINTS;
                    toHighlight.hlType = eHighlightType.POINT_BAR;
                    TutorialManager.Instance.HighlightElement(ref toHighlight);
                }
                if (result == SpeechResult.ADVANCE)
                    AnalyticsEventSender.SendTutorialStepEvent("Victory point captured *tap*", 16, 1);
                break;
            case 12:
                Enemy();
                break;
            case 13:
                AttackEnemy();
                break;
            case 14:
                EnemyMachineGunner();
                break;
            case 15:
                SpawnSecondUnit();
                break;
            case 16:
                WaitForVictory();
                break;
            case 17:
                result = ShowSpeechBubble("VICTORY");
                if (result == SpeechResult.ADVANCE)
                    AnalyticsEventSender.SendTutorialStepEvent("Victory *tap*", 22, 1);
                break;
            case 18:
                EndTutorial();
                break;
        }
    }

    /// <summary>
    /// On SHOW_BUBBLE, highlights both resource points and reveals the ManPower element that step 0
    /// kept hidden.
    /// </summary>
    private void SupplyPoints()
    {
        SpeechResult result = ShowSpeechBubble("These are [FFDB32]SUPPLY[-] points.\n[FFDB32]SUPPLY[-] is used to deploy Units");
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            toHighlight.Clear();
            toHighlight.element = eHLElement.FIRST_RESOURCE_POINT;
            TutorialManager.Instance.HighlightElement(ref toHighlight);

            toHighlight.Clear();
            toHighlight.element = eHLElement.SECOND_RESOURCE_POINT;
            TutorialManager.Instance.HighlightElement(ref toHighlight);
            TutorialManager.Instance.EnableElement(TutorialUI.TutorialUIElement.ManPower);
        }

        if (result == SpeechResult.ADVANCE)
            AnalyticsEventSender.SendTutorialStepEvent("Supply points introduced *tap*", 5, 1);
    }

    /// <summary>
    /// Tweens ManPower to draw attention to it; ShowSpawn removes that tween when step 4 first
    /// displays.
    /// </summary>
    private void CaptureSupplyPoint()
    {
        SpeechResult result = ShowSpeechBubble("Let's capture them to increase [FFDB32]SUPPLY[-] generation rate");
        if(result == SpeechResult.SHOW_BUBBLE)
            TutorialManager.Instance.TweenElement(TutorialUI.TutorialUIElement.ManPower);

        if (result == SpeechResult.ADVANCE)
            AnalyticsEventSender.SendTutorialStepEvent("Increase supply generation rate *tap*", 6, 1);
    }

    /// <summary>
    /// Step 4 checks the squad count before any setup, so if a squad already exists on the first
    /// frame the drag arrow from the squad button to the first resource point is never drawn.
    /// </summary>
    private void ShowSpawn()
    {
        // GetAmountOfPlayerSquads already leaves out the captain, so a result of 1 means one squad
        // deployed by the player.
        if (GetAmountOfPlayerSquads() >= 1)
        {
            // The entry at index 1 of Squad.allInstances is kept as the squad that
            // CaptureOtherPoint and AttackEnemy later watch.
            _firstSquad = Squad.allInstances[1]; 
            AdvanceStep(1);
            AnalyticsEventSender.SendTutorialStepEvent("Unit to 1st supply point *drag finished*", 8, 1);
        }
        else if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.FIRST_RESOURCE_POINT;
            fromHighlight.Clear();
            fromHighlight.element = eHLElement.SQUAD_BUTTON;
            TutorialManager.Instance.HighlightElement(toHighlight, fromHighlight);
            TutorialManager.Instance.RemoveTween(TutorialUI.TutorialUIElement.ManPower);
            AnalyticsEventSender.SendTutorialStepEvent("Unit to 1st supply point show how to drag", 7, 1);
        }        
    }

    /**
     * amount is the number of supply points that must be captured
     */
    private void WaitForCapture(int amount)
    {
        // The first frame of the step only marks it as displayed; the capture test starts on the
        // next frame.
        if (CurrentDisplayedStep < CurrentTutorialStep)
            CurrentDisplayedStep = CurrentTutorialStep;
        else if (IsCaptured(CapturePoint.PointType.Energy, amount))
        {
            if (amount == 1)
                AnalyticsEventSender.SendTutorialStepEvent("Supply point one captured", 9, 1);
            if(amount == 2)
                AnalyticsEventSender.SendTutorialStepEvent("Supply point two captured", 13, 1);

            AdvanceStep(1);
        }

        // This runs every frame whatever the branch above did. Read as offsets from the current
        // step, 5+12 and 8+9 both give 17, the VICTORY bubble case.
        if (MatchManager.instance.team1score <= 0)
        {
            if(CurrentDisplayedStep == 5)
                AdvanceStep(12);
            if(CurrentDisplayedStep == 8)
                AdvanceStep(9);
        }
    }

    /// <summary>
    /// Step 7: the first frame draws an arrow from the player squad to the second resource point.
    /// After that the first matching check wins. A move target on the tracked squad goes to step 8.
    /// Both Energy points already owned skips to step 9. A won match goes 7+9 to step 17.
    /// </summary>
    private void CaptureOtherPoint()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.SECOND_RESOURCE_POINT;
            fromHighlight.Clear();
            fromHighlight.element = eHLElement.PLAYER_SQUAD;
            TutorialManager.Instance.HighlightElement(toHighlight, fromHighlight);
            AnalyticsEventSender.SendTutorialStepEvent("Unit to 2nd supply point show how to drag", 11, 1);
        }

        else if(isMoving(_firstSquad))
        {
            TutorialManager.Instance.ClearHighlights();
            AnalyticsEventSender.SendTutorialStepEvent("Unit to 2nd supply point *drag finished*", 12, 1);
            AdvanceStep(1);
        }

        else if (IsCaptured(CapturePoint.PointType.Energy, 2))
        {
            AnalyticsEventSender.SendTutorialStepEvent("Supply point two captured", 13, 1);
            AdvanceStep(2);
        }

        else if (MatchManager.instance.team1score <= 0)
            AdvanceStep(9);
    }

    /// <summary>
    /// On SHOW_BUBBLE, shows the bubble at the top, reveals the VictoryPoint UI hidden at step 0
    /// and highlights the flag point.
    /// </summary>
    private void VictoryPoint()
    {
        SpeechResult result = ShowSpeechBubble("Let's win this battle!\n\nCapture the VICTORY POINT", TextBox.TOP);
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            TutorialManager.Instance.EnableElement(TutorialUI.TutorialUIElement.VictoryPoint);
            fromHighlight.Clear();
            toHighlight.Clear();
            toHighlight.hlType = eHighlightType.VICTORY_POINT;
            toHighlight.element = eHLElement.VICTORY_POINT;
            TutorialManager.Instance.HighlightElement(ref toHighlight);
        }

        if (result == SpeechResult.ADVANCE)
            AnalyticsEventSender.SendTutorialStepEvent("Capture the Victory Point *tap*", 14, 1);
    }

    /// <summary>
    /// Waits for one Flag-type point after the display frame; a team1score at or below zero jumps
    /// 10+7 to step 17.
    /// </summary>
    private void CaptureVictoryPoint()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
            CurrentDisplayedStep = CurrentTutorialStep;
        else if (IsCaptured(CapturePoint.PointType.Flag, 1))
        {
            AnalyticsEventSender.SendTutorialStepEvent("Victory point captured", 15, 1);
            AdvanceStep(1);
        }

        else if (MatchManager.instance.team1score <= 0)
            AdvanceStep(7);
    }

    /// <summary>
    /// SHOW_BUBBLE spawns one enemy bot and highlights the enemy squad with no source arrow.
    /// </summary>
    private void Enemy()
    {
        SpeechResult result = ShowSpeechBubble("The enemy is attacking us!\n\n ENGAGE THE ENEMY!");
        if(result == SpeechResult.SHOW_BUBBLE)
        {
            SpawnEnemy();
            fromHighlight.Clear();
            toHighlight.Clear();
            toHighlight.element = eHLElement.ENEMY_SQUAD;
            toHighlight.hlType = eHighlightType.ENEMY_UNIT;
            TutorialManager.Instance.HighlightElement(ref toHighlight);
            TutorialManager.Instance.RemoveTween(TutorialUI.TutorialUIElement.EnemyPoints);
        }

        if (result == SpeechResult.ADVANCE)
            AnalyticsEventSender.SendTutorialStepEvent("Engage enemy *tap*", 17, 1);
    }

    /// <summary>
    /// The step ends once the tracked squad's shootAI reports it can shoot a target. If the squad
    /// is missing or destroyed, Unity's bool test is false and the step is passed at once. A won
    /// match jumps 13+4 to step 17.
    /// </summary>
    private void AttackEnemy()
    {
        if(!_firstSquad)
        {
            AdvanceStep(1);
            return;
        }

        if(_firstSquad.shootAI != null && _firstSquad.shootAI.canShootTarget)
        {
            AdvanceStep(1);
        }

        else if (MatchManager.instance.team1score <= 0)
            AdvanceStep(4);
    }

    /// <summary>
    /// Unlike the other bubbles, the extra enemy is spawned on ADVANCE, after the player dismisses
    /// the bubble.
    /// </summary>
    private void EnemyMachineGunner()
    {
        SpeechResult result = this.ShowSpeechBubble("More enemies!\nDEPLOY more Units to attack them!");
        if (result == SpeechResult.ADVANCE)
        {
            AnalyticsEventSender.SendTutorialStepEvent("Deploy more units *tap*", 18, 1);
            SpawnEnemy();
        }
    }

    /// <summary>
    /// The first frame highlights the squad button. The step then needs two deployed squads besides
    /// the captain; a won match jumps 15+2 to step 17.
    /// </summary>
    private void SpawnSecondUnit()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            fromHighlight.Clear();
            toHighlight.Clear();
            toHighlight.element = eHLElement.SQUAD_BUTTON;
            TutorialManager.Instance.HighlightElement(ref toHighlight);
            AnalyticsEventSender.SendTutorialStepEvent("More units show how", 19, 1);
        }
        else if(GetAmountOfPlayerSquads() >= 2)
        {
            AnalyticsEventSender.SendTutorialStepEvent("More units *1st drag ended*", 20, 1);
            AdvanceStep(1);
        }

        else if (MatchManager.instance.team1score <= 0)
            AdvanceStep(2);
    }

    /// <summary>
    /// Ends only when team1score drops to zero or less, and its single-step advance also lands on
    /// step 17.
    /// </summary>
    private void WaitForVictory()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
            CurrentDisplayedStep = CurrentTutorialStep;
        else if (MatchManager.instance.team1score <= 0)
        {
            AnalyticsEventSender.SendTutorialStepEvent("Victory", 21, 1);
            AdvanceStep(1);
        }
    }

    /// <summary>
    /// Its body runs once. Setting _completed lets TutorialManager.Update, on its next frame, flag
    /// the profile, save it and drop this tutorial.
    /// </summary>
    private void EndTutorial()
    {
        if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            _completed = true;
            AnalyticsEventSender.SendTutorialStepEvent("Tutorial end (mainscreen)", 23, 1);
            NGNetworkManager.instance.GoBackButton();
        }
    }

    #region help methods

    /// <summary>
    /// Counts non-null points of the given type for which IsMine(0) holds. For example, amount 2
    /// with two such Energy points gives true; an amount of 0 or less is always true.
    /// </summary>
    private bool IsCaptured(CapturePoint.PointType type, int amount)
    {
        int capturedCount = 0;
        for (int i = 0; i < CapturePoint.capturePoints.Count; ++i)
        {
            CapturePoint point = CapturePoint.capturePoints[i];
            if (point == null)
                continue;

            if (point.type != type)
                continue;

            if (point.IsMine(0))
                capturedCount += 1;
        }

        return capturedCount >= amount;
    }

    private void SpawnEnemy()
    {
        Vector3 pos = BotAI.GetSpawnPosition();
        MatchManager.instance.SpawnBotAt((int)GameData.BotTeam.ENEMY, CharacterModule.CharacterManager.CharacterTypes.LIGHT_INFANTRY, 1, 1, pos, pos);
    }

    /// <summary>
    /// A non-zero wantedPosition counts as moving; a null squad never does.
    /// </summary>
    private bool isMoving(Squad squad)
    {
        if (squad == null)
            return false;

        SquadMovement movement = squad.movement;
        return movement.wantedPosition != Vector3.zero;
    }

    /// <summary>
    /// Example: three FRIENDLY squads give 2; with no friendly squads the result is -1.
    /// </summary>
    private int GetAmountOfPlayerSquads()
    {
        int amount = 0;
        foreach(Squad squad in Squad.allInstances)
        {
            if (squad.team == (int)GameData.BotTeam.FRIENDLY)
                amount++;
        }

        // because the captain is common squad in all match
        return amount - 1;
    }

    /// <summary>
    /// Counts only ENEMY-team squads whose isAlive flag is set.
    /// </summary>
    private int GetAmountOfEnemySquadsAlive()
    {
        int amount = 0;
        foreach(Squad squad in Squad.allInstances)
        {
            if (squad.team == (int)GameData.BotTeam.ENEMY && squad.isAlive)
                amount++;
        }
        return amount;
    }
    #endregion
}
