/*
 * Holds a public array of sprite renderers for other code to use.
 */
using UnityEngine;

public class UISpriteList : MonoBehaviour {
    public SpriteRenderer[] spriteList;
}
