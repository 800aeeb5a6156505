/*
 * Drives the player character: taps queued from the input observer become dashes toward the
 * nearest enemy on the tapped side, resolved each frame by a small state machine (Idle, Running,
 * Recovering, Dead). Run picks the target and destination, Update moves the character and ends the
 * dash with Hit or Miss, and ChangeState applies the side effects of each transition. Equipped
 * item stats set range, reach, recovery time, hat block chance and the cooldowns of two special
 * moves (lightning and slowed time). The special moves and a hat block pause all enemies and hand
 * control to looping Spine animations, whose events later end them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;
using Com.LuisPedroFonseca.ProCamera2D;

public class CharacterController : MonoBehaviour
{
    public enum States
    {
        Idle,
        Recovering,
        Dead,
        Running
    }

    /// <summary>
    /// Set in Awake, so other scripts can reach the single player instance once it has woken.
    /// </summary>
    public static CharacterController player;

    public SkeletonAnimation anim;

    public ProCamera2DShake cameraShaker;

    public Dresser dresser;
    public GameObject head;
    public GameObject shadow;
    public GameObject hip;
    public bool hatOn;
    /// <summary>
    /// Read in Start and not read again anywhere in this class.
    /// </summary>
    private float headStartingY;

    /// <summary>
    /// Each entry is a tapped side, -1 for left or 1 for right, taken one at a time while Idle.
    /// </summary>
    public Queue<int> moveQueue = new Queue<int>();

    /// <summary>
    /// Facing direction, 1 for right and -1 for left; it multiplies every horizontal offset in Run.
    /// </summary>
    public int side = 1;

    private float cameraMovingTimer;
    public GameObject lightningEffect;
    
    public GameObject blockEffect;
    public GameObject slowTimeEffect;

    private Npc blockedNpc;
    public float slowTimeProccedTime;
    /// <summary>
    /// True while a special move or block pose is active, which disables further procs.
    /// </summary>
    public bool blockState;

    public GameObject cameraTarget;

    private bool timeSlowed;

    public States state;

    private float baseRecovery;

    public float lightningCooldown;
    public float slowTimeCooldown;

    public float lightningProcTime;
    public float slowTimeProcTime;

    public float hatBlockChance;

    #region Range  

    /// <summary>
    /// Horizontal distance at which a front enemy is close enough to attack the player.
    /// </summary>
    private float npcRange = 0.6f;

    public float baseRange = 4.15f;
    public float baseReach = 0.8f;

    /// <summary>
    /// Every dash covers its whole distance in about this many seconds of game time, however long
    /// the distance is.
    /// </summary>
    private const double moveTime = 0.05f;

    private Npc targetNpc;

    /// <summary>
    /// Decided in Run before the dash starts; it chooses between Hit and Miss when the destination
    /// is reached.
    /// </summary>
    private bool willHit;

    #endregion

    #region Run

    private float runTarget;
    private float runDistance;

    #endregion

    #region Recover
    public float recoverTime;
    #endregion

    private void Awake()
    {
        player = this;
    }

    void Start()
    {
        // Runs on every animation start and pushes track 0's end time out to int.MaxValue, so the
        // track itself is not ended by its end time.
        anim.state.Start += delegate (TrackEntry entry)
        {
            anim.state.Tracks.Items[0].trackEnd = int.MaxValue;
        };

        anim.state.Event += OnSpineEvent;

        // The shadow is detached so Update can pin it under the hip horizontally while staying at
        // the character's own height.
        shadow.transform.SetParent(null);

        Time.timeScale = 1;
        hatOn = true;
        headStartingY = head.transform.position.y;

        ObserverCenter.GetInstance().AddObserver("OnInput", "OnInputReceived", gameObject);

        baseReach = SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].reach;
        // Weapon stat 0 shifts range by 1/20 per point around 10, e.g. stat 10 gives 2 and stat 30
        // gives 3.
        baseRange = 2f + (SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(0) - 10) / 20f;

        // Each point of weapon stats 2 and 3 cuts 1.5 seconds off a 100 second cooldown, e.g. stat
        // 20 gives 70 seconds.
        lightningCooldown = 100 - SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(2) * 1.5f;
        slowTimeCooldown = 100 - SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(3) * 1.5f;

        hatBlockChance = SetupManager.items[SetupManager.data.itemCategories[1].equippedItemId].GetStat(0);
        // Hat stat 1 shortens recovery by 1/20 second per point above 10, e.g. stat 14 gives 0.5
        // seconds.
        baseRecovery = 0.7f - (SetupManager.items[SetupManager.data.itemCategories[1].equippedItemId].GetStat(1) - 10) / 20f;

        // Both special moves first become available one full cooldown after the level starts.
        slowTimeProcTime = slowTimeCooldown + Time.time;
        lightningProcTime = lightningCooldown + Time.time;

        anim.state.ClearTracks();
        anim.state.SetAnimation(0, ComboManager.instance.GetIdleString(), true);
    }

    private void OnInputReceived(int inputSide)
    {
        // In survival mode all taps are ignored until the three tutorials have been played.
        if (NpcManager.instance.isSurvival && (!SetupManager.tutorial1Played || !SetupManager.tutorial2Played || !SetupManager.tutorial3Played))
            return;

        if (state == States.Dead)
            return;

        // Procs are checked before the state gate, so a ready proc can fire even while Recovering;
        // the tap that fires it is consumed.
        if (CheckProcs())
            return;

        if (state != States.Idle && state != States.Running)
            return;

        // A tap during a pose, such as slowed time after input is re-enabled, ends the pose early,
        // restores the gear and resumes the enemies before queueing the move.
        if (blockState)
        {
            blockState = false;
            if (hatOn)
                dresser.SetHatVisible(true);

            dresser.SetWeaponVisible(true);
            NpcManager.instance.ContinueAllNpcs();
        }
       
        moveQueue.Enqueue(inputSide);
    }

    private void Update()
    {
        shadow.transform.position = new Vector3(hip.transform.position.x, transform.position.y, transform.position.z);

        // Eases the camera target back to the character after ChangeState nudges it for a hit.
        cameraTarget.transform.localPosition = Vector3.Lerp(cameraTarget.transform.localPosition, Vector3.zero, Time.deltaTime * 2);

        switch (state)
        {
            case States.Idle:
                if (moveQueue.Count > 0)
                    Run(moveQueue.Dequeue());
                else
                {
                    // Idle with no queued move still lets an adjacent enemy strike.
                    CheckIfGettingHit();
                }
                break;
            case States.Running:

                // A dash that will land cannot be interrupted by an enemy attack; a whiffing dash
                // can.
                if (!willHit)
                    CheckIfGettingHit();

                // Steps runDistance/moveTime per second; e.g. a 4 unit dash at 0.016 s per frame
                // moves 1.28 units.
                float xTarget = transform.position.x + (float)(runDistance * Time.deltaTime / moveTime);
                // True once the step reaches or passes the destination in the facing direction,
                // for either sign of side.
                if ((xTarget - runTarget) * side >= 0)
                {
                    xTarget = runTarget;
                    if (willHit)
                    {
                        Hit();
                    }
                    else
                    {
                        Miss();
                    }
                }
                transform.position = new Vector3(xTarget, transform.position.y, transform.position.z);
                break;
            case States.Recovering:
                if (Time.time > recoverTime)
                {
                    ChangeState(States.Idle);
                }
                CheckIfGettingHit();
                break;
            case States.Dead:
                break;
        }
    }

    private bool CheckProcs()
    {
        // No proc can start while another special pose is active.
        if (blockState)
            return false;

        // Lightning is checked first, so when both are ready it wins and slowed time waits for a
        // later tap; a stat of 0 disables each move.
        if (Time.time > lightningProcTime && SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(2) > 0)
        {
            ProcLightning();
            // The cooldown restarts from the moment of the proc.
            lightningProcTime = lightningCooldown + Time.time;
            return true;
        }
        else if (Time.time > slowTimeProcTime && SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId].GetStat(3) > 0)
        {
            ProcSlowTime();
            slowTimeProcTime = slowTimeCooldown + Time.time;
            return true;
        }

        return false;
    }

    private void CheckIfGettingHit()
    {
        Npc frontNpcLeft = NpcManager.instance.GetFrontNpc(-1);
        Npc frontNpcRight = NpcManager.instance.GetFrontNpc(1);

        if (frontNpcRight != null)
        {
            // The right enemy is checked first, so when both sides are in range only the right one
            // attacks this frame.
            if (frontNpcRight.transform.position.x - transform.position.x < npcRange)
            {
                frontNpcRight.TryHit();
                return;
            }
        }

        if (frontNpcLeft != null)
        {
            if (transform.position.x - frontNpcLeft.transform.position.x < npcRange)
            {
                frontNpcLeft.TryHit();
                return;
            }
        }

    }

    void Run(int runSide)
    {
        AudioManager.instance.PlaySwing();

        if (side != runSide)
        {
            side = runSide;
            anim.skeleton.FlipX = side == -1;
        }

        // The front enemy on the facing side is the default target.
        targetNpc = NpcManager.instance.GetFrontNpc(side);

        Npc oppositeNpc = NpcManager.instance.GetFrontNpc(-side);

        bool doHit = true;

        // A triggered blinker in front turns the tap into a failed attack instead of a dash.
        if (targetNpc != null && targetNpc.isBlinker && targetNpc.IsTriggered())
        {
            doHit = false;
        }

        // A triggered enemy behind takes priority: a blinker becomes the dash target, any other
        // kind punishes the tap.
        if (doHit && oppositeNpc != null && oppositeNpc.IsTriggered())
        {
            if (oppositeNpc.isBlinker)
            {
                targetNpc = oppositeNpc;
            }
            else
            {
                doHit = false;
                targetNpc = oppositeNpc;
            }
        }

        if (doHit)
        {
            if (targetNpc != null)
            {
                // A target already triggered is struck with a short 0.1 unit step and a guaranteed
                // hit.
                if (targetNpc.IsTriggered())
                {
                    runTarget = transform.position.x + side * 0.1f;
                    runDistance = runTarget - gameObject.transform.position.x;
                    willHit = true;
                    ChangeState(States.Running);
                    return;
                }

                runTarget = gameObject.transform.position.x + baseRange * side;

                float targetDistance = Mathf.Abs(targetNpc.gameObject.transform.position.x - gameObject.transform.position.x);

                // Out of range plus reach is a miss unless the enemy is marked, which lets marked
                // enemies be hit from any distance.
                if (targetDistance > baseRange + baseReach && !targetNpc.marked)
                {
                    willHit = false;
                }
                else
                {
                    // Already inside reach, only a 0.1 unit step is taken; otherwise the dash
                    // stops exactly reach short of the enemy.
                    if (targetDistance < baseReach)
                    {
                        runTarget = transform.position.x + side * 0.1f;
                    }
                    else
                    {
                        runTarget = targetNpc.transform.position.x - side * baseReach;
                    }
                    willHit = true;
                }
            }
            else
            {
                // With no enemy on that side the dash covers the full range and ends in a miss.
                runTarget = gameObject.transform.position.x + baseRange * side;
                willHit = false;
            }

            runDistance = runTarget - gameObject.transform.position.x;
            ChangeState(States.Running);
        }
        else
        {
            // The failed attack goes straight to Recovering and calls Hit on the enemy chosen
            // above.
            willHit = false;
            ChangeState(States.Recovering);
            targetNpc.Hit();
        }

        // The struck enemy is halted so the dash cannot overshoot it.
        if (willHit)
            targetNpc.Stop();
    }
    /// <summary>
    /// Ends a landing dash: the enemy is told it was hit and the character is ready for the next
    /// queued tap.
    /// </summary>
    private void Hit()
    {
        AudioManager.instance.playHitSound();
        targetNpc.GotHit();
        ChangeState(States.Idle);
    }
    /// <summary>
    /// Ends a whiffing dash with a camera shake and a recovery delay.
    /// </summary>
    private void Miss() {
        cameraShaker.ShakeUsingPreset(1);
        ChangeState(States.Recovering);
    }

    /// <summary>
    /// Once Dead nothing changes state again; every other transition applies its side effects
    /// before the new state is stored.
    /// </summary>
    private void ChangeState(States newState) {
        anim.state.TimeScale = 1;

        if(state != States.Dead)
        {
            if(newState == States.Recovering)
            {
                recoverTime = baseRecovery + Time.time;
                // Clearing the queue throws away taps made during the dash, so a miss cannot be
                // chained out of.
                moveQueue.Clear();
            }
            else if(newState == States.Dead)
            {
                moveQueue.Clear();
            }
            else if(newState == States.Running)
            {
                // willHit and targetNpc must be set before this call, since the enemy's reaction
                // is scheduled here 0.03 s ahead.
                if (willHit)
                {
                    targetNpc.Invoke("PlayGotHitAnimation", 0.03f);
                }

                anim.state.TimeScale = 1.2f;
                anim.state.ClearTracks();
                // Advances the combo; GetMovementType below reads the hit this call just selected,
                // so the order matters.
                anim.state.SetAnimation(0, ComboManager.instance.GetHitString(), false);
                // Idle is queued to follow the attack with a 0.8 second delay.
                anim.state.AddAnimation(0, ComboManager.instance.GetIdleString(), true, 0.8f);

                int movementType = ComboManager.instance.GetMovementType();
                if (movementType == 0)
                {
                    // Random.Range with ints excludes the upper bound, so the sideways nudge is 1
                    // or 2 units toward the facing side.
                    cameraTarget.transform.localPosition = new Vector3(side * (2 + Random.Range(-1,1)), 0, 0);
                }
                else if(movementType == 1)
                {
                    cameraTarget.transform.localPosition = new Vector3(0, 1, 0);
                }
                else
                {
                    cameraTarget.transform.localPosition = new Vector3(0, -1, 0);
                }
            }
            
            state = newState;
        }
        
    }

    /// <summary>
    /// Tells enemies to hold while a landing dash is under way or after the player has died.
    /// </summary>
    public bool NpcStopCheck()
    {
        if (state == States.Running && willHit || state == States.Dead)
            return true;
        return false;
    }
    public void GotHit(int hitSide, Npc npc = null)
    {
        // The character turns to face the side the attack came from.
        side = hitSide;

        anim.skeleton.FlipX = side == -1;

        // Random.Range(0, 100) yields 0 to 99, so with hatBlockChance 25 rolls 26 to 99 kill, 74
        // in 100; without a hat every hit kills.
        if(!hatOn || Random.Range(0, 100) > hatBlockChance)
        {
            anim.state.TimeScale = 1;
            // A pending end of slowed time is cancelled and run at once so time is back to normal
            // for the death.
            CancelInvoke("EndSlowTime");
            EndSlowTime();
            Time.timeScale = 1;

            if (npc != null)
            {
                // Blinkers map to the Down reaction set, brutes to attacker type 2, everything
                // else to combo-based reactions.
                if (npc.isBlinker)
                {
                    anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 1), false);
                }
                else if (npc.isBrute)
                {
                    anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 2), false);
                }
                else
                {
                    anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 0), false);
                }
            }
            else
            {
                anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 0), false);
            }

            cameraShaker.ShakeUsingPreset(0);
            Die();
        }
        else
        {
            
            if (npc != null && npc.isBlinker)
            {
                anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 1), false);
            }
            else if (npc != null && npc.isBrute)
            {
                anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 2), false);
            }
            else
            {
                anim.state.SetAnimation(0, ComboManager.instance.GetGotHitString(true, 0), false);
            }

            // A block starts the block pose against the attacker and drops the hat through
            // ProcBlock.
            ProcBlock(npc);

            dresser.DropItems();
        }
    }
    public void Die()
    {
        Time.timeScale = 1;
        AudioManager.instance.playGotHitSound();
        // Items drop 0.1 s later through Invoke, which needs DropItems to stay public by this
        // name.
        Invoke("DropItems", 0.1f);
        
        ObserverCenter.GetInstance().PostMessage("OnPlayerKilled", 0);
        ChangeState(States.Dead);
    }
    public void DropItems()
    {
        dresser.DropItems();
    }

    public void ProcLightning()
    {
        // Like the other procs, it freezes enemies, disables input, hides gear and loops a pose
        // until a Spine event ends it.
        blockState = true;
        InputManager.instance.gameObject.SetActive(false);
        dresser.SetHatVisible(false);
        dresser.SetWeaponVisible(false);
        anim.state.ClearTracks();
        anim.state.SetAnimation(0, "LightningGod", true);
        NpcManager.instance.StopAllNpcs();
        AudioManager.instance.playLightning();
        
        // A fade is already active during slowed time, so no second fade is started.
        if (!timeSlowed)
            FadeManager.GetInstance().FadeIn(1, 0.4f);
    }
    public void ProcSlowTime()
    {
        blockState = true;
        InputManager.instance.gameObject.SetActive(false);
        // Turning the effect off and on restarts it if it was already showing.
        slowTimeEffect.SetActive(false);
        dresser.SetHatVisible(false);
        dresser.SetWeaponVisible(false);

        anim.state.ClearTracks();
        anim.state.SetAnimation(0, "StopTime", true);
        slowTimeEffect.SetActive(true);

        NpcManager.instance.StopAllNpcs();
        AudioManager.instance.startSlow();
        FadeManager.GetInstance().FadeIn(1, 0.4f);
        timeSlowed = true;
    }

    public void EndSlowTime()
    {
        // The slowed time cooldown is counted from when the effect ends, not from when it began.
        slowTimeProcTime = slowTimeCooldown + Time.time;
        AudioManager.instance.endSlow();
        Time.timeScale = 1;
        FadeManager.GetInstance().FadeOut(1);
        slowTimeProccedTime = 0;
        timeSlowed = false;
    }

    public void ProcBlock(Npc npc)
    {
        blockState = true;
        blockEffect.SetActive(false);
        // Cancelling the attacker's pending invokes stops its scheduled actions from running
        // during the block.
        if (npc != null)
            npc.CancelInvoke();
        blockedNpc = npc;
        NpcManager.instance.StopAllNpcs();
        AudioManager.instance.playBlock();
        InputManager.instance.gameObject.SetActive(false);
        anim.state.ClearTracks();
        anim.state.SetAnimation(0, "Block", true);
        dresser.SetHatVisible(false);
        dresser.SetWeaponVisible(false);
        // After one block the hat is gone, so the next hit in GotHit kills.
        hatOn = false;

        if (!timeSlowed)
            FadeManager.GetInstance().FadeIn(1, 0.4f);
    }

    /// <summary>
    /// Each pose animation fires its event twice: Int 1 marks the strike point, any other value
    /// marks the end that restores normal play.
    /// </summary>
    public void OnSpineEvent(TrackEntry state, Spine.Event e)
    {
        if(e.Data.name == "lightningStrike")
        {
            if(e.Int == 1)
            {
                lightningEffect.SetActive(true);
                // The lightning strike is passed to NpcManager with the head as its origin.
                NpcManager.instance.StructLightning(head.gameObject);
                cameraShaker.ShakeUsingPreset(0);
                if (!timeSlowed)
                    FadeManager.GetInstance().FadeOut(0.5f);
            }
            else
            {
                lightningEffect.SetActive(false);
                InputManager.instance.gameObject.SetActive(true);
                anim.state.SetAnimation(0, ComboManager.instance.GetIdleString(), true);
                if (hatOn)
                    dresser.SetHatVisible(true);
                dresser.SetWeaponVisible(true);
                NpcManager.instance.ContinueAllNpcs();
                blockState = false;
            }
            
        }
        else if(e.Data.name == "stopTime")
        {
            if(e.Int == 1)
            {
                // Input comes back at this point, so a tap during the pose ends it through
                // OnInputReceived.
                Time.timeScale = 0.7f;
                slowTimeProccedTime = Time.time;
                Invoke("EndSlowTime", 7);

                InputManager.instance.gameObject.SetActive(true);
            }
            else
            {
                anim.state.SetAnimation(0, ComboManager.instance.GetIdleString(), true);
                NpcManager.instance.ContinueAllNpcs();
                blockState = false;
                if(hatOn)
                    dresser.SetHatVisible(true);
                dresser.SetWeaponVisible(true);
            }
        }
        else if(e.Data.name == "block")
        {
            if(e.Int == 1)
            {
                blockEffect.SetActive(true);
                cameraShaker.ShakeUsingPreset(0);
                // The attacker recorded by ProcBlock is struck back here.
                if (blockedNpc != null)
                    blockedNpc.LightningStruct(true);
                AudioManager.instance.playLightning();
                dresser.DropHat();

                InputManager.instance.gameObject.SetActive(true);

                if (!timeSlowed)
                    FadeManager.GetInstance().FadeOut(0.5f);
            }
            else
            {
                anim.state.SetAnimation(0, ComboManager.instance.GetIdleString(), true);
                NpcManager.instance.ContinueAllNpcs();
                dresser.SetWeaponVisible(true);
                blockState = false;
            }
        }
    }
}
