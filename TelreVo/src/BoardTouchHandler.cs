/*
 * An empty UIEntity subclass that adds no members of its own.
 */
using UnityEngine;

public class BoardTouchHandler : UIEntity
{
}
