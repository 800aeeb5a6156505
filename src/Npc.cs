/*
 * Drives one enemy as it walks toward the centre, shows a range marker, reacts to the player's
 * hits and fades out after death. NpcManager creates it, calls Init with a side and speed, and
 * keeps it in a per-side list until Die or LightningStruct report it through OnNpcDead. Thugs die
 * on the first hit. Brutes and blinkers first enter Triggered through Block or Blink and die on a
 * second hit; if that hit does not come, a delayed Hit strikes the player. In survival mode,
 * unplayed tutorials freeze Time.timeScale and show tap hints until the player taps the matching
 * half of the screen.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using System;

public class Npc : MonoBehaviour
{
    /// <summary>
    /// Seconds a corpse keeps its colour, drifting toward the background colour, before the alpha
    /// fade in Update starts.
    /// </summary>
    const float corpseDecay = 1.5f;
    /// <summary>
    /// Triggered is the window after Block or Blink while the delayed Hit is still scheduled.
    /// </summary>
    enum States { Idle, Running, Dead, Hitting, Triggered}


    /// <summary>
    /// Time.time at which the dead fade begins, set by Die and LightningStruct.
    /// </summary>
    float decayTime;
    float speed;
    NpcManager manager;
    /// <summary>
    /// -1 for the left group, 1 for the right group; it picks the walking direction, the flip and
    /// the manager list.
    /// </summary>
    int side;

    States state = States.Running;

    /// <summary>
    /// Tint pushed to the renderer through a MaterialPropertyBlock, so the shared material is not
    /// changed; the dead branch fades it.
    /// </summary>
    Color col = Color.white;

    public bool isBlinker, isBrute;

    public SkeletonAnimation anim;
    public Renderer rend;
    public ParticleSystem blood;
    public ParticleSystem[] blinkParticles;
    public SpriteRenderer rangeMarker;
    public AudioSource audioSource;
    /// <summary>
    /// Set once this npc is the front one, in reach and the player is idle; while set, the marker
    /// is no longer recoloured by type.
    /// </summary>
    public bool marked;
    public GameObject shadow, hip, hitEffect, head;

    public void Init(NpcManager manager, int side, float speed)
    {
        anim.state.ClearTracks();
        // trackEnd of int.MaxValue keeps the one-shot entry from ending on its own. The looping
        // run is queued after a random 0 to 0.5 s delay so npcs spawned together do not step in
        // sync.
        anim.state.SetAnimation(0,GetRunAnimationName(isBlinker, isBrute),false).trackEnd = int.MaxValue;
        anim.state.AddAnimation(0, GetRunAnimationName(isBlinker, isBrute), true, UnityEngine.Random.Range(0f, .5f));
        if (isBlinker)
        {
            // Blinkers get a dark green tint; every other type is reset to white.
            col = new Color(20f / 255f, 40f / 255f, 7f / 255f,1f);
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetColor("_Color", col);
            rend.SetPropertyBlock(block);
        }
        else
        {
            col = Color.white;
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            block.SetColor("_Color", col);
            rend.SetPropertyBlock(block);
        }
        // Example: the manager passes its speed plus 2.5, so at manager speed 0 the npc walks 2.5
        // units per second and animates at 0.625. From npc speed 4 upward, playback is capped at
        // 1.
        float timeScale = speed / 4f;
        if (timeScale > 1f)
            timeScale = 1f;
        anim.timeScale = timeScale;
        state = States.Running;
        this.manager = manager;
        this.side = side;
        this.speed = speed;
        // Right-side npcs are flipped so they face left, toward the centre.
        anim.skeleton.flipX = side == 1;
    }

    private void Start()
    {
        if (!SetupManager.isRangeMarkersOn)
        {
            rangeMarker.gameObject.SetActive(false);
        }
        if (!SetupManager.isBloodRed)
        {
            blood.startColor = Color.black;
        }
        // The shadow is unparented, so it no longer follows this transform. Update places it by
        // hand, and Reset and the dead fade must destroy it separately.
        shadow.transform.SetParent(null);

        anim.state.SetAnimation(0, GetRunAnimationName(isBlinker, isBrute), false);
        anim.state.AddAnimation(0, GetRunAnimationName(isBlinker, isBrute), true, UnityEngine.Random.Range(0f, .5f));
    }

    private void Update()
    {
        if (shadow != null)
            shadow.transform.position = new Vector3(hip.transform.position.x, transform.position.y, transform.position.z);
        // Markers disappear for everyone once the player is dead.
        if (rangeMarker.gameObject.activeInHierarchy && CharacterController.player.state == CharacterController.States.Dead)
            rangeMarker.gameObject.SetActive(false);
        switch (state)
        {
            case States.Running:
                {
                    if (rangeMarker.gameObject.activeInHierarchy)
                    {
                        if (!marked)
                        {
                            // Only the front npc of either side can be marked, and only while the
                            // player is idle and the x distance is at most baseRange + baseReach.
                            // For example, with range 2 and reach 1, marking starts within 3
                            // units.
                            if (NpcManager.instance.GetFrontNpc(1) == this || NpcManager.instance.GetFrontNpc(-1) == this)
                            {
                                if (CharacterController.player.state == CharacterController.States.Idle)
                                {
                                    if (CharacterController.player.baseRange + CharacterController.player.baseReach >= Mathf.Abs(transform.position.x - CharacterController.player.transform.position.x))
                                    {
                                        marked = true;
                                        rangeMarker.color = Color.white;
                                        if (NpcManager.instance.isSurvival)
                                        {
                                            if (!SetupManager.tutorial3Played || !SetupManager.tutorial2Played)
                                            {
                                                // Tutorial pause: the hint is shown on this npc's
                                                // side. The taps that resume play are handled at the
                                                // end of Update.
                                                Time.timeScale = 0f;
                                                if (side == 1)
                                                {
                                                    NpcManager.instance.tapLeft.SetActive(false);
                                                    NpcManager.instance.tapRight.SetActive(true);
                                                }
                                                else
                                                {
                                                    NpcManager.instance.tapLeft.SetActive(true);
                                                    NpcManager.instance.tapRight.SetActive(false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // An unmarked marker that is white gets its type colour: green for
                        // blinker, red for brute, black for thug.
                        if (!marked)
                        {
                            if (rangeMarker.color == Color.white)
                            {
                                if (isBlinker)
                                {
                                    rangeMarker.color = Color.green;
                                }
                                else if (isBrute)
                                {
                                    rangeMarker.color = Color.red;
                                }
                                else
                                {
                                    rangeMarker.color = Color.black;
                                }
                            }
                        }
                    }
                    if (!CharacterController.player.NpcStopCheck())
                    {
                        // The -side factor makes right npcs move toward -x and left npcs toward
                        // +x, so both close in. Because it is scaled by deltaTime, a frozen
                        // timeScale stops them.
                        transform.position = transform.position + new Vector3(-side * speed, 0, 0) * Time.deltaTime;
                        if (!anim.valid)
                            anim.valid = true;
                    }
                    else
                    {
                        // While the player's NpcStopCheck holds, the npc stays in place and
                        // anim.valid is cleared.
                        if (anim.valid)
                            anim.valid = false;
                    }
                    break;
                }
            case States.Dead:
                {
                    // The current colour is reapplied every frame while dead.
                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                    block.SetColor("_Color", col);
                    rend.SetPropertyBlock(block);

                    if (Time.time > decayTime)
                    {
                        if (shadow != null)
                            Destroy(shadow);
                        // Alpha is lerped toward -1 rather than 0 so it actually crosses zero.
                        // With t = deltaTime, alpha follows roughly -1 + 2e^(-t) and reaches 0
                        // about 0.7 s after decayTime; Reset then destroys the npc.
                        col = Color.Lerp(col, new Color(col.r, col.g, col.b, -1f), Time.deltaTime);
                        if (col.a <= 0f)
                        {
                            Reset();
                        }
                        else
                        {
                            block.SetColor("_Color", col);
                        }
                    }
                    else
                    {
                        // Before decayTime, the tint approaches SetupManager.bgColor ten times
                        // faster than the later alpha fade.
                        col = Color.Lerp(col, SetupManager.bgColor, Time.deltaTime * 10f);
                    }
                    break;
                }
            // Idle, Hitting and Triggered npcs set anim.valid again, since the running branch may
            // have cleared it.
            default:
                if (!anim.valid)
                    anim.valid = true;
                break;
        }
        // Tutorial taps are read only while time is frozen. A living, untriggered right npc
        // resumes play on a right-half tap and queues move 1. A left npc resumes on a left-half
        // tap only when no right npc remains. A triggered blinker wants a left tap and a triggered
        // brute a right tap.
        if (NpcManager.instance.isSurvival)
        {
            if (!SetupManager.tutorial3Played || !SetupManager.tutorial2Played)
            {
                if (Time.timeScale == 0f)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        if(state != States.Triggered && state != States.Dead)
                        {
                            if (Input.mousePosition.x > Screen.width/2 && side == 1)
                            {
                                Time.timeScale = 1f;
                                CharacterController.player.moveQueue.Enqueue(1);
                                NpcManager.instance.tapLeft.SetActive(false);
                                NpcManager.instance.tapRight.SetActive(false);
                            }
                            else if (NpcManager.instance.GetFrontNpc(1) == null)
                            {
                                if (Input.mousePosition.x < Screen.width/2 && side == -1)
                                {
                                   
                                        Time.timeScale = 1f;
                                        CharacterController.player.moveQueue.Enqueue(-1);
                                        NpcManager.instance.tapLeft.SetActive(false);
                                        NpcManager.instance.tapRight.SetActive(false);
                                   
                                }
                            }
                        }
                        if(state == States.Triggered)
                        {
                            if (isBlinker)
                            {
                                if(Input.mousePosition.x < Screen.width / 2)
                                {
                                    Time.timeScale = 1f;
                                    CharacterController.player.moveQueue.Enqueue(-1);
                                    NpcManager.instance.tapLeft.SetActive(false);
                                    NpcManager.instance.tapRight.SetActive(false);
                                }
                            }
                            if (isBrute)
                            {
                                if (Input.mousePosition.x > Screen.width / 2)
                                {
                                    Time.timeScale = 1f;
                                    CharacterController.player.moveQueue.Enqueue(1);
                                    NpcManager.instance.tapLeft.SetActive(false);
                                    NpcManager.instance.tapRight.SetActive(false);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Records tutorial progress in SetupManager and PlayerPrefs. The first blinker or brute kill
    /// marks its tutorial played; a later kill sets its replay state to 2, so NpcManager.Start
    /// stops resetting it. A thug kill counts for tutorial 1 only on the left side.
    /// </summary>
    public void Die()
    {
        if (isBlinker)
        {
            if (!SetupManager.tutorial3Played)
            {
                SetupManager.tutorial3Played = true;
                PlayerPrefs.SetInt("tutorial3Played", 1);
            }
            else
            {
                if (SetupManager.tutorial3ReplayState != 2)
                {
                    SetupManager.tutorial3ReplayState = 2;
                    PlayerPrefs.SetInt("tutorial3ReplayState", 2);
                }
            }
        }
        else if (isBrute)
        {
            if (!SetupManager.tutorial2Played)
            {
                SetupManager.tutorial2Played = true;
                PlayerPrefs.SetInt("tutorial2Played", 1);
            }
            else
            {
                if (SetupManager.tutorial2ReplayState != 2)
                {
                    SetupManager.tutorial2ReplayState = 2;
                    PlayerPrefs.SetInt("tutorial2ReplayState", 2);
                }
            }
        }
        else
        {
            if (side == -1 && !SetupManager.tutorial1Played)
            {
                SetupManager.tutorial1Played = true;
                PlayerPrefs.SetInt("tutorial1Played", 1);
            }
        }

        // Special enemies are worth 2, thugs 1, and soul equals power. In survival, score is power
        // × ((variety − 1) / 2 + 1) plus the integer mastery. For example, a brute at variety 1.4
        // with mastery 3 scores 2 × 1.2 + 3 = 5.4.
        int power = 1;
        if(isBlinker || isBrute)
        {
            power = 2;
        }
        int soul = power;
        if (NpcManager.instance.isSurvival)
        {
            float v = NpcManager.instance.variety;
            v = (v - 1) / 2 + 1;
            ObserverCenter.GetInstance().PostMessage("OnEnemyKilled", new EnemyKillInfo(power * v + (int)SetupManager.mastery, soul));
        }
        else
        {
            ObserverCenter.GetInstance().PostMessage("OnEnemyKilled", new EnemyKillInfo(power, soul));
        }
        blood.Play();
        decayTime = Time.time + corpseDecay;

        state = States.Dead;
        // Leaving the manager list makes the next npc on this side the front one.
        manager.OnNpcDead(side, this);
    }

    /// <summary>
    /// Teleports next to the player at player.x − side / 1.5; a right blinker lands about 0.67
    /// units left of the player, and the reversed flip turns it back toward the player. Hit follows
    /// after 0.5 s, and in survival with tutorial 3 unplayed the game freezes after 0.25 s. Both
    /// delays are in scaled time.
    /// </summary>
    public void Blink()
    {
        if (NpcManager.instance.isSurvival)
        {
            if(!SetupManager.tutorial3Played) 
              Invoke("StopTime", .25f);
        }
        Invoke("Hit", .5f);
        anim.state.SetAnimation(0, "Blink", false).trackEnd = int.MaxValue;
        transform.position = CharacterController.player.transform.position - new Vector3(side / 1.5f , 0, 0);
        anim.skeleton.flipX = side == -1;
        state = States.Triggered;
        for (int i = 0; i < blinkParticles.Length; i++)
        {
            blinkParticles[i].Play();
        }
    }

    /// <summary>
    /// The left hint shows for a left npc or a triggered blinker, which has blinked onto the other
    /// side; otherwise the right hint shows.
    /// </summary>
    public void StopTime()
    {
        if (side == -1 || (isBlinker && state == States.Triggered))
        {
            NpcManager.instance.tapLeft.SetActive(true);
            NpcManager.instance.tapRight.SetActive(false);
        }
        else
        {
            NpcManager.instance.tapLeft.SetActive(false);
            NpcManager.instance.tapRight.SetActive(true);
        }
        Time.timeScale = 0f;
    }

    /// <summary>
    /// The brute's answer to a first hit: tracks are cleared so the block clip replaces the run,
    /// and Hit follows after 0.5 s unless a second hit cancels it.
    /// </summary>
    public void Block()
    {
        if (NpcManager.instance.isSurvival)
        {
            if (!SetupManager.tutorial2Played)
                Invoke("StopTime", .25f);
        }
        Invoke("Hit", .5f);
        anim.state.ClearTracks();
        anim.state.SetAnimation(0, "BruteBlock", false).trackEnd = int.MaxValue;
        state = States.Triggered;
    }

    /// <summary>
    /// Any pending Hit or StopTime is cancelled first. A thug dies outright. A triggered brute or
    /// blinker dies; an untriggered one starts Blink or Block instead.
    /// </summary>
    public void GotHit()
    {
        anim.timeScale = 1f;
        CancelInvoke();
        if (isBlinker)
            AudioManager.instance.PlayBlinkerScream(audioSource);
        else if (isBrute)
            AudioManager.instance.PlayBruteScream(audioSource);
        else
            AudioManager.instance.PlayThugScream(audioSource);
        rangeMarker.gameObject.SetActive(false);
        if (isBrute || isBlinker)
        {
            if(state == States.Triggered)
            {
                Die();
            }
            else if (isBlinker)
            {
                Blink();
            }
            else
            {
                Block();
            }
        }
        else
        {
            Die();
        }
    }

    /// <summary>
    /// Plays on track 1 after clearing all tracks. Brutes and blinkers play it only while
    /// Triggered; untriggered ones show their Blink or Block clip instead.
    /// </summary>
    public void PlayGotHitAnimation()
    {
        anim.timeScale = 1f;
        if (isBrute || isBlinker)
        {
            if (state == States.Triggered)
            {
                anim.state.ClearTracks();
                if (isBrute)
                {
                    anim.state.SetAnimation(1, "BruteGotHit", false).trackEnd = int.MaxValue;
                }
                else
                {
                    anim.state.SetAnimation(1, ComboManager.instance.GetGotHitString(false, 0), false).trackEnd = int.MaxValue;
                }
            }
        }
        else
        {
            anim.state.ClearTracks();
            anim.state.SetAnimation(1, ComboManager.instance.GetGotHitString(false, 0), false).trackEnd = int.MaxValue;
        }
    }

    public void ProcHitEffect()
    {
        // The effect sits 0.5 units toward this npc's side and 0.5 below the head. Turning it off
        // and on restarts it even if it is still active.
        hitEffect.transform.position = head.transform.position - new Vector3(side*-.5f,.5f, 0);
        hitEffect.SetActive(false);
        hitEffect.SetActive(true);
    }

    /// <summary>
    /// A triggered npc keeps its state but loses its pending Hit. Any other living npc becomes Idle
    /// and so stops walking.
    /// </summary>
    public void Stop()
    {
        if (state == States.Triggered)
            CancelInvoke("Hit");
        else if(state != States.Dead)
            state = States.Idle;
    }

    /// <summary>
    /// Only Idle returns to Running; a triggered npc whose Hit was cancelled is not rescheduled.
    /// </summary>
    public void Continue()
    {
        if (state == States.Idle)
            state = States.Running;
    }

    /// <summary>
    /// Runs only while both this npc and the player are alive, and every branch sets Hitting.
    /// </summary>
    public void Hit()
    {
        anim.timeScale = 1f;
        if (state != States.Dead && CharacterController.player.state != CharacterController.States.Dead)
        {
            anim.state.ClearTracks();
            if (isBlinker && IsTriggered())
            {
                state = States.Hitting;
                anim.state.SetAnimation(0, "BlinkHit", false).trackEnd = int.MaxValue;

                // After blinking, the blinker stands on the other side, so the player is hit from
                // -side.
                CharacterController.player.GotHit(-side, this);
            }
            else
            {
                state = States.Hitting;
                if (isBlinker)
                {
                    anim.state.SetAnimation(0, "DaggerAttack0_1", false).trackEnd = int.MaxValue;
                    // Replay state 1 means a tutorial enemy reached the player. NpcManager.Start
                    // then clears the played flag so the tutorial runs again; state 2 is left
                    // alone.
                    if (SetupManager.tutorial3ReplayState != 2)
                        SetupManager.tutorial3ReplayState = 1;
                }
                else if (isBrute)
                {
                    anim.state.SetAnimation(0, "BruteHit", false).trackEnd = int.MaxValue;
                    if (SetupManager.tutorial2ReplayState != 2)
                        SetupManager.tutorial2ReplayState = 1;
                }
                else
                    anim.state.SetAnimation(0, ComboManager.instance.GetHitString("Fist"), false).trackEnd = int.MaxValue;
                CharacterController.player.GotHit(side, this);
            }
        }
    }

    /// <summary>
    /// The shadow is destroyed separately because it was unparented in Start.
    /// </summary>
    public void Reset()
    {
        if (shadow != null)
            Destroy(shadow);
        Destroy(gameObject);
    }

    public bool IsTriggered()
    {
        if (state == States.Triggered)
            return true;
        return false;
    }

    public bool CanHit()
    {
        if (state == States.Running)
            return true;
        return false;
    }

    /// <summary>
    /// Attacks only from Running; Idle, Triggered, Hitting and Dead npcs ignore it.
    /// </summary>
    public void TryHit()
    {
        if (CanHit())
        {
            Hit();
        }
    }

    /// <summary>
    /// Instant kill: no blood and no tutorial flags, but the same score as Die. State becomes Dead
    /// before the npc is reported, so the fade in Update takes over.
    /// </summary>
    public void LightningStruct(bool hatBlock = false)
    {
        anim.timeScale = 1f;
        CancelInvoke();
        state = States.Dead;
        rangeMarker.gameObject.SetActive(false);
        int power = 1;
        if (isBlinker || isBrute)
        {
            power = 2;
        }
        int soul = power;
        if (NpcManager.instance.isSurvival)
        {
            float v = NpcManager.instance.variety;
            v = (v - 1) / 2 + 1;
            ObserverCenter.GetInstance().PostMessage("OnEnemyKilled", new EnemyKillInfo(power * v + (int)SetupManager.mastery, soul));
        }
        else
        {
            ObserverCenter.GetInstance().PostMessage("OnEnemyKilled", new EnemyKillInfo(power, soul));
        }
        {
            // A random 0.5 to 1 playback speed keeps a struck group from animating in unison.
            anim.state.TimeScale = UnityEngine.Random.Range(.5f, 1f);
            anim.state.SetAnimation(0, "LightningStruct", false).trackEnd = int.MaxValue;
            decayTime = Time.time + corpseDecay;
            manager.OnNpcDead(side, this);
        }
    }

    /// <summary>
    /// Plain thugs use the "BlinkerRun" clip as well.
    /// </summary>
    public string GetRunAnimationName(bool isBlinker, bool isBrute)
    {
        if (isBlinker)
            return "BlinkerRun";
        else if (isBrute)
            return "BruteRun";
        else
            return "BlinkerRun"; 
    }

}

/// <summary>
/// Payload posted with "OnEnemyKilled", carrying the score and the soul count.
/// </summary>
class EnemyKillInfo
{
    public float score;
    public int soul;

    public EnemyKillInfo(float score, int soul)
    {
        this.score = score;
        this.soul = soul;
    }
}
