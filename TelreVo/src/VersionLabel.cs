using UnityEngine;

public class VersionLabel : MonoBehaviour {
	void Start () 
    {
        // The label removes itself as soon as it starts.
        Destroy(this.gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
