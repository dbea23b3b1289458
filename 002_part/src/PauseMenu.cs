/*
 * A pause window with settings, save, load and exit buttons, opened through the static show method
 * once Awake has set inst. displaySheet records the current sheet in cmenu. closeWindow hides the
 * window only from the main sheet and otherwise returns to it.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class PauseMenu : WindowControl {

	public UIPanel mainMenu;
	
	// Update is called once per frame
	void Update () {
	}
	
    public UICraftyImageButton btSave;
    public SettingsScreen ss;

	public void showMenu ()
	{
		showWindow ();
        displaySheet("main");
	}

    private string cmenu = "main";

    void displaySheet(string which)
    {
        // Saving is blocked during battle or when the party is dead; OnButtonClick checks the same
        // condition again.
        btSave.isEnabled = !(MCP.cp.inBattle || MCP.cp.partyIsDead());
        NGUITools.SetActive(mainMenu.gameObject, true);
        cmenu = which;
    }

    public override void closeWindow()
    {
        if (cmenu == "main")
        {
            hideWindow();
        }
        else
        {
            displaySheet("main");
        }
    }

    
	public static PauseMenu inst;

	void Start(){
		inst = this;
	}

	void Awake(){
		inst = this;
	}

	public static void show()
	{
		inst.showMenu();
	}

	void OnButtonClick(GameObject sender)
	{
		switch (sender.name) {
            case "btSettings":
                // Settings open on top, and the pause window stays open behind them.
                ss.showSettings();
                break;
            case "btSave":
                if(!(MCP.cp.inBattle || MCP.cp.partyIsDead()))
                {
				    SaveLoadControl.showSave();
                }
				// The pause window closes whether or not the save screen was shown.
				OnClosePausemenu();
				break;
			case "btLoad":

				SaveLoadControl.showLoad(true);
				OnClosePausemenu();
				break;
			case "btExit":
				MCP.ExitGame();
				break;
		}
	}


	
	public void OnClosePausemenu(){
        closeWindow();
	}
}
