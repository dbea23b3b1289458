/*
 * Window listing the collected main-quest map parts. Each time it opens, it activates one sprite
 * per owned part out of nine, plus the false piece, from the current schickmap state. Closing only
 * hides it, and show depends on Start having stored the instance.
 */
using PRIVIVAN;
using UnityEngine;

public class MainquestMapDisplay : WindowControl
{
	private static MainquestMapDisplay i;
	public UISprite[] realpiece;
	public UISprite falsepiece;

	private void Start()
	{
		i = this;
	}

	public static void show()
	{
		i.showWindow();
	}

	public override void showWindow()
	{
		base.showWindow();
		PRIVIVAN.Model.SchickmapState sch = MCP.cp.schickmap;
		for (int a = 0; a < 9; a++)
		{
			NGUITools.SetActive(this.realpiece[a].gameObject, sch.hasMappart[a]);
		}
		NGUITools.SetActive(this.falsepiece.gameObject, sch.hasFalsePiece);
	}

	public void closeMapdisp()
	{
		this.closeWindow();
	}

	public override void closeWindow()
	{
		base.hideWindow();
	}
}
