/*
 * Base game state whose hooks are empty virtuals, called by the state manager each frame, each
 * physics step, on focus changes and on app lifecycle events; subclasses override only what they
 * need.
 */
using UnityEngine;
using TelreVo;

public
class
GameState
{
	public virtual void Update
	(
		float deltaT
	)
	{
	}

	public event VoidEventHandler Preloaded;

	public
	virtual
	void
	OnPreloaded()
	{
		if ( Preloaded != null )
		{
			Preloaded();
		}
	}

	public
	virtual
	void
	FixedUpdate
	(
		float deltaT
	)
	{
	}

	public
	virtual
	void
	OnFocus()
	{
	}

	public
	virtual
	void
	OnDestroy()
	{
	}

	public
	virtual
	void
	OnLoseFocus()
	{
	}

	public
	virtual
	void
	Preload()
	{
	}

	public
	virtual
	void
	OnApplicationDidBecomeActive( string param, out bool cancelReboot )
	{
		// The out parameter must be assigned, and by default no reboot is cancelled.
		cancelReboot = false;
	}

	public
	virtual
	void
	OnApplicationWillResignActive( string param )
	{
	}

	public
	virtual
	void
	OnApplicationFocus( bool didFocus )
	{
	}
}
