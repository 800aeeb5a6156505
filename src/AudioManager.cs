/*
 * Plays all menu, combat and music audio from a persistent singleton. Effects are gated on soundOn
 * and music on musicOn, and both flags are saved in PlayerPrefs. Awake keeps the first instance
 * and calls Initialize, which reads the saved flags and sets the soundtrack volume. Callers
 * trigger clips through the play methods, each of which assigns a clip to one of several
 * AudioSources and plays it. Update ties combat pitch to time scale and chains soundtrack clips.
 * startSlow and endSlow work as a pair, since the looped slow sound only stops in endSlow.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {

    public static AudioManager instance;
    public bool soundOn, musicOn;
    public AudioClip buttonClip,scrollClip,menuClip,gameClip,bossMusic,startingClip,endingClip,shieldClip,lightningClip,slowClip,slowEnd,slowContinuedClip;
    public AudioClip[] axeHitClips,swordHitClips,unarmedHitClips,clawHitClips,daggerHitClips,polearmHitClips,thugScreamClips,blinkerScreamClips,bruteScreamClips,swingClips;
    public AudioClip[] weaponFireClips, weaponShockClips;
    public AudioClip[] soundtrackList;
    public int currentSoundtrackIndex=0;
    AudioSource audioSource;
    public AudioSource hitSource, swingSource, weaponEffectSource, soundtrackSource, effect1Source,effect2Source;
    string activeSoundTrack;
    public bool isSlowOn;

    void Awake()
    {
        GameObject imoObj = new GameObject("AdsBridge");
        imoObj.AddComponent<ImoAds>();
        GameObject obj = Instantiate(imoObj);
        obj.name = "AdsBridge";
        ImoAds.getInstance().InitPlugin();

        if (instance != null)
        {
            Destroy(gameObject);
        }else{
            DontDestroyOnLoad(gameObject);
            instance = this;
            Initialize();
        }
    }

    public bool toggleSound()
    {
        soundOn = !soundOn;
        if(soundOn == true)
        {
            PlayerPrefs.SetInt("soundOn", 1);
        }
        else
        {
            PlayerPrefs.SetInt("soundOn", 0);
        }
        return soundOn;
    }

    public bool toggleMusic()
    {

        musicOn = !musicOn;
        if (musicOn == true)
        {
            // 0.2 is the playing volume. Muting sets the volume to 0 rather than stopping the
            // source, and Update only queues new tracks while musicOn is true.
            soundtrackSource.volume = 0.2f;
            PlayerPrefs.SetInt("musicOn",1);
        }
        else
        {
            soundtrackSource.volume = 0;
            PlayerPrefs.SetInt("musicOn", 0);
        }
        return musicOn;
    }

    public void Initialize()
    {
        audioSource = GetComponent<AudioSource>();
        // Missing keys default to 1, so sound and music start on for a new player.
        soundOn = PlayerPrefs.GetInt("soundOn", 1) == 1;
        musicOn = PlayerPrefs.GetInt("musicOn", 1) == 1;
        if(musicOn){
            soundtrackSource.volume = 0.2f;
        }
        else{
            soundtrackSource.volume = 0;
        }
    }

    public void playButtonSound()
    {
        if(soundOn)
        {
            audioSource.clip = buttonClip;
            audioSource.Play();
        }
    }
    public void playScrollSound()
    {
        if (soundOn)
        {
            audioSource.clip = scrollClip;
            audioSource.Play();
        }
    }
    public void playSwingSound(int weaponType)
    {
        if (soundOn)
        {
            swingSource.clip = swingClips[Random.Range(0, swingClips.Length)];
            swingSource.Play();
        }
    }

    public void PlaySwing()
    {
        if (soundOn)
        {
            swingSource.clip = swingClips[Random.Range(0, swingClips.Length)];
            swingSource.Play();
        }
    }

    public void playHitSound()
    {
        if(soundOn)
        {
            // The hit clip set follows the equipped item of category 0. Its subCategory picks the
            // set, and any value outside 0 to 4 keeps the unarmed set.
            SetupManager.Item item = SetupManager.items[SetupManager.data.itemCategories[0].equippedItemId];

            int subCat = item.subCategory;
            bool isFist = item.id == "fist1";

            AudioClip[] audioClips = unarmedHitClips;
            switch (subCat)
            {
                case 0:
                    // Subcategory 0 covers claws and the bare fist; the item with id fist1 uses
                    // the unarmed clips.
                    if (!isFist)
                        audioClips = clawHitClips;
                    break;
                case 1:
                    audioClips = daggerHitClips;
                    break;
                case 2:
                    audioClips = swordHitClips;
                    break;
                case 3:
                    audioClips = axeHitClips;
                    break;
                case 4:
                    audioClips = polearmHitClips;
                    break;
            }

            // Random.Range with ints excludes the upper bound, so every clip in the array can be
            // chosen and the index stays below Length.
            hitSource.clip = audioClips[Random.Range(0, audioClips.Length)];

            hitSource.Play();
        }
    }

    public void playGotHitSound()
    {
        if (soundOn)
        {
            AudioClip[] audioClips = unarmedHitClips;

            hitSource.clip = audioClips[Random.Range(0, audioClips.Length)];

            hitSource.Play();

            // Taking a hit plays an unarmed impact on hitSource and a thug scream on swingSource
            // together, cutting off any swing clip still playing.
            swingSource.clip = thugScreamClips[Random.Range(0, thugScreamClips.Length)];
            swingSource.Play();
        }
    }

    public void PlayThugScream(AudioSource source)
    {
        if (soundOn)
        {
            source.clip = thugScreamClips[Random.Range(0, thugScreamClips.Length)];
            source.Play();
        }
    }

    public void PlayBlinkerScream(AudioSource source)
    {
        if (soundOn)
        {
            source.clip = blinkerScreamClips[Random.Range(0, blinkerScreamClips.Length)];
            source.Play();
        }
    }

    public void PlayBruteScream(AudioSource source)
    {
        if (soundOn)
        {
            source.clip = bruteScreamClips[Random.Range(0, bruteScreamClips.Length)];
            source.Play();
        }
    }

    public void playStarting()
    {
        if (soundOn)
        {
            effect1Source.clip = startingClip;
            effect1Source.Play();
        }
    }

    public void playEnding()
    {
        if (soundOn)
        {
            effect1Source.clip = endingClip;
            effect1Source.Play();
        }
    }

    void Update()
    {
        if (soundOn)
        {
            // Hit and swing sounds follow time scale, so at a timeScale of 0.5 they play at half
            // pitch, an octave lower.
            float pitch = Time.timeScale;
            hitSource.pitch = pitch;
            swingSource.pitch = pitch;
        }

        if (musicOn)
        {
            // A new track is chosen only once the previous one ends, so music is a chain of random
            // clips rather than a loop.
            if (!soundtrackSource.isPlaying)
            {
                // During play the index range moves with NpcManager speed. With speed 1 the range
                // is 3 to 6, giving index 3, 4 or 5. The float is truncated, so speed 1.7 gives
                // the same range.
                if (NpcManager.instance != null)
                    soundtrackSource.clip = soundtrackList[Random.Range((int)(NpcManager.instance.speed + 2), (int)(NpcManager.instance.speed + 5))];
                else
                    soundtrackSource.clip = soundtrackList[Random.Range(0, 3)];
                soundtrackSource.Play();
            }
        }
    }

    public void playGruntSound()
    {
        if (soundOn)
        {
            // Replays whatever clip swingSource last held, without choosing a new one.
            swingSource.Play();
        }
    }
    public void playBlock()
    {
        if (soundOn)
        {
            effect1Source.clip = shieldClip;
            effect1Source.Play();
        }
    }

    public void playLightning()
    {
        if (soundOn)
        {
            effect1Source.clip = lightningClip;
            effect1Source.Play();
        }
    }

    public void startSlow()
    {
        // The flag is set even with sound off, so it tracks the slow state apart from audio.
        isSlowOn = true;
        if (soundOn)
        {
            effect2Source.clip = slowContinuedClip;
            effect2Source.loop = true;
            effect2Source.Play();
            effect1Source.clip = slowClip;
            effect1Source.Play();
        }
    }
    public void endSlow()
    {
        isSlowOn = false;
        // Stopping the loop is not gated on soundOn, so a loop started before sound was turned off
        // still ends here.
        effect2Source.loop = false;
        effect2Source.Stop();
        if (soundOn)
        {
            effect1Source.clip = slowEnd;
            effect1Source.Play();
        }
    }
}
