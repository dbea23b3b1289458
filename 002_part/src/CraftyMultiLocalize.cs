/*
 * Sets the sibling UILabel to the localized texts of several keys joined by a chosen delimiter.
 * This is redone at Start, on re-enable, and whenever OnLocalize reports a different language.
 */
using UnityEngine;

public class CraftyMultiLocalize : MonoBehaviour
{
	public enum LocalizeDelimeter
	{
		space,
		crlf,
		comma
	}
	
	
	public string[] key;

	public LocalizeDelimeter delimeter=LocalizeDelimeter.crlf;

	string mLanguage;
	bool mStarted = false;

	void OnLocalize (CraftyLocalization loc)
	{
		if (mLanguage != loc.currentLanguage) Localize();
	}


	/// <summary>
	/// mStarted keeps OnEnable from localizing before Start, which covers the first enable.
	/// </summary>
	void OnEnable ()
	{
		if (mStarted && CraftyLocalization.instance != null) Localize();
	}


	void Start ()
	{
		mStarted = true;
		if (CraftyLocalization.instance != null) Localize();
	}


	public void Localize ()
	{
		CraftyLocalization loc = CraftyLocalization.instance;

		UILabel lbl = GetComponent<UILabel>();
		
		string fin=string.Empty;
		
		
		if( key!=null ) 
		for( int e=0; e<key.Length; e++)
		{
		fin+=loc.Get(key[e]);
		// Delimiters go only between entries, so three keys with comma give "a, b, c" with no
		// trailing separator.
		if( e!=(key.Length-1) )
		{
			if( delimeter==LocalizeDelimeter.crlf) fin+="\n";
			if( delimeter==LocalizeDelimeter.space) fin+=" ";
			if( delimeter==LocalizeDelimeter.comma) fin+= ", ";
		}
		}

		if( lbl!=null ) lbl.text=fin;

		mLanguage = loc.currentLanguage;
		return;
	}
}
