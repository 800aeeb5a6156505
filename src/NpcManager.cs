/*
 * Spawns and tracks enemy waves on both sides of a central anchor. Each side keeps a list in spawn
 * order, so element 0 is the nearest npc. When both lists are empty and isActive is set, Update
 * spawns fixed tutorial enemies in survival until all three tutorials are played, and a random
 * wave from CreateWaveString otherwise. SpawnNewWave turns that string into per-side slots and
 * raises variety and speed; SetDifficulty derives the same two values from a level count. Npcs
 * leave their list through OnNpcDead, and GetFrontNpc returns the first one per side.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

public class NpcManager : MonoBehaviour {

    /// <summary>
    /// Slots are 2 units apart, so slot 19 lies 38 units beyond spawnDistance.
    /// </summary>
    const int npcSlotCount = 20;
    const int spawnDistance = 12;
    const float minInterval = 2f;
    const int progressStoneWaves = 10;
    public static NpcManager instance;

    public GameObject anchor;

    public GameObject thugPrefab, blinkerPrefab, brutePrefab;

    public FastPool thugPool, blinkerPool, brutePool;

    /// <summary>
    /// Index 0 holds the left npcs, index 1 the right ones.
    /// </summary>
    List<Npc>[] npcs = new List<Npc>[2];

    GameObject[] groupObject = new GameObject[2];

    public bool isActive, isTutorial;
    public float speed, variety;

    public int numberOfWaves;

    public bool isSurvival;

    public GameObject tapRight, tapLeft;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        numberOfWaves = 0;
        SetDifficulty((int)SetupManager.mastery);
        npcs[0] = new List<Npc>();
        npcs[1] = new List<Npc>();
        for(int i = 0; i<2;i++)
        {
            if(groupObject[i] == null)
            {
                groupObject[i] = new GameObject();
            }
        }
        groupObject[0].transform.position = anchor.transform.position - new Vector3(spawnDistance, 0, 0);
        groupObject[1].transform.position = anchor.transform.position + new Vector3(spawnDistance, 0, 0);
        // Replay state 1 is set by Npc.Hit when a tutorial enemy reached the player; clearing the
        // played flag replays that tutorial.
        if(SetupManager.tutorial2ReplayState == 1)
        {
            SetupManager.tutorial2ReplayState = 0;
            SetupManager.tutorial2Played = false;
        }
        if (SetupManager.tutorial3ReplayState == 1)
        {
            SetupManager.tutorial3ReplayState = 0;
            SetupManager.tutorial3Played = false;
        }
    }

    public void Continue()
    {
        isActive = true;
    }
    public void Pause()
    {
        // Also drops a Continue still scheduled by Invoke.
        CancelInvoke("Continue");
        isActive = false;
    }

    public int GetNpcCount()
    {
        return npcs[0].Count + npcs[1].Count;
    }

    void Update()
    {
        if (isSurvival)
        {
            // Range markers are forced on while any tutorial remains.
            if (!SetupManager.tutorial1Played || !SetupManager.tutorial2Played || !SetupManager.tutorial3Played)
            {
                SetupManager.isRangeMarkersOn = true;
            }
        }
        if (GetNpcCount() == 0 && isActive)
        {
            if (isSurvival && (!SetupManager.tutorial1Played || !SetupManager.tutorial2Played || !SetupManager.tutorial3Played))
            {
                // Tutorial npcs spawn at manager speed 0, so they walk at 2.5.
                speed = 0f;
                if (!SetupManager.tutorial1Played)
                {
                    variety = 0f;
                    // This fixed string puts one thug in left slot 1 and one in right slot 0; see
                    // the indexing in SpawnNewWave.
                    SpawnNewWave("00000000000000000010 | 10000000000000000000");
                }
                else if (!SetupManager.tutorial2Played)
                {
                    if (variety == 0f)
                        variety = 1f;
                    // A single npc goes straight to right slot 0, so numberOfWaves, speed and
                    // variety do not advance.
                    SpawnNpc(1, 0, '2');
                }
                else if (!SetupManager.tutorial3Played)
                {
                    if (variety == 0f)
                        variety = 1f;
                    SpawnNpc(1, 0, '3');
                }
            }
            else
            {
                SpawnNewWave(CreateWaveString());
            }
        }
    }

    /// <summary>
    /// Builds "left | right", 20 characters per side. Slot j*5+i splits each side into four groups
    /// of five; slots 0, 5, 10 and 15 are always thugs or specials, and a few extra slots are
    /// filled at random.
    /// </summary>
    public string CreateWaveString()
    {
        //0 = N/A, 1 = Thug, 2 = Brute, 3 = Assassin
        float v = (int)variety;
        if (v > 3f)
            v = 3f;
        int[] leftSlots = new int[npcSlotCount];
        int[] rightSlots = new int[npcSlotCount];
        // Extra npcs beyond the fixed four. At variety 1.3, v = 1 and Range(6f, 8f) usually
        // truncates to 6 or 7, giving 1 or 2 extras; at variety 3 or more, Range(8f, 11f) gives
        // about 3 to 5.
        int leftAmount = (int)UnityEngine.Random.Range(5f + v, 7f + (int)(v * 1.5f));
        leftAmount -= 5;
        int lowerOrderAmt = 15;
        string leftWave = "";
        for (int i = 0; i < 5; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                if (i == 0)
                {
                    leftSlots[j * 5] = 1;
                }
                else
                {
                    // The integer Range excludes its maximum, so a slot is filled with chance
                    // 1/(lowerOrderAmt − leftAmount). lowerOrderAmt drops by one per draw, so the
                    // chance rises as fewer draws remain.
                    if (leftAmount > 0 && UnityEngine.Random.Range(0, lowerOrderAmt - leftAmount) == 0)
                    {
                        lowerOrderAmt--;
                        leftAmount--;
                        leftSlots[j * 5 + i] = 1;
                    }
                    else
                    {
                        lowerOrderAmt--;
                        leftSlots[j * 5 + i] = 0;
                    }
                }
            }
        }
        for (int i = 0; i < npcSlotCount; i++)
        {
            char c = '0';
            if (leftSlots[i] == 1)
            {
                // Percent chance of a special enemy, capped at 70. At variety 1 it is 1.9² + 3 =
                // 6.61, so rand 0 to 6 qualifies: even numbers give a brute, odd ones a blinker.
                // Below 4 every npc is a thug.
                v = (variety + .9f) * (variety + .9f) + 3f;
                if (v > 70f)
                    v = 70f;
                c = '1';
                if (v >= 4f)
                {
                    int rand = UnityEngine.Random.Range(0, 100);
                    if (rand < v)
                    {
                        if (rand % 2 == 0)
                            c = '2';
                        else
                            c = '3';
                    }
                }
            }
            // Prepending puts slot 0 at the right end of the left half, next to the separator.
            leftWave = c + leftWave;
        }
        v = (int)variety;
        int rightAmount = (int)UnityEngine.Random.Range(5f + v, 7f + (int)(v * 1.5f));
        rightAmount -= 5;
        lowerOrderAmt = 15;
        string rightWave = "";
        // The right side runs i downward but fills the same slot pattern.
        for (int i = npcSlotCount / 4 - 1; i >= 0; i--)
        {
            for (int j = 0; j < 4; j++)
            {
                if (i == 0)
                {
                    rightSlots[j * 5] = 1;
                }
                else
                {
                    if (rightAmount > 0 && UnityEngine.Random.Range(0, lowerOrderAmt - rightAmount) == 0)
                    {
                        lowerOrderAmt--;
                        rightAmount--;
                        rightSlots[j * 5 + i] = 1;
                    }
                    else
                    {
                        lowerOrderAmt--;
                        rightSlots[j * 5 + i] = 0;
                    }
                }
            }
        }
        for (int i = 0; i < npcSlotCount; i++)
        {
            char c = '0';
            if (rightSlots[i] == 1)
            {
                v = (variety + .9f) * (variety + .9f) + 3f;
                if (v > 70f)
                    v = 70f;
                c = '1';
                if (v >= 4)
                {
                    int rand = UnityEngine.Random.Range(0, 100);
                    if (rand < v)
                    {
                        if (rand % 2 == 0)
                            c = '2';
                        else
                            c = '3';
                    }
                }
            }
            // Appending puts slot 0 first after the separator.
            rightWave = rightWave + c;
        }
        return leftWave + " | " + rightWave;
    }

    public void SpawnNewWave(string waveString)
    {
        numberOfWaves++;
        // Only strings of length 43 (20 + " | " + 20) spawn anything, but every call still counts
        // as a wave.
        if (waveString.Length == npcSlotCount * 2 + 3)
        {
            for (int i = 0; i < npcSlotCount; i++)
            {
                int n = npcSlotCount + 1;

                // With n = 21, the left side reads character 19 − i and the right side reads 23 +
                // i, so slot 0 on both sides is the character beside " | ".
                SpawnNpc(-1, i, waveString[n - 2 - i]);
                SpawnNpc(1, i, waveString[n + 2 + i]);

            }
            variety += .1f;
            // Per-wave speed steps, capped at 4: 0→1→1.5→2→2.1→…→3.1→3.5→3.9→4.
            if (speed < 1)
                speed += 1f;
            else if (speed < 2)
                speed += .5f;
            else if (speed < 3)
                speed += .1f;
            else
                speed += .4f;
            if (speed > 4)
                speed = 4;
        }
    }

    public void UseProgressStone()
    {
        // Jumps difficulty 10 waves past the current count.
        SetDifficulty(numberOfWaves + progressStoneWaves);
    }

    /// <summary>
    /// Recomputes from scratch, with variety = 1 + 0.1 × level and gentler speed steps than
    /// SpawnNewWave. Example: level 3 gives speed 0.5, 1, 1.25 and variety 1.3.
    /// </summary>
    public void SetDifficulty(int level)
    {
        variety = 1;
        speed = 0f;
        numberOfWaves = level;
        for(int i = 0; i < level;i++)
        {
            variety += .1f;
            if (speed < 1)
                speed += .5f;
            else if (speed < 2)
                speed += .25f;
            else if (speed < 3)
                speed += .05f;
            else
                speed += .02f;
            if (speed > 4)
                speed = 4;
        }
    }

    void SpawnNpc(int side, int index, char type)
    {
        if (type != '0')
        {
            Npc n = null;
            // x = anchor + side × (12 + 2 × index) plus a random 0 to 0.7 that always points
            // toward +x; y and z are 0.
            Vector3 pos = new Vector3(anchor.transform.position.x + side * spawnDistance + UnityEngine.Random.Range(0f, .7f) + side * 2f * index, 0, 0);
            switch (type)
            {
                case '1': //Thug
                    {
                        GameObject g = Instantiate(thugPrefab, pos, Quaternion.identity);
                        n = g.GetComponent<Npc>();
                        break;
                    }
                case '2':
                    {
                        GameObject g = Instantiate(brutePrefab, pos, Quaternion.identity);
                        n = g.GetComponent<Npc>();
                        break;
                    }
                case '3':
                    {
                        GameObject g = Instantiate(blinkerPrefab, pos, Quaternion.identity);
                        n = g.GetComponent<Npc>();
                        break;
                    }
            }
            n.Init(this, side, speed + 2.5f);
            // Lists grow in slot order, and SpawnNewWave walks index upward, so element 0 is the
            // nearest npc.
            if (side == -1)
                npcs[0].Add(n);
            else
                npcs[1].Add(n);
        }
    }

    public Npc GetFrontNpc(int side)
    {
        if (side == -1)
        {
            if (npcs[0].Count > 0)
                return npcs[0][0];
        }
        else
        {
            if (npcs[1].Count > 0)
                return npcs[1][0];
        }
        return null;
    }

    public void OnNpcDead(int side, Npc n)
    {
        if (side == -1)
            side = 0;
        else
            side = 1;
        
           
        // Remove keeps the order of the rest, so the next-nearest npc becomes the front.
        npcs[side].Remove(n);
        
    }

    public void StructLightning(GameObject target)
    {
        // The loop ends because each LightningStruct calls OnNpcDead, which removes element 0.
        while(npcs[0].Count > 0)
        {
            npcs[0][0].LightningStruct();
        }
        while (npcs[1].Count > 0)
        {
            npcs[1][0].LightningStruct();
        }
    }

    /// <summary>
    /// Pairs Npc.Stop with a frozen Spine clock; ContinueAllNpcs undoes both, but a triggered npc's
    /// cancelled Hit stays cancelled.
    /// </summary>
    public void StopAllNpcs()
    {
        foreach(Npc n in npcs[0])
        {
            n.Stop();
            n.anim.state.TimeScale = 0f;
        }

        foreach (Npc n in npcs[1])
        {
            n.Stop();
            n.anim.state.TimeScale = 0f;
        }
    }
	
    public void ContinueAllNpcs()
    {
        foreach (Npc n in npcs[0])
        {
            n.Continue();
            n.anim.state.TimeScale = 1f;
        }

        foreach (Npc n in npcs[1])
        {
            n.Continue();
            n.anim.state.TimeScale = 1f;
        }
    }

}
