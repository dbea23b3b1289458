/*
 * Fills the sibling UILabel with the localized mainKey text used as a format string. Its {0}, {1}
 * and further placeholders take the localized subKey texts in order. It refreshes at Start, on
 * re-enable and on a language change.
 */
using UnityEngine;

public class CraftyReplaceLocalize : MonoBehaviour
{
	public enum LocalizeDelimeter
	{
		space,
		crlf,
		comma
	}
	
	
	public string mainKey;
	public string[] subKey;

	public LocalizeDelimeter delimeter=LocalizeDelimeter.crlf;

	string mLanguage;
	bool mStarted = false;

	void OnLocalize (CraftyLocalization loc)
	{
		if (mLanguage != loc.currentLanguage) Localize();
	}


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
		
		
		string mydef=string.Empty;
		
		if( mainKey!=string.Empty)
		{
		mydef=loc.Get(mainKey);
		}
		
		// Formatting is skipped when the looked-up text equals mainKey, and an empty mainKey
		// leaves the label empty. More placeholders than subKeys makes string.Format throw.
		if( mydef!=mainKey)
		if( subKey!=null )
		{ 
		string[] s=new string[subKey.Length];
		for( int e=0; e<subKey.Length; e++)
		{ s[e]=loc.Get(subKey[e]); }
		
		mydef=string.Format(mydef, s );
		
		}

		if( lbl!=null ) lbl.text=mydef;

		mLanguage = loc.currentLanguage;
		return;
	}
}
