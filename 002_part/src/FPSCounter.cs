/*
 * Samples the frame rate every frequency seconds in an endless coroutine and writes it to
 * fpsLabel.
 */
using UnityEngine;
using System.Collections;

public class FPSCounter : MonoBehaviour {
	
 public UILabel fpsLabel;
 public float frequency = 0.5f;
 public int FramesPerSec { get; protected set; }
 
 void Start()
 {
  StartCoroutine(FPS());
 }
 
 private IEnumerator FPS() {
  for(;;){
   // Capture frame-per-second
   int lastFrameCount = Time.frameCount;
   float lastTime = Time.realtimeSinceStartup;
   yield return new WaitForSeconds(frequency);
   float timeSpan = Time.realtimeSinceStartup - lastTime;
   int frameCount = Time.frameCount - lastFrameCount;
 
   // Display it
   FramesPerSec = Mathf.RoundToInt (frameCount / timeSpan);
   fpsLabel.text = FramesPerSec.ToString() + " fps";
  }
 }
}
