/*
 * Marks its GameObject in Awake so scene loads never destroy it.
 */
using UnityEngine;

public class DoNotDestroy : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
