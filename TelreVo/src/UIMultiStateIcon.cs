/*
 * Switches an icon sprite between named states. The name at the index is looked up in the main
 * atlas, then in atlas2 if it is absent there, and only the matching decoration object is shown.
 */
using UnityEngine;

public class UIMultiStateIcon : MonoBehaviour {

    /// <summary>
    /// The usual two states: names[0] plain, names[1] highlighted (pointed at or chosen).
    /// </summary>
    public enum State
    {
        DEFAULT = 0,
        OVER = 1,
    }

    public exAtlas atlas;
    public exAtlas atlas2;
    public ex3DSprite iconSprite;

    protected int stateIdx;

    public string[] names = new string[2];
    public GameObject[] decoArray;

    public void SetState(int state_idx)
    {
        if (state_idx < 0 || state_idx >= names.Length)
            return;

        stateIdx = state_idx;
        var ti = atlas.GetTextureInfoByName(names[state_idx]);

        // If neither atlas has the name, the sprite gets a null texture info.
        if (ti == null && atlas2 != null)
            ti = atlas2.GetTextureInfoByName(names[state_idx]);

        iconSprite.textureInfo = ti;

        if (decoArray != null)
        {
            for (int i = 0; i < decoArray.Length; i++)
                if (decoArray[i] != null)
                    decoArray[i].SetActive(i == state_idx);
        }
    }
}
