/*
 * A toggle button for private-room passcodes, shown only when the selected multiplayer mode is
 * CREATE. Each click alternates between two actions. One generates a random digit passcode, locks
 * the planet through multiplayerWorld and switches the hint; the other clears the passcode,
 * unlocks and restores the first hint. Initialize wires the click handler and starts in the
 * cleared state, and while cleared GeneratedPasscode reports "-1" instead of the stored string.
 */
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;

public class UIMultiplayerPasscodeGenButton : UIButton
{	
	public MultiplayerWorld multiplayerWorld;
	
	public UITextMeshShadow textPasscodeLabel;
	public UITextMeshShadow textPasscodeString;
	public UITextMeshShadow textPasscodeHint;
	public UITextMeshShadow[] textPasscodeNumbers;
	public ex3DSprite spriteLockOn;
	public ex3DSprite spriteLockOff;
	
	/// <summary>
	/// True while no passcode is held; both the click toggle and GeneratedPasscode branch on it.
	/// </summary>
	private bool bNeedGenerate;

	public UIButton btnGenClear;
	private string szGeneratedPasscode;
	
	public string GeneratedPasscode {
		get { return bNeedGenerate ? "-1" : szGeneratedPasscode; }
		private set { szGeneratedPasscode = value; }
	}
	
	public void Initialize()
	{
		if(btnGenClear != null) {
			btnGenClear.AddUniqueEventHandler(OnBtnGenClicked);
		}
		
		if(World.MultiplayerSelectedMode == (int)World.MULTIPLAYER_SELECTED_MODE.CREATE) {
			gameObject.SetActive(true);
		} else {
			gameObject.SetActive(false);
		}
		
		PasscodeClear();
	}
	
	public void Update()
	{
	}
	
	public void OnBtnGenClicked(UIButton btnSrc)
	{
		if(bNeedGenerate) { PasscodeGen(); multiplayerWorld.TogglePlanetMainLock(true);  textPasscodeHint.SetText(eLocalizationId.YML_PRIVATE_ROOM_HINT_2); }
		else { PasscodeClear(); multiplayerWorld.TogglePlanetMainLock(false);  textPasscodeHint.SetText(eLocalizationId.YML_PRIVATE_ROOM_HINT_1); }
	}
	
	public void PasscodeClear()
	{
		bNeedGenerate = true;

		// Cleared layout: placeholder string at local y 53 with unit scale, and the unlocked
		// sprite shown.
		textPasscodeString.transform.localPosition = new Vector3(textPasscodeString.gameObject.transform.localPosition.x,53.0f,textPasscodeString.gameObject.transform.localPosition.z);
		textPasscodeString.transform.localScale = Vector3.one;
		textPasscodeString.SetText("_ \t_ \t_ \t_");
		
		spriteLockOn.gameObject.SetActive(false);
		spriteLockOff.gameObject.SetActive(true);
		
		GeneratedPasscode = string.Empty;
		for(int i = 0 ; i < textPasscodeNumbers.Length ; i++) {
			textPasscodeNumbers[i].SetText("_");
		}
	}
	
	public void PasscodeGen()
	{
		bNeedGenerate = false;
		
		int[] passcode = new int[TelreVo.Multiplayer.NetworkPlayer.PasscodeLength];
		string szPasscode = string.Empty;
		GeneratedPasscode = string.Empty;
		// Each digit feeds two strings: the display one with " \t" between digits and the compact
		// GeneratedPasscode, e.g. 3, 0, 7, 1 give "3 \t0 \t7 \t1" and "3071".
		for(int i = 0 ; i < passcode.Length ; i++) {
			passcode[i] = (int)Random.Range(0f, 10f);
			
			if(i > 0) szPasscode += " \t";
			szPasscode += passcode[i];
			
			GeneratedPasscode += passcode[i];
		}
		
		// Generated layout moves the string to local y 13.5 and shrinks it to 0.75 scale.
		textPasscodeString.gameObject.transform.localPosition = new Vector3(textPasscodeString.gameObject.transform.localPosition.x,13.5f,textPasscodeString.gameObject.transform.localPosition.z);
		textPasscodeString.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
		textPasscodeString.SetText(szPasscode);
		
		spriteLockOn.gameObject.SetActive(true);
		spriteLockOff.gameObject.SetActive(false);
		
		// Each entry reads passcode[i], so textPasscodeNumbers must have no more entries than
		// PasscodeLength.
		for(int i = 0 ; i < textPasscodeNumbers.Length ; i++) {
			textPasscodeNumbers[i].SetText(passcode[i]+string.Empty);
		}
	}
}
