/*
 * Shows a bubble for a fixed time: Open activates it and replays its animation only if hidden, and
 * Update hides it when the countdown ends.
 */
using UnityEngine;

public class UIBubble : MonoBehaviour {
	private float bubbleTimer;
	public float bubbleDuration = 2.5f;
	
	public UIBubble(){
	}

	public void Open(){
		if(!this.gameObject.activeSelf) {
			this.gameObject.SetActive(true);
			this.gameObject.animation.Stop();
			this.gameObject.animation.Play();
        }
		// Reset on every call, so repeated Open calls extend the display time.
		this.bubbleTimer = this.bubbleDuration;
	}

	public void Close() {
		this.gameObject.SetActive(false);
	}

	private void Update() {
		if(this.bubbleTimer > 0f) {
			this.bubbleTimer -= Time.deltaTime;
			if(this.bubbleTimer <= 0f) {
				this.gameObject.SetActive(false);
			}
		}
	}
}
