using UnityEngine;

/// <summary>
/// Puts the text of one key into the UILabel on its object, at the start, whenever it is enabled
/// again and when the language changes. A caller that sets another key calls Localize itself.
/// </summary>
public class CraftyLocalize : MonoBehaviour
{
	public string key = string.Empty;

	string mLanguage;
	bool mStarted = false;

	void OnLocalize (CraftyLocalization loc)
	{
		if (mLanguage != loc.currentLanguage) Localize();
	}


	void OnEnable ()
	{
		// OnEnable runs before Start on first enable, so mStarted leaves the first pass to Start.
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

		// An empty key leaves the label as it is.
		if( lbl!=null && !string.IsNullOrEmpty(key) ) lbl.text=loc.Get(key);

		mLanguage = loc.currentLanguage;
	}
}
