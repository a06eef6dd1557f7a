/*
 * Adds a component whose Start and Update callbacks run no code.
 */
using UnityEngine;

public class Splode : MonoBehaviour
{
    void Start()
    {   
    }

    void Update()
    {	
	}
}
