/*
 * A pause state whose only behaviour is to set cancelReboot whenever the app becomes active again.
 */
using UnityEngine;
using TelreVo;

public class PauseState : GameState {
    public PauseState() : base() {}
    
    /////////////////////////
    // PAUSE-STATE
    
    public override void OnApplicationDidBecomeActive( string param, out bool cancelReboot ) {
        cancelReboot = true;
    }
}
