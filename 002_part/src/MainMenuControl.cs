using UnityEngine;

/// <summary>
/// The main menu of the "menu" scene: new game, continue, load and exit. It shares its object with
/// SaveLoadControl, which starts a chosen save through startGame after putting its path into the
/// LoadGameComm object; without a path the game scene starts a new game.
/// </summary>
public class MainMenuControl : MonoBehaviour {

	public UICraftyImageButton btContinue;

	void Start() {
		MCP.setVolumes();
		MusicControl.PlayAmbient("menu");
		// Continue loads the first listed save; without one it is switched off.
		btContinue.isEnabled = GetComponent<SaveLoadControl>().hasGames();
	}

	void OnButtonClick(GameObject sender) {
		switch (sender.name) {
		case "btNewGame":
			startGame();
			break;
		case "btContinue":
			SaveLoadControl.continueMenuGame();
			break;
		case "btLoad":
			SaveLoadControl.showLoad(false);
			break;
		case "btExit":
			Application.Quit();
			break;
		}
	}

	public void startGame() {
		Application.LoadLevel("game");
	}
}
