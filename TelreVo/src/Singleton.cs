using UnityEngine;

/*
    Singleton GameObject for Unity.
    
    Usage: 
    
    public class StateManager : Singleton<StateManager> {
        protected StateManager(){} // guarantee this will be always a singleton only - can't use the constructor!

        public bool myGlobalVar = true;
    }
    
    To use this class from anywhere, simple access the ".Instance" property like so:
    
    StateManager.Instance.myGlobalVar = false;
         
*/
 
/// <summary>
/// Singleton pattern.
/// 
/// Inherit from this base class to create a singleton.
/// e.g. public class MyClassName : Singleton<MyClassName> {}
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance {
        get {
            // If we are running edit mode, then there will be no Awake call
            // So we'll want to just find it with a scene search.
            if( !Application.isPlaying ) {
                // Outside play mode Awake does not run, so the instance is found by a scene search
                // each time.
                return GameObject.FindObjectOfType<T>();
            }
            // Logs but still returns null, so callers must handle a missing instance.
            if( !s_Instance ) {
                Debug.LogError("Unable to find " + typeof( T ) + ". Is it in the scene?");
            }
            return s_Instance;
        }
    }

    // Holds the single instance of TypedSingleton.
    private static T s_Instance;

    protected virtual void Awake() {

        // A duplicate instance is logged but not destroyed, and it still runs Initialise.
        if( s_Instance == null ) {
            s_Instance = (T)this;
        }
        else {
            Debug.LogError("More than one instance of " + typeof( T ) + " found!", this);
        }

        // Override Initialise instead of Awake, or call base.Awake so registration still happens.
        Initialise();
    }

    protected virtual void Initialise() {}

    protected virtual void OnDestroy() 
    {
        // Only the registered instance clears the field; a destroyed duplicate leaves it as is.
        if( s_Instance == this ) {
            s_Instance = null;
        }
    }
}
