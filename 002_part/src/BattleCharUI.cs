/*
 * Shows a name label over a battle character and spawns rising, fading popups when its cLE or cAE
 * attribute values change. setBattleChar binds the character and both cameras and records the
 * starting values. LateUpdate projects a point two units above the character through the battle
 * camera into UI space, and switches widgets on or off when that point leaves the viewport.
 * checkValueModification compares current values with the stored ones, spawns a popup for each
 * difference, then stores the new values.
 */
using UnityEngine;
using System.Collections.Generic;
using PRIVIVAN.Model;

public class BattleCharUI : MonoBehaviour {

	public BattleCharBehaviour bcb;
	public UILabel charname;
	public GameObject AEmod;
    public GameObject LEmod;
    bool fixedDataVisible = false;

	public Transform target;
	private Transform mTrans;
	private Camera mGameCam;
	private Camera mUICam;
	private Vector3 mPos;
	private bool mVisible = false;
	private int aeold;
	private int leold;
	private List<UIWidget> dynWidgetList;
	private List<UIWidget> fixedWidgetList;

	void Start() {
		mTrans = transform;
		dynWidgetList = new List<UIWidget>();
		fixedWidgetList = new List<UIWidget>();
		fixedWidgetList.Add(charname);
		updateVisibility();
	}

	public void setBattleChar(BattleCharBehaviour battlecharb, Camera uicam, Camera battlecam) {
		target = battlecharb.transform;
		bcb = battlecharb;
		mGameCam = battlecam;
		mUICam = uicam;
		if (bcb.data.isnpc) {
			leold = bcb.data.npc.attr("cLE");
			aeold = bcb.data.npc.attr("cAE");
		}
		else {
			leold = bcb.data.pc.attr("cLE");
			aeold = bcb.data.pc.attr("cAE");
		}
		if (charname!=null) {
			charname.text = bcb.data.cname;
		}
		updateVisibility();
	}

	public void setFixeddataVisible(bool vis) {
		fixedDataVisible = vis;
		updateVisibility();
	}

	void updateVisibility() {
		// Start creates the lists, so a call made before Start returns here; Start then runs this
		// again itself.
		if (dynWidgetList==null) {
			return;
		}
		foreach (UIWidget w in dynWidgetList) {
			w.enabled = mVisible;
		}
		foreach (UIWidget w in fixedWidgetList) {
			w.enabled = mVisible && fixedDataVisible;
		}
	}

	void LateUpdate () {
		// position, vis and size
		if (target==null) return;
		mPos = mGameCam.WorldToViewportPoint(target.position+ Vector3.up * 2f);
		// The point must be in front of the camera (z > 0) and strictly inside the viewport; for
		// example (0.5, 1.2, 5) is hidden.
		bool vis = ((mPos.z > 0f) && (mPos.x > 0f) && (mPos.x < 1f) && (mPos.y > 0f) && (mPos.y < 1f));
		if (mVisible!=vis) {
			mVisible = vis;
			updateVisibility();
		}
		if (mVisible) {
			mPos = mUICam.ViewportToWorldPoint(mPos);
			mPos.z = 0.0f;
			mTrans.position = mPos;
			NGUITools.MakePixelPerfect(mTrans);
		}
	}

    public void checkValueModification() {
        int newle = 0, newae = 0;

        if (bcb.data.isnpc) {
            newle = bcb.data.npc.attr("cLE");
            newae = bcb.data.npc.attr("cAE");
        }
        else {
            newle = bcb.data.pc.attr("cLE");
            newae = bcb.data.pc.attr("cAE");
        }
        // Example: leold 30 and newle 24 give diff -6, so the popup gets "-" and 6.
        if (newle != leold) {
            InstanceModified(newle - leold, LEmod, "fighttxt_deltale");
        }
        if (newae != aeold) {
            // The AE popup is offset by -35 so it does not overlap the LE popup.
            InstanceModified(newae - aeold, AEmod, "fighttxt_deltaae", - 35f);
        }

        // Storing the values after the comparison shows each change only once.
        leold = newle;
        aeold = newae;
    }

    void InstanceModified(int diff, GameObject which, string textbase, float offset = 0f) {
        GameObject moddedLabel = NGUITools.AddChild(this.gameObject, which);
        moddedLabel.transform.localScale = Vector3.one * 24;
        UILabel lbl = moddedLabel.GetComponent<UILabel>();
        lbl.text = CraftyLocalization.Loca(textbase,(diff>0) ? "+" : "-", Mathf.Abs(diff));
        moddedLabel.transform.localPosition = Vector3.up * offset;
        TweenPosition.Begin(moddedLabel, 2, Vector3.up * (50f + offset));
        Color col = lbl.color; col.a = 0.6f;
        TweenColor fade = TweenColor.Begin(moddedLabel, 2, col);
		// Tracking the popup here lets visibility changes hide it while it tweens; onFinished
		// removes it before destroying it.
		dynWidgetList.Add(lbl);

        fade.onFinished = delegate(UITweener tw) {
			dynWidgetList.Remove(lbl);
			Destroy(moddedLabel);
		};
    }
}
