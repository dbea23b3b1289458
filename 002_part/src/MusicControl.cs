/*
 * Plays background music from named clip lists, crossfading between two audio sources. PlayAmbient
 * picks a list by name. If music is already playing, it only zeroes the song timer and lets Update
 * do the switch; otherwise it starts audio1 directly. Update swaps current and last, starts a
 * random clip on the new current through setupCurrent, and fades out or stops the old source. A
 * request made before Start is kept in static fields and replayed by Start. tuneVolume lowers or
 * restores the current source's volume with tweens.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicControl : MonoBehaviour {
	
	public AudioClip[] musicTown;
	public AudioClip[] musicDungeon;
	public AudioClip[] musicTavern;
	public AudioClip[] musicMap;
	public AudioClip[] musicMenu;
	public AudioClip[] musicBattle;
	public AudioClip[] musicRest;
	public AudioClip[] musicTrade;
	public AudioClip[] musicTemple;
	public AudioClip[] musicLoading;
	public AudioClip[] musicLevelup;
	
    private AudioClip[] ambient;
    public string currentAmbient = string.Empty;
	
    public AudioSource audio1;
    public AudioSource audio2;

    private AudioSource last;
    private AudioSource current;
    public bool forceNextSong;

    public float vol = 0.4f;

    /// <summary>
    /// The reduced level used while music is tuned down.
    /// </summary>
    private float tunedownvolume = 0.04f;

    public static float volume {
	    get {
		    return mInst.vol;
	    }
	    set {
		    // The setting is scaled to the range 0 to 0.4. For example, setting 0.5 stores 0.2,
		    // and the getter then returns 0.2, not 0.5.
		    mInst.vol = Mathf.Clamp01(value) * 0.4f;
		    mInst.updateVolume();
	    }
    }

    private float playNextSong;
    private bool playing;
    private static bool savedImmediate;
    private static string toStartWith = string.Empty;

    public static MusicControl mInst;
    private bool tuneddown;

    private Dictionary<string, AudioClip[]> musicChoice;

    public void tuneVolume(bool down) {
	    if (down && !tuneddown) {
		    tuneddown = true;
		    // Fades down only when the reduced level is below the current setting; if vol is
		    // already 0.04 or less, nothing changes.
		    if (playing && current && current.enabled && tunedownvolume < vol) {
			    TweenVolume tv = TweenVolume.Begin(current.gameObject, 2f, tunedownvolume);
			    tv.method = UITweener.Method.EaseOut;
		    }
	    } else if (!down && tuneddown) {
		    tuneddown = false;
		    if (playing && current && current.enabled && current.volume != vol) {
			    TweenVolume tv = TweenVolume.Begin(current.gameObject, 4f, vol);
			    tv.method = UITweener.Method.Linear;
		    }
	    }
    }

    public static void globTuneVolume(bool down) {
        mInst.tuneVolume(down);
    }

    void Start()
    {
        mInst = this;
        // The 5 is only the initial capacity; the dictionary grows to hold all eleven lists.
        musicChoice = new Dictionary<string, AudioClip[]>(5);
        musicChoice.Add("town", musicTown);
        musicChoice.Add("dungeon", musicDungeon);
        musicChoice.Add("tavern", musicTavern);
        musicChoice.Add("map", musicMap);
        musicChoice.Add("menu", musicMenu);
        musicChoice.Add("battle", musicBattle);
        musicChoice.Add("rest", musicRest);
        musicChoice.Add("trade", musicTrade);
        musicChoice.Add("temple", musicTemple);
        musicChoice.Add("loading", musicLoading);
        musicChoice.Add("levelup", musicLevelup);
        // Replays a request that PlayAmbient stored before this instance existed.
        if (toStartWith != string.Empty)
        {
            PlayAmbientInst(toStartWith, true);
            toStartWith = string.Empty;
        }
        
    }

    private void setupCurrent(bool immediate = false)
    {
        current.Stop();
	    current.enabled = true;
	    // The new clip starts almost silent and then either jumps to the target volume or fades up
	    // over 4 seconds.
	    current.volume = 0.01f;
        current.clip = ambient[Random.Range(0, ambient.Length)];
        float target = (tuneddown ? tunedownvolume : volume);
        Debug.Log("MusicControl: now playing "+current.clip.name+" from List "+currentAmbient+", target volume "+target);
        current.Play();
        // Schedules the next switch 16 seconds before the clip ends, with a floor of 10 seconds.
        // For example, a 120 s clip switches after 104 s, and a 20 s clip after 10 s.
        playNextSong = Mathf.Max(10f, current.clip.length - 16f);
        if (immediate)
        {
            current.volume = target;
        }
        else
        {
            TweenVolume tv = TweenVolume.Begin(current.gameObject, 4f, target);
            tv.method = UITweener.Method.EaseIn;
        }
    }

    private void updateVolume()
    {
	    if (playing && current && current.enabled) {
		    // Min keeps the reduced level from ever being louder than the user's volume.
		    current.volume = tuneddown ? Mathf.Min(vol, tunedownvolume) : vol;
	    }
    }

    void Update()
    {
        if (playing)
        {
            // Divided by timeScale so music timing follows real time when the game is slowed; at a
            // timeScale of 0 no time passes, so the timer waits.
            if (Time.timeScale > 0f) playNextSong -= Time.deltaTime / Time.timeScale;
            if (playNextSong <= 0f || forceNextSong)
            {
                forceNextSong = false;
                last = current;
                // The two sources alternate, so one can fade out while the other fades in.
                current = (last == audio1 ? audio2 : audio1);
                setupCurrent(savedImmediate);
                if (savedImmediate)
                {
                    // An immediate switch silences the old source at once; otherwise it fades to
                    // zero over 4 seconds.
                    last.Stop();
                    last.volume = 0f;
                }
                else
                {
                    TweenVolume tv = TweenVolume.Begin(last.gameObject, 4f, 0f);
                    tv.method = UITweener.Method.Linear;
                }
                savedImmediate = false;
            }
        }
    }

	public void PlayAmbientInst(string which, bool immediate = false)
    {
        // Asking for the list that is already playing does nothing, so the current clip is not
        // restarted.
        if (which != currentAmbient)
        {
            AudioClip[] newClips;
            if (musicChoice.ContainsKey(which))
            {
                newClips = musicChoice[which];
            }
            else
            {
                Debug.LogWarning(string.Format("Ambient {0} is unknown, defaulting to Tavern", which));
                which = "tavern";
                newClips = musicTavern;
            }
            ambient = newClips;
            currentAmbient = which;
            if (playing)
            {
                // A zero timer makes the next Update switch lists; the immediate flag is kept for
                // that switch.
                savedImmediate = immediate;
                playNextSong = 0f;
            }
            else
            {
                current = audio1;
                setupCurrent(immediate);
                playing = true;
            }
        }
    }

    public static void PlayAmbient(string which, bool immediate = false)
    {
        if (mInst != null)
        {
            mInst.PlayAmbientInst(which, immediate);
        }
        else
        {
            // Only the latest request is kept until Start replays it.
            savedImmediate = immediate;
            toStartWith = which;
        }
    }

    public static void StopAmbient()
    {
        // Stops only the current source, not the previous one. Clearing currentAmbient lets the
        // same list be started again later.
        mInst.current.Stop();
        mInst.playing = false;
        mInst.currentAmbient = string.Empty;
    }
}
