/*
 * A keypad panel for entering a multiplayer passcode to join a selected server's stage. Passcode
 * holds one digit per slot, with -1 marking an empty slot, and CurrentIndex is the next slot to
 * fill. Digit buttons append, clear resets, and SyncDisplayText redraws btnInput after every
 * change. loadLevelInformation stores the stage and server and shows the boss face and level with
 * the host's heroes and name; OnPushed replays it from the stored values after wiring handlers.
 * GetPasscodeString returns the digits, or "-1" when any slot is not a digit.
 */
using UnityEngine;
using System.Text;

using TelreVo;
using TelreVo.Game.Shared;

public class UIMultiplayerPasscodeInput : UIPause
{
	public UIButton btnInput;
	public UIButton btnOk;
	public UIButton btnClear;
	public UIButton[] btnNumbers;

	/// <summary>
	/// Taken from NetworkPlayer so the keypad length matches the length the generator button uses.
	/// </summary>
	public static int PasscodeLength = TelreVo.Multiplayer.NetworkPlayer.PasscodeLength;

	public int[] Passcode { get; private set; }
	public int CurrentIndex { get; private set; }
	
	public SpriteRenderer SpriteMainHero;
	public SpriteRenderer SpriteSubHero;
	public SpriteRenderer SpriteMainBoss;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textBossLevel;
	
	eStageId eSelectedLevel;
	TelreVo.Multiplayer.NetworkPlayer pSelectedServer;
	
	public void loadLevelInformation(eStageId eId, TelreVo.Multiplayer.NetworkPlayer pServer)
	{
		eSelectedLevel = eId;
		pSelectedServer = pServer;
		
		eCharacterId eBoss;
		int iLevel;
		eSkillId eSkill;
		int iSkillLevel;
		
		bool bResult = StageUtils.FindBoss(eId, out eBoss, out iLevel, out eSkill, out iSkillLevel);
		
		// Any missing piece (no boss found, a NULL stage or no server) hides the hero, boss, title
		// and level widgets, including the level text's parent, and returns early.
		if(bResult == false || eId == eStageId.NULL || pServer == null) {
			if(SpriteMainHero != null) SpriteMainHero.gameObject.SetActive(false);
			if(SpriteSubHero != null) SpriteSubHero.gameObject.SetActive(false);
			if(SpriteMainBoss != null) SpriteMainBoss.gameObject.SetActive(false);
			
			if(textTitle != null) textTitle.gameObject.SetActive(false);
			if(textBossLevel != null) { textBossLevel.gameObject.SetActive(false);
				if(textBossLevel.transform.parent != null) textBossLevel.transform.parent.gameObject.SetActive(false); }
				
			return;
		} else {
			if(SpriteMainHero != null) SpriteMainHero.gameObject.SetActive(true);
			if(SpriteSubHero != null) SpriteSubHero.gameObject.SetActive(true);
			if(SpriteMainBoss != null) SpriteMainBoss.gameObject.SetActive(true);
			
			if(textTitle != null) textTitle.gameObject.SetActive(true);
			if(textBossLevel != null) { textBossLevel.gameObject.SetActive(true);
				if(textBossLevel.transform.parent != null) textBossLevel.transform.parent.gameObject.SetActive(true); }
				
			// 보스 아바타 세팅-
			StageCharacter.LoadFaceIntoSprite(SpriteMainBoss, eBoss, eSkill, iSkillLevel);
			// Hero faces come from the server player's main and sub hero, each with its skill
			// looked up in character data.
			StageCharacter.LoadFaceIntoSprite(SpriteMainHero, pServer.PlayerDto.MainHero.Id, GameData.Instance.CharacterData.GetProperties(pServer.PlayerDto.MainHero.Id).skillId, pServer.PlayerDto.MainHero.SkillLevel);
			StageCharacter.LoadFaceIntoSprite(SpriteSubHero, pServer.PlayerDto.SubHero.Id, GameData.Instance.CharacterData.GetProperties(pServer.PlayerDto.SubHero.Id).skillId, pServer.PlayerDto.SubHero.SkillLevel);
			
			textTitle.SetText(pServer.GetPlayerName(false));
			textBossLevel.SetText("" + iLevel);
		}
	}
	
	
	public void ClearPasscode()
	{
		// Passcode must already have been allocated in Awake.
		for(int i = 0 ; i < PasscodeLength ; i++) {
			Passcode[i] = -1;
		}
		CurrentIndex = 0;
		
		SyncDisplayText();
	}
	
	public void SetPasscode(int[] passcode)
	{
		if(passcode == null || passcode.Length != PasscodeLength)
			return;
		
		bool bPasscodeIsInvalid = false;
		
		// Digits are copied in order until the first -1; any -1 makes the whole code invalid and
		// it is cleared, so a partial code is never kept.
		for(int i = 0 ; i < PasscodeLength ; i++) {
			if(passcode[i] == -1) {
				bPasscodeIsInvalid = true;
				break;
			}
			Passcode[i] = passcode[i];
		}
		
		// A full valid code puts the cursor past the last slot, which blocks further keypad input
		// until cleared.
		CurrentIndex = PasscodeLength;
		
		if(bPasscodeIsInvalid) {
			ClearPasscode();
		}
		
		SyncDisplayText();
	}
	
	public override void Awake()
	{
        base.Awake();

        Passcode = new int[PasscodeLength];
        for(int i = 0 ; i < Passcode.Length ; i++) {
            Passcode[i] = -1;
        }
        CurrentIndex = 0;
        
        SyncDisplayText();
	}
	
	public override void OnPushed() {
		base.OnPushed();
		
		// Replaces the base close handler with one that also clears the typed passcode before
		// closing.
		btnClose.RemoveEventHandler(new UIButton.ButtonEventHandler(_OnBtnCloseClick));
		btnClose.AddUniqueEventHandler(OnBtnCloseClick);
		
		if(btnOk != null) btnOk.AddUniqueEventHandler(OnBtnOk);
		if(btnClear != null) btnClear.AddUniqueEventHandler(OnBtnClear);
		for(int i = 0 ; i < btnNumbers.Length ; i++) {
			if(btnNumbers[i] != null) btnNumbers[i].AddUniqueEventHandler(OnBtnKeycode);
		}
		
		// Re-applies the last stored stage and server, so a loadLevelInformation call made before
		// pushing shows up once the panel is open.
		loadLevelInformation(eSelectedLevel, pSelectedServer);

		SyncDisplayText();
	}
	public override void OnPopped() {
		base.OnPopped();
		btnClose.evClick -= OnBtnCloseClick;
		
		if(btnOk != null) btnOk.evClick -= OnBtnOk;
		if(btnClear != null) btnClear.evClick -= OnBtnClear;
		for(int i = 0 ; i < btnNumbers.Length ; i++) {
			if(btnNumbers[i] != null) btnNumbers[i].evClick -= OnBtnKeycode;
		}
	}

	private void OnBtnCloseClick (UIButton src) {
		ClearPasscode();
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
	}
	
	private void OnBtnOk(UIButton src)
	{
		// OK only closes the panel; the entered digits stay in Passcode and can still be read
		// through GetPasscodeString.
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
	}
	
	private void OnBtnOk_Original (UIButton src) {
	}
	
	private void OnBtnClear (UIButton src) {
		CurrentIndex = 0;
		for(int i = 0 ; i < Passcode.Length ; i++) {
			Passcode[i] = -1;
		}
		SyncDisplayText();
	}
	
	private void OnBtnKeycode (UIButton src) {
		// The digit is parsed from the pressed button's label text, so each number button's label
		// must be an integer.
		string szKeycode = src.label._text;
		int iKeycode = System.Convert.ToInt32(szKeycode);
		
		// Presses past the last slot are ignored; e.g. with four slots filled, CurrentIndex stays
		// 4 and the press only redraws.
		if(CurrentIndex < Passcode.Length) {
			Passcode[CurrentIndex] = iKeycode;
			CurrentIndex++;
			if(CurrentIndex > Passcode.Length) CurrentIndex = Passcode.Length;
		}
		
		SyncDisplayText();
	}

	private void SyncDisplayText()
	{
		StringBuilder sb = new StringBuilder();
		for(int i = 0 ; i < Passcode.Length ; i++) {
			// Filled slots show their digit and empty ones an underscore, each followed by a
			// space, e.g. 3 and 0 entered out of four give "3 0 _ _ ".
			if(i <= CurrentIndex && Passcode[i] >= 0) {
				sb.Append(Passcode[i]);
			} else {
				sb.Append("_");
			}
			sb.Append(" ");
		}
		btnInput.SetText(sb.ToString());
	}
	
	public string GetPasscodeString()
	{
		StringBuilder sb = new StringBuilder();
		for(int i = 0 ; i < Passcode.Length ; i++) {
			// Any slot outside 0 to 9, including -1 for empty, discards the digits built so far
			// and returns "-1", the same value the generator button reports when it holds no
			// passcode.
			if(Passcode[i] >= 0 && Passcode[i] < 10) {
				sb.Append(Passcode[i]);
			} else {
				sb = new StringBuilder();
				sb.Append("-1");
				break;
			}
		}
		return sb.ToString();
	}
}
