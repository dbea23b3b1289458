/*
 * Keeps a slider and a draggable panel at the same vertical position. Slider changes set the
 * panel's drag amount inverted, so slider value 0 gives drag 1, and wheel deltas scaled by
 * wheelFactor move the slider. Holding an arrow button starts a coroutine that moves the slider
 * every fixed update until the button is released or the slider reaches its end. Nothing scrolls
 * while the panel reports no vertical movement, and updateScrollContent turns the slider's
 * colliders off in that case.
 */
using UnityEngine;
using System.Collections;
using Transform = UnityEngine.Transform;
using GameObject = UnityEngine.GameObject;
using Debug = UnityEngine.Debug;
using WaitForSeconds = UnityEngine.WaitForSeconds;
using Application = UnityEngine.Application;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;
using WWW = UnityEngine.WWW;
using WWWForm = UnityEngine.WWWForm;
using Font = UnityEngine.Font;
using Component = UnityEngine.Component;
using Color = UnityEngine.Color;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using AudioClip = UnityEngine.AudioClip;
using AudioSource = UnityEngine.AudioSource;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Color32 = UnityEngine.Color32;
using MonoBehaviour = UnityEngine.MonoBehaviour;

public class CraftyScroll : MonoBehaviour {
    public CraftyDraggablePanel panel;
    public UISlider slider;
    public float wheelFactor;

    private bool scrolling = false;
    private float scrollDelta = 0.0f;

	// Use this for initialization
	void Start () {
	
	}

    public void OnSliderChange(float stepvalue) { 
        // Example: a slider value of 0.25 sets a vertical drag amount of 0.75.
        panel.SetDragAmount(0, 1 - stepvalue, false);
    }

    public void OnScroll(float delta) {
        if (!panel.shouldMoveVertically) return;

        slider.sliderValue += delta * wheelFactor;
    }

    public void ScrollTo(float val) {
        slider.sliderValue = Mathf.Clamp01(val);
        OnSliderChange(slider.sliderValue);
    }

    public void ScrollToBottom() {
        ScrollTo(0.0f);
    }

    private IEnumerator doScroll() {
        while (scrolling) {
            // Stop once the slider is at the end it is moving toward.
            if ((slider.sliderValue == 1.0f && scrollDelta > 0) || (slider.sliderValue == 0.0f && scrollDelta < 0)) {
                break; 
            }
            // Dividing by wheelFactor cancels the factor applied in OnScroll, so each step moves
            // the slider by exactly 0.01.
            OnScroll(scrollDelta / wheelFactor);

            yield return new WaitForFixedUpdate();
        }
    }


    public void scrollBtDown(GameObject sender) {
        if (!panel.shouldMoveVertically) return;

        // Direction depends on the sender's name: names containing "down" move by -0.01 per step,
        // all others by +0.01.
        if (sender.name.ToLower().Contains("down")) {
            scrollDelta = -0.01f;
        } else {
            scrollDelta = 0.01f;
        }
        scrolling = true;
        StartCoroutine(doScroll());
    }

    public void scrollBtUp(GameObject sender) {
        // Clearing the flag ends the coroutine's loop on its next check.
        scrolling = false;
    }

    public void updateScrollContent() {
        slider.collider.enabled = panel.shouldMoveVertically;
        slider.thumb.collider.enabled = panel.shouldMoveVertically;
    }
}
