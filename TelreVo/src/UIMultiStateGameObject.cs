/*
 * Activates only the object at the given index and deactivates the rest; out-of-range indexes
 * change nothing.
 */
using UnityEngine;

public class UIMultiStateGameObject : MonoBehaviour {

    public GameObject[] gameObjects;

    public void SetState(int state_idx)
    {
        if (state_idx < 0 || state_idx >= gameObjects.Length)
            return;

        for (int i = 0; i < gameObjects.Length; i++)
        {
            gameObjects[i].SetActive(state_idx == i);
        }
    }
}
