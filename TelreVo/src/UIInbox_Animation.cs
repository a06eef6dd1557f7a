using UnityEngine;

/// <summary>
/// Plays the inbox button animations through the Animator integer "stateInt": 0 is idle and 1 is
/// slide.
/// </summary>
public class UIInbox_Animation : MonoBehaviour {

    private Animator inboxAnim;

    // Use this for initialization
    public void Start () {
        // Start must run before either animation call, or the Animator field is still null.
        this.inboxAnim = GetComponent<Animator>();
	}

    public void inboxIdleAnim()
    {
        this.inboxAnim.SetInteger("stateInt", 0);
    }

    public void inboxSlideAnim()
    {
        this.inboxAnim.SetInteger("stateInt", 1);
    }

	// Update is called once per frame
	public void Update () {

	}
}
