/*
 * Sets a text or graphic-number display, plays its Animation, and picks Japanese or English
 * textures for up to four sprites from the game's current language. Each of these updates also
 * stores the object's position as an anchor. When keepInView is set, the position is rebuilt from
 * that anchor every frame, so corrections never build up.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Game.Shared;

public class SimpleTextAnimator : MonoBehaviour {

	public UITextMeshShadow textItemA;
	public UIGraphicNumber graphicNumItemA;
	public Animation animator;
	
	public ex3DSprite localizedElement;
	public exTextureInfo localizedElementEN;
	public exTextureInfo localizedElementJA;
	
	public ex3DSprite localizedElement2;
	public exTextureInfo localizedElement2EN;
	public exTextureInfo localizedElement2JA;
	
	public ex3DSprite localizedElement3;
	public exTextureInfo localizedElement3EN;
	public exTextureInfo localizedElement3JA;
	
	public ex3DSprite localizedElement4;
	public exTextureInfo localizedElement4EN;
	public exTextureInfo localizedElement4JA;
	
	public bool keepInView;
	public Collider2D keepInViewBound; 
	public GameObject auxAnimatable;
	
	private Vector3 startPosition;
	private Bounds cacheBounds;
		
	public void SetTextA(string text, bool playAnimation) {
		textItemA.SetText(text);
		if(playAnimation)
			animator.Play();
		
		UpdateLocalizedTexInfo();
	}
	
	public void SetGraphicNumber(int num) {
		graphicNumItemA.SetNumber(num);
		
		// Stopping first makes each new number play the clip again from its start.
		animator.Stop();
		animator.Play();
		
		UpdateLocalizedTexInfo();
	}
	
	void UpdateLocalizedTexInfo() {
		// Each sprite slot is optional, and a null slot is skipped. Any language other than ja
		// gets the EN texture.
		if(localizedElement != null) {
			if(GameData.Instance.currentLanguage == eLanguages.ja)
				localizedElement.textureInfo = localizedElementJA;
			else
				localizedElement.textureInfo = localizedElementEN;
		}
		
		if(localizedElement2 != null) {
			if(GameData.Instance.currentLanguage == eLanguages.ja)
				localizedElement2.textureInfo = localizedElement2JA;
			else
				localizedElement2.textureInfo = localizedElement2EN;
		}
		
		if(localizedElement3 != null) {
			if(GameData.Instance.currentLanguage == eLanguages.ja)
				localizedElement3.textureInfo = localizedElement3JA;
			else
				localizedElement3.textureInfo = localizedElement3EN;
		}
		
		if(localizedElement4 != null) {
			if(GameData.Instance.currentLanguage == eLanguages.ja)
				localizedElement4.textureInfo = localizedElement4JA;
			else
				localizedElement4.textureInfo = localizedElement4EN;
		}
		
		// Takes the anchor again after each content change, so the clamp works from where the
		// object is at this point.
		startPosition = transform.position;
	}
 

	void Start() {
		startPosition = transform.position;
	}

	void Update() {
		if(keepInView)
			ClampToScreen();
	}
	
	/// <summary>
	/// Centres the bound collider's box on the anchor and then shifts it back inside the camera
	/// viewport in world units. For example, a box min.x of -5.5 against a screen min.x of -5 moves
	/// x right by 0.5. The max edge is checked only when the min edge is inside, so a box wider
	/// than the screen lines up with the left or bottom.
	/// </summary>
	void ClampToScreen() {
		Vector3 minScreen = Hud.Instance.camera2d.ViewportToWorldPoint(Vector2.zero);
		Vector3 maxScreen = Hud.Instance.camera2d.ViewportToWorldPoint(Vector2.one);
		Vector3 newPos = startPosition;
		
		Vector3 aux = transform.localScale;
		cacheBounds = keepInViewBound.bounds;
		cacheBounds.center = startPosition;
		// Only the x scale is used, and it scales both axes.
		cacheBounds.size*=aux.x;
		
		if(cacheBounds.min.x < minScreen.x) {
			newPos.x+=(minScreen.x-cacheBounds.min.x);
		}else {
			if(cacheBounds.max.x > maxScreen.x) {
				newPos.x-=(cacheBounds.max.x-maxScreen.x);
			}
		}	
		
		if(cacheBounds.min.y < minScreen.y) {
			newPos.y+=(minScreen.y-cacheBounds.min.y);
		}else {
			if(cacheBounds.max.y > maxScreen.y) {
				newPos.y-=(cacheBounds.max.y-maxScreen.y);
			}
		}
		
		transform.position = newPos;
	}
}
