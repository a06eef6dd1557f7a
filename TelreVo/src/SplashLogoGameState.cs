/*
 * Game state that adds each frame's time to an elapsed counter and compares it with a duration
 * fixed at construction.
 */
using TelreVo.Game.ServiceModel.Dtos;


public class SplashLogoGameState : GameState 
{
	float mDuration;
	float mElapsed;


	
	public SplashLogoGameState(float duration) 
	{
		mDuration = duration;
		mElapsed = 0f;
	}
	
	public override void Update(float deltaT) 
	{
		base.Update(deltaT);
		
		mElapsed += deltaT;
		if( mElapsed > mDuration )
		{
		}
	}

}
