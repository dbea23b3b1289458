/*
 * Drives a single on-screen message box through static methods. Start stores the instance in a
 * static field, so the show methods work only after Start has run. Each show sets the background
 * sprite, displays the localised text and stores or clears a callback. closeWindow hides the
 * window and then runs the stored callback, logging any exception instead of letting it propagate.
 */
using UnityEngine;

public class Messagebox : WindowControl
{
    public UILabel text;
    public UIAnchor pnla;
    public UISprite bg;
    public delegate void Callback();
    private Callback phonehome;

    private static Messagebox i;

    void Start()
    {
        i = this;
    }

    private void basicshow(string txt, bool withoffset)
    {
        if(window != null && text != null)
        {
            showWindow();
            // A call with the offset moves the panel anchor to -140 on x; a call without it puts
            // the anchor back at 0.
            if (withoffset && pnla != null && pnla.absoluteOffset.x != 140f)
            {
                pnla.absoluteOffset.x = -140f;
            }
            else if (!withoffset && pnla != null && pnla.absoluteOffset.x != 0f)
            {
                pnla.absoluteOffset.x = 0f;
            }
            string localized = CraftyLocalization.Loca(txt);
            // Turns the text's [hl]…[/hl] markers into NGUI colour markup, so highlighted words
            // appear white.
            localized = localized.Replace("[hl]", "[FFFFFF]").Replace("[/hl]", "[-]");
            text.text = localized;
        }
    }

    public static void show(string txt, bool withoffset = false)
    {
        if(i.bg != null)
        {
            i.bg.spriteName = "messagebox2_stdbg";
        }
        i.basicshow(txt, withoffset);
        // Clears the callback so that one left by an earlier show does not fire when this box
        // closes.
        i.phonehome = null;
    }

    public static void showWarn(string txt, bool withoffset = false)
    {
        if (i.bg != null)
        {
            i.bg.spriteName = "messagebox2_warnbg";
        }
        i.basicshow(txt, withoffset);
        i.phonehome = null;
    }

	public static void show(string txt, Callback cb, bool withoffset = false)
	{
        if (i.bg != null)
        {
            i.bg.spriteName = "messagebox2_stdbg";
        }
		i.basicshow(txt, withoffset);
		i.phonehome = cb;
	}

    public static void showWarn(string txt, Callback cb, bool withoffset = false)
    {
        if (i.bg != null)
        {
            i.bg.spriteName = "messagebox2_warnbg";
        }
        i.basicshow(txt, withoffset);
        i.phonehome = cb;
    }

	public override void closeWindow()
	{
        hideWindow();
		// The callback is not cleared after it runs; it stays until the next show call replaces
		// it.
		if (phonehome != null)
		{
            try
            {
			    phonehome();
            }
            catch(System.Exception e)
            {
                MCP.LogError("Error calling Messagebox Callback: " + e.Message);
            }
		}
	}

    public void closeMessageBox()
    {
        closeWindow();
    }

	
}
