/*
 * Switches the left (mine) and right (theirs) closeness sprites on or off, and returns the sprite
 * that was changed.
 */
using UnityEngine;

public class UIClosenessIcon : MonoBehaviour
{
    public ex3DSprite FriendLeft;
    public ex3DSprite FriendRight;
    public ParticleSystem FriendBurst;


    public ex3DSprite SetTheirCloseness(bool value)
    {
        FriendRight.gameObject.SetActive(value);
        return FriendRight;
    }

    public ex3DSprite SetMyCloseness(bool value)
    {
        FriendLeft.gameObject.SetActive(value);
        return FriendLeft;
    }
}
