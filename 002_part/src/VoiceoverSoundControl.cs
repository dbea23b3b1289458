using UnityEngine;
using System.Collections;
using System.Collections.Generic;


// Plays Voiceover
[RequireComponent(typeof (AudioSource))]
public class VoiceoverSoundControl : MonoBehaviour
{
	/// <summary>
	/// Set only after a clip starts, so Update restores the music volume once, when that clip has
	/// finished.
	/// </summary>
	private bool resetMusic = false;

	/// <summary>
	/// Last started instance; Stop() works only after Start() has assigned it.
	/// </summary>
	static public VoiceoverSoundControl i = null;
	
	void Start () {
		i = this;
	}

	void Update () {
		if (!audio.isPlaying && resetMusic) {
			resetMusic = false;
			if (MusicControl.mInst != null) {
				MusicControl.globTuneVolume(false);
			}
		}
	}

	public void setVolume(float v) {
		audio.volume = v;
	}

	IEnumerator playVoiceover( string path, string code, bool logerr = false )
	{
		// Start a download of the given URL
		WWW tryload = new WWW (path);
		
		// wait until the download is done
		yield return tryload;
		
		// Any load error marks the code no, so later HandleVoiceover and HandleVODialogue
		// calls skip it without reloading.
		if (string.IsNullOrEmpty (tryload.error)) {
			// load it
			AudioClip res = tryload.GetAudioClip(false,false);
			if (res != null) {
				// ok suceeded... play the voice asynch
				audio.clip = res;
				audio.Play();
				
				// Music is lowered while the voice plays and raised again in Update or Stop.
				resetMusic = true;
				if (MusicControl.mInst != null) {
					MusicControl.globTuneVolume(true);
				}
			}
		}
		else {
			CraftyLocalization.LocaSetVOState(code, PRIVIVAN.EVOState.no);
			if ( logerr ) {
				Debug.LogWarning("failed playing "+path+": "+tryload.error);
			}
		}
	}

	public void HandleVoiceover( string code, bool logerr = false ) 
	{
		CraftyLocalization loca = CraftyLocalization.instance;
		PRIVIVAN.EVOState state = loca.GetVOState(code);
		// Codes marked no or check are never loaded.
		if (state == PRIVIVAN.EVOState.no || state == PRIVIVAN.EVOState.check ) return;
		string cultureCode = loca.currentLanguage;
		// The text before the first underscore names the folder, e.g. "abc_12" loads
		// {dataPath}/Data/voiceover/{language}/abc/abc_12.ogg.
		string[] tok = code.Split('_');
		string path = string.Format("file:///{3}/Data/voiceover/{0}/{1}/{2}.ogg", cultureCode,
			tok[0], code, Application.dataPath);
		StartCoroutine( playVoiceover(path, code, logerr) );
	}

	public void HandleVODialogue( string code, bool logerr = false ) 
	{
		var loca = CraftyLocalization.instance;
		var state = loca.GetVOState(code);
		if (state == PRIVIVAN.EVOState.no ) {
			Debug.LogWarning("no Dialogue Voiceover for "+code);
			return;
		}
		string cultureCode = loca.currentLanguage;
		// Throws when the code has no underscore, because IndexOf returns -1.
		string folder = code.Substring(0, code.IndexOf("_"));
		string path = string.Format("file:///{3}/Data/voiceover/{0}/{1}/{2}.ogg", cultureCode,
			folder, code, Application.dataPath);
		StartCoroutine( playVoiceover(path, code, logerr) );
	}

	static public void Stop()
	{
		if ( i!=null && i.audio.isPlaying ) {
			// Cleared first so Update does not restore the music a second time.
			i.resetMusic = false;
			i.audio.Stop();
			if (MusicControl.mInst != null) {
				MusicControl.globTuneVolume(false);
			}
		}
	}
}
