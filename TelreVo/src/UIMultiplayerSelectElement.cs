/*
 * Lets the player pick which element's lunch box pair to use in multiplayer. Initialize clones the
 * saved lunch box selection and builds one UILunchBox_ElementPair under each element button. It
 * marks the current element and empty slots as not selectable, and indexes the full lunch box
 * items by element. OnPushed and OnPopped add and remove the click handlers, OnShow starts the
 * pulse animations of the selectable pairs, and a button click moves the highlight. Confirming a
 * changed choice writes the new heroes into SelectedData and the user state, broadcasts them and
 * closes the panels.
 */
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;
using TelreVo;
using UnityEngine;

public class UIMultiplayerSelectElement : UIPanel
{
	public UIButton btnOK;
	public UIButton[] btnElement;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textMessage;
	public UILunchBox_ElementPair lunchBox;
	public ex3DSprite overlay;

	/// <summary>
	/// Used mainly to cache the made changes.
	/// After this panel is closed, MainPlayer's dto will follow this one.
	/// </summary>
	public PlayerSummaryDto SelectedData { get; private set; }
	
	/// <summary>
	/// Indexed by element, not by lunch box order; a slot whose instantiation failed holds null.
	/// </summary>
	private UILunchBox_ElementPair[] pairArray;
	private Coroutine[] pulsateAnim;
	private LunchBoxItem[] dataLunchBox;
	/// <summary>
	/// The element index the panel opened with; OK applies changes only when selectedIndex differs
	/// from it.
	/// </summary>
	private int originalSelectedIndex;
	private int selectedIndex;
		
	public void Initialize(PlayerSummaryDto playerData, 
		eElementTypeId charElement)
	{
		this.SelectedData = playerData;
		var dto = PlayerHelper.CloneLunchBox(Player.Instance.UserState.Dto.LunchBoxSelection);
		pairArray = new UILunchBox_ElementPair[dto.Count];
		for (int i = 0; i < dto.Count; ++i)
		{
			var elementType = dto[i].ElementType;
			// Element values map to slots by subtracting one, so the element with value 1 uses
			// btnElement[0]; every element index must lie inside both btnElement and the arrays
			// sized by dto.Count.
			var elementIndex = (int)elementType-1;
			var btn = btnElement[elementIndex];
			var item = Instantiate(lunchBox, 
				btn.gameObject.transform.localPosition,
				btn.gameObject.transform.localRotation) as UILunchBox_ElementPair;
			if (item != null)
			{
				item.gameObject.transform.parent = btn.gameObject.transform;
				item.SetElement(elementType, 
					dto[i].MainCharacter, dto[i].SubCharacter, false);
				
				// The player's current element is marked as selected and made non-animating, so it
				// never gets a click handler or a pulse.
				if(elementType == charElement){
					originalSelectedIndex = elementIndex;
					selectedIndex = elementIndex;
					item.isAnimate = false;
				}
				
				if (dto[i].MainCharacter == eCharacterId.NULL)
					item.isAnimate = false;
					
				// The button copies the pair's animate flag and sprite, so OnPushed, OnShow and
				// the click handler can work on the button alone.
				btn.isAnimate = item.isAnimate;
				btn.buttonSprite = item.buttonSprite;
				
				// Buttons that cannot be chosen get a copy of the overlay, placed at the fixed
				// local offset (0, -80, -11) under the button.
				if(!btn.isAnimate){
					var overlayInstance = Instantiate(overlay, 
						btn.gameObject.transform.localPosition,
						btn.gameObject.transform.localRotation) as ex3DSprite;
					if(overlayInstance != null){
						overlayInstance.gameObject.transform.parent = btn.gameObject.transform;
						overlayInstance.gameObject.transform.localPosition = new Vector3(0,-80,-11);
					}
				}
				// All highlight sprites start hidden; a click shows the highlight of the chosen
				// button.
				btn.buttonSprite.gameObject.SetActive(false);
			}
			
			pairArray[elementIndex] = item;
		}
		// The templates used by Instantiate are hidden once every copy exists.
		lunchBox.SetActive(false);
		overlay.gameObject.SetActive(false);
		
		var dataCollection = Player.Instance.UserState.GetLunchBoxItems();
		dataLunchBox = new LunchBoxItem[dto.Count];
		// Items whose main character has no element are skipped, and every other item lands in the
		// slot of its element; if two items share an element, only the later one is kept.
		for(int i = 0; i<dataCollection.Count;i++){
			var elementType = GameData.Instance.CharacterData.
				GetProperties(dataCollection[i].Main.Dto.Id).elementType;
			if(elementType == eElementTypeId.NULL) continue;
			var elementIndex = (int)elementType-1;
			dataLunchBox[elementIndex] = dataCollection[i];
		}
		
		// One coroutine handle per pair, so StopPulsateAnim can stop each pulse later.
		pulsateAnim = new Coroutine[pairArray.Length];
	}
	
	public override void OnPushed ()
	{
		base.OnPushed ();
		
		btnOK.evClick += onbtnOKClicked;
		// Only selectable buttons get the handler, and OnPopped removes it under the same
		// isAnimate test, so adding and removing stay matched.
		for (int i = 0; i < btnElement.Length; i++) {
			if(btnElement[i].isAnimate)
				btnElement[i].AddUniqueEventHandler(onBtnCharacterClicked);
		}
	}

	public override void OnPopped ()
	{
		base.OnPopped ();
		
		btnOK.evClick -= onbtnOKClicked;
		for (int i = 0; i < btnElement.Length; i++) {
			if(btnElement[i].isAnimate)
				btnElement[i].evClick -= onBtnCharacterClicked;
		}
		StopPulsateAnim();
	}

	public override void OnShow(){
		for (int i = 0; i < pairArray.Length; i++) {
			if(pairArray[i] != null && pairArray[i].isAnimate)
				pulsateAnim[i] = StartCoroutine(
					TransformUtils.AnimPulsate(
						pairArray[i].gameObject.transform,
						Vector3.one , new Vector3(1.05f,1.05f,1),2f));
		}
	}
	
	void StopPulsateAnim(){
		for(int i = 0; i < btnElement.Length; i++) {
			if(pulsateAnim[i] != null){
				StopCoroutine(pulsateAnim[i]);
				pulsateAnim[i] = null;
			}
		}
	}
	
	void onBtnCloseClicked(UIButton btn) {
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
	}
	
	void onbtnOKClicked(UIButton btn) {
		// If the selection didn't change then just close.
		if(originalSelectedIndex != selectedIndex)
			onbtnOKReallyClicked(null);
		else
			GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
	}
	
	void onbtnOKReallyClicked(UIButton btn) {
		// The lunch box item stored for the chosen element supplies the id, level and skill level
		// of both heroes.
		var dto = dataLunchBox[selectedIndex];
		Debug.Log("[onbtnOKReallyClicked] selectedIndex: "+selectedIndex);
		
		// Device is set to the local player's PlayerId from the user summary.
		SelectedData.Device = Player.Instance.UserState.
			Summary.PlayerId;
		
		SelectedData.MainHero.Id = dto.Main.Dto.Id;
		SelectedData.MainHero.Level = dto.Main.Dto.Level;
		SelectedData.MainHero.SkillLevel = dto.Main.Dto.SkillLevel;
		SelectedData.SubHero.Id = dto.Sub.Dto.Id;
		SelectedData.SubHero.Level = dto.Sub.Dto.Level;
		SelectedData.SubHero.SkillLevel = dto.Sub.Dto.SkillLevel;
		
		PlayerHelper.SelectCharacter(Player.Instance.UserState.Dto,
			dto.Main.Dto.Id,
			GameData.Instance.CharacterData);
			
		// Storing the new index means a later OK without a new choice just closes; the updated
		// summary is then sent through SendActUpdateBroadcastData.
		if(originalSelectedIndex != selectedIndex){
			originalSelectedIndex = selectedIndex;
			var data = NetworkPlayer.
				ConstructBroadcastDataFromPlayerSummaryDto(SelectedData);			
			MultiplayerManager.Instance.SendActUpdateBroadcastData(data);
		}
		
		// Two closes: the current panel through GUI_NULL, then the select-element panel by its own
		// id.
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL);
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_MULTIPLAYER_SELECT_ELEMENT, eGUI_Control.GUI_NORMAL);
	}
	
	void onBtnCharacterClicked(UIButton src) {
		for (int i=0;i<btnElement.Length;i++) {
			if(src == btnElement[i]){
				// A click on the already selected button is ignored. Otherwise every pulse is
				// stopped, the old highlight is hidden, pulses restart for all selectable pairs
				// except the new choice, and the new highlight is shown.
				if(i != selectedIndex){
					StopPulsateAnim();
					btnElement[selectedIndex].buttonSprite.gameObject.SetActive(false);
					for(int j=0;j<pairArray.Length;j++)
						if(j != i && pairArray[j].isAnimate)
							pulsateAnim[j] = StartCoroutine(
								TransformUtils.AnimPulsate(
									pairArray[j].gameObject.transform,
									Vector3.one , new Vector3(1.05f,1.05f,1),2f));
					src.buttonSprite.gameObject.SetActive(true);
					selectedIndex = i;
					break;
				}
			}
		}
	}
}
