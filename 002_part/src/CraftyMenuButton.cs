/*
 * Shows one cell of a sprite sheet as a button and sends its id to a target object when clicked.
 * setButtonID works out the cell's UV column and row from buttonSize and textureSize. Update calls
 * it again whenever buttonID changes. Update also moves the UV rect down one frame height per
 * state (0 normal, 1 hover, 2 disabled) when state differs from the shown cstate.
 */
using UnityEngine;

public class CraftyMenuButton : MonoBehaviour {

    public UITexture buttonSprite;
    public int buttonID;
    public GameObject target;

    public string buttonHelptext = string.Empty;

    public Vector2 buttonSize;
    public Vector2 textureSize;

    protected int curId = -1;
    protected Vector2 offset = Vector2.zero;
    protected Vector2 tSize = Vector2.zero;
    protected float bSizeY = 0;

    protected int cstate = -1;
    protected int state = -1;

    public bool disabled { get { return state==2; } set { state = value?2:0; } }

    // Use this for initialization
    void Start () {
        // This replaces any size set in the inspector with 64 by 64.
        buttonSize = new Vector2(64.0f, 64.0f);
	}

    void OnHover(bool IsOver) {
        // cstate stays -1 until setButtonID has run, so hovering before the sprite is set up
        // changes nothing.
        if (cstate > -1 && !disabled) {
            
            if (IsOver) {
                state = 1;
            } else {
                state = 0;
            }
        }
      
    }

    void OnClick() {
        // In NGUI a touch id of -1 is the left mouse button, so other mouse buttons and touches do
        // not send the click.
        if (!disabled && UICamera.currentTouchID == -1) {
            target.SendMessage("menuButtonClick", curId);
        }
    }

    void OnTooltip(bool show) {
        if (show) {
            UICraftyTooltip.ShowText(CraftyLocalization.instance.Get(buttonHelptext).ToUpper(), string.Empty, transform.position);
        } else {
            UICraftyTooltip.ShowText(null, string.Empty);
        }
    }

    public void setButtonID(int newbtid) {
        buttonID = newbtid;
        curId = buttonID;
        // Example: buttonID 5 with 64-pixel buttons on a 256-pixel-wide sheet gives 320 % 256 =
        // 64, so offset.x = 0.25, and the row below is floor(5 / 4) = 1.
        offset.x = Mathf.RoundToInt(buttonID * buttonSize.x) % Mathf.RoundToInt(textureSize.x) / textureSize.x;
        bSizeY = buttonSize.y / textureSize.y;
        int row = Mathf.FloorToInt(buttonID / (textureSize.x / buttonSize.x));
        
        // Each button row takes three frame heights, one per state, counted down from the top of
        // the texture; row 1 of 64-pixel frames on a 512-pixel-high sheet gives 1 - 0.375 - 0.125
        // = 0.5.
        offset.y = 1 - row * buttonSize.y * 3 / textureSize.y - bSizeY;

        // A hovered or disabled button keeps its state and shows that state's frame of the new id;
        // offset.y stays at the normal frame, which Update steps from.
        if (cstate != -1 && gameObject.activeSelf && state != 0) {
            cstate = state;
        } else {
            state = 0;
            cstate = 0;
        }

        buttonSprite.uvRect = new Rect(offset.x, offset.y + cstate * -bSizeY, buttonSize.x / textureSize.x, bSizeY);
    }

    // Update is called once per frame
    void Update() {
        if (curId != buttonID && buttonSprite != null) {
            setButtonID(buttonID);
        }

        // A state of -1 means not set up yet, so nothing is drawn until setButtonID or a disable
        // call sets a real state.
        if (cstate != state && state != -1) {
            Rect r = buttonSprite.uvRect;
            r.y = offset.y + state * -bSizeY;
            buttonSprite.uvRect = r;
            cstate = state;
        }
	}


    public void setDisabled(bool dodisable) {
        if (dodisable) {
            state = 2;
        } else {
            state = 0;
        }
    }
}
