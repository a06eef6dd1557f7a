/*
 * Shows one player slot in the multiplayer lobby as a rocket carrying hero faces, a name, a player
 * number and a status bubble. LoadPlayer fills the slot from a NetworkPlayer, or turns it into an
 * empty waiting slot when given null, and returns whether the slot belongs to the local player.
 * SetReady, SetConflict and SetRocketOverlay update the cached ready and clash flags and then go
 * through SetBubbleState, which decides which bubble is visible. The parameterless Initialize
 * hides the bubbles and overlay, clears the flags and Facebook id, and moves the stretch animation
 * to its own layer. The element overload instead shows two fixed heroes of one element without any
 * network player.
 */
using System.Collections.Generic;
using UnityEngine;

using TelreVo;
using TelreVo.Game.Shared;
using TelreVo.Multiplayer;

using JsonFx.Json;

public class UIMultiplayerRocket : UIEntity {

    // UI Components.
    public exTextureInfo rocketActiveTexture;
    public exTextureInfo rocketWaitTexture;
    public GameObject charContainer;
    public SpriteRenderer charMain;
    public SpriteRenderer charSub;
    public SpriteRenderer profilePicture;
    public SpriteRenderer emptyProfilePicture;
    public ex3DSprite rocketSprite;
    public ex3DSprite rocketBelt;
    public ex3DSprite ribbon;
    public ex3DSprite profileOutline;
    public ex3DSprite rocketOverlay;
    public ex3DSprite shinySprite;
    public UITextMeshShadow textPlayerNumber;
    public UITextMeshShadow textPlayerName;
    public UITextMeshShadow textScore;
    public UITextMeshShadow textHost;
    public GameObject bubbleOK;
    public GameObject bubbleX;
    public GameObject bubbleDot;
    public Animation rocketAnim;
    public Transform vfxAnchor;
    public Transform rocketExhaustAnchor;
    public GameObject rocketVfx;
    public GameObject youVfxPrefab;
    
    private GameObject youVfxInstance;
    /// <summary>
    /// Scale of the character container for other players. LoadPlayer swaps in the larger
    /// charContainerYouScale (2 instead of 1.5) for the local player's slot.
    /// </summary>
    private Vector3 charContainerNormalScale = new Vector3(1.5f, 1.5f, 1f);
    private Vector3 charContainerYouScale = new Vector3(2f, 2f, 1f);
    
    // Properties.
    public NetworkPlayer NetPlayer { get; private set; }
    public eElementTypeId Element { get; private set; }
    public bool IsClash { get { return isCurrentClash; } }
    public bool IsReady { get { return isCurrentReady; } }
    public string FacebookId { get; private set; }
    
    // Variables.
    private bool isCurrentClash;
    private bool isCurrentReady;
    private List<eCharacterId> charList;
    
    // Functions.
    public void Initialize() {
        // Disable the bubble first.
        bubbleOK.SetActive(false);
        bubbleX.SetActive(false);
        bubbleDot.SetActive(false);
        rocketOverlay.gameObject.SetActive(false);

        isCurrentClash = false;
        isCurrentReady = false;
        
        FacebookId = string.Empty;

        // Use layer 1 to play this animation, so if you click it while scaling it'll override the animation.
        AnimationState rocketScaleAnim = rocketAnim["RocketStretch"];
        rocketScaleAnim.layer = 1;
    }
    
    /// <summary>
    /// Sets up a rocket that shows a fixed element rather than a network player. A nonzero rotY
    /// pushes the belt, shiny sprite and both hero faces to fixed z depths. Then the shiny sprite
    /// is toggled, only the belt is tinted, and SetFixCharacter picks two heroes of that element.
    /// </summary>
    public void Initialize(eElementTypeId elementType, float rotY, bool isShiny) {
        // If player host
        if (rotY != 0) {
            // Fix Layer
            rocketBelt.transform.localPosition = new Vector3(
                rocketBelt.transform.localPosition.x,
                rocketBelt.transform.localPosition.y,
                1);
			
            if (shinySprite != null) {
                shinySprite.transform.localPosition = new Vector3(
                    shinySprite.transform.localPosition.x, 
                    shinySprite.transform.localPosition.y, 
                    -3.8f);
            }
			
            // Of the three front layers, the main face gets the smallest z (-4), then the shiny
            // sprite (-3.8), then the sub face (-3.5).
            charMain.transform.localPosition = new Vector3(
                charMain.transform.localPosition.x, 
                charMain.transform.localPosition.y, 
                -4);

            charSub.transform.localPosition = new Vector3(
                charSub.transform.localPosition.x, 
                charSub.transform.localPosition.y, 
                -3.5f);
        }
		
        if (shinySprite != null) {
            shinySprite.gameObject.SetActive(isShiny);
        }
		
        Element = elementType;

        SetRocketBeltColor(elementType);
		
        SetFixCharacter(elementType);
    }

    /// <summary>
    /// The X bubble is set right away, and the stretch animation replays only when the clash flag
    /// actually changes, so repeated calls with the same value do not restart it. SetBubbleState
    /// then reconciles all three bubbles, which hides the X again for a host or an empty slot.
    /// </summary>
    public void SetConflict(bool isConflict) {
        bubbleX.SetActive(isConflict);
        if (isCurrentClash != isConflict) {
            isCurrentClash = isConflict;
            rocketAnim.Play("RocketStretch");
        }
        
        SetBubbleState();
    }

    public void SetReady(bool isReady) {
        
        // Unity's equality check is true for a destroyed component, so a ready update that arrives
        // after the slot was destroyed returns before touching any child objects.
        if (this == null || gameObject == null) {
            return;
        }

        bubbleOK.SetActive(isReady);
        
        if (isCurrentReady != isReady) {
            isCurrentReady = isReady;
            rocketAnim.Play("RocketStretch");
        }
        
        SetBubbleState();
    }

    public void SetRocketOverlay(bool isDark) {
        rocketOverlay.gameObject.SetActive(isDark);
        SetBubbleState();
    }
    
    /// <summary>
    /// Keeps at most one bubble visible. No player or a host shows nothing; otherwise a clash shows
    /// X; otherwise ready shows OK and not ready shows the dot. Example: a client with both
    /// isCurrentClash and isCurrentReady true shows only X.
    /// </summary>
    private void SetBubbleState() {
        if (NetPlayer == null || NetPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) {
            // Do not show bubble for host.
            bubbleX.SetActive(false);
            bubbleOK.SetActive(false);
            bubbleDot.SetActive(false);
            return;
        }
        
        if (isCurrentClash) {
            bubbleX.SetActive(true);
            bubbleOK.SetActive(false);
            bubbleDot.SetActive(false);
        } else {
            bubbleX.SetActive(false);
            if (NetPlayer != null && NetPlayer.MultiplayerRole != NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) {
                if (isCurrentReady) {
                    bubbleOK.SetActive(true);
                    bubbleDot.SetActive(false);
                } else {
                    bubbleOK.SetActive(false);
                    bubbleDot.SetActive(true);
                }
            }
        }
    }
    
    /*
    * This method is used to color the bg and ribbon
    */
    public void SetElementColor(eElementTypeId elementType) {
        // Unlike SetRocketBeltColor, this also tints the ribbon, and it uses the darker element
        // variant for the profile outline and the player number text.
        Vector4 color = ElementColor.GetHSLColor(elementType);
        rocketBelt.color = color;
        ribbon.color = color;
        profileOutline.color = ElementColor.GetDarkElementColor(elementType);
        textPlayerNumber.SetColor(ElementColor.GetDarkElementColor(elementType));
    }
    
    public void SetRocketBeltColor(eElementTypeId elementType) {
        Vector4 color = ElementColor.GetHSLColor(elementType);
        rocketBelt.color = color;
    }
    
    /// <summary>
    /// The main face is always shown. The sub face is shown only when subHeroId is not NULL. Each
    /// face sprite is loaded from the hero's skill id in CharacterData together with the given
    /// skill level.
    /// </summary>
    public void SetCharacter(eCharacterId mainHeroId, int mainHeroLevel, int mainHeroSkillLevel, 
                             eCharacterId subHeroId, int subHeroLevel, int subHeroSkillLevel) {
        charMain.gameObject.SetActive(true);
        StageCharacter.LoadFaceIntoSprite(
            charMain, mainHeroId, GameData.Instance.CharacterData.GetProperties(mainHeroId).skillId, mainHeroSkillLevel, false);

        if (subHeroId != eCharacterId.NULL) {
            charSub.gameObject.SetActive(true);
            StageCharacter.LoadFaceIntoSprite(
                charSub, subHeroId, GameData.Instance.CharacterData.GetProperties(subHeroId).skillId, subHeroSkillLevel, false);
        } else {
            charSub.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Binds this slot to pPlayer, or to an empty waiting slot when pPlayer is null. Returns true
    /// only when pPlayer's id matches the local player's id.
    /// </summary>
    public bool LoadPlayer(NetworkPlayer pPlayer, int playerNumber) {
        exTextureInfo rocketInfo;
        string strPlayerName = string.Empty;
        bool isCurrentPlayer = false;
        // NetPlayer is assigned before SetReady, so the SetBubbleState call inside it already sees
        // the new player and its role.
        NetPlayer = pPlayer;
        if (pPlayer != null) {
            rocketInfo = rocketActiveTexture;
            // Broadcast data is read first and the game state after it. Only EMGS_READYTOSHOP
            // counts as ready.
            pPlayer.ReadBroadcastData();
            bool isReady = pPlayer.CurrentGameState == NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSHOP;
            SetReady(isReady);
            // The host gets the localized host label and never the dark overlay. A client stays
            // darkened until it is ready.
            if (pPlayer.MultiplayerRole == NetworkPlayer.EMULTIPLAYER_ROLE.EMR_SERVER) {
                textHost.SetText(GameData.Instance.Localization.Get(eLocalizationId.LID_Host)); //UI DONE
                rocketOverlay.gameObject.SetActive(false);
            } else {
                textHost.SetText("");
                rocketOverlay.gameObject.SetActive(!isReady);
            }

            if (pPlayer.PlayerId.Equals(MultiplayerManager.Instance.CurrentPlayer.PlayerId)) {
                isCurrentPlayer = true;
            }

            // Any previous highlight effect is destroyed before a new one is created, so reloading
            // the slot never stacks effects.
            if (youVfxInstance != null) {
                Destroy(youVfxInstance);
            }
            if (isCurrentPlayer) {
                // For the local player's slot, the effect is parented to the character container,
                // moved onto this slot's layer and placed at local z -5, and the container is
                // enlarged.
                youVfxInstance = Instantiate(youVfxPrefab, charContainer.transform.position, Quaternion.identity) as GameObject;
                youVfxInstance.transform.parent = charContainer.transform;
                GameUtils.ChangeLayer(youVfxInstance, gameObject.layer);
                youVfxInstance.transform.localPosition = new Vector3(0, 0, -5);
                charContainer.transform.localScale = charContainerYouScale;
            } else {
                if (youVfxInstance != null) {
                    Destroy(youVfxInstance);
                }
                youVfxInstance = null;
                charContainer.transform.localScale = charContainerNormalScale;
            }
            
            strPlayerName = pPlayer.GetPlayerNameByIndex(false, -1);

            // The slot's element comes from the main hero's properties and drives the
            // SetElementColor call further down.
            Element = GameData.Instance.CharacterData.GetProperties(pPlayer.PlayerDto.MainHero.Id).elementType;
            SetCharacter(
                pPlayer.PlayerDto.MainHero.Id, 
                pPlayer.PlayerDto.MainHero.Level, 
                pPlayer.PlayerDto.MainHero.SkillLevel, 
                pPlayer.PlayerDto.SubHero.Id, 
                pPlayer.PlayerDto.SubHero.Level, 
                pPlayer.PlayerDto.SubHero.SkillLevel);
			
            loadFacebookProfilePic(pPlayer.PlayerDto.FacebookId);
        } else {
            // Empty slot: it gets the waiting texture and label, hidden faces and bubbles, and no
            // profile picture. Element is set to NULL, so the colours below use the NULL element.
            rocketInfo = rocketWaitTexture;
            strPlayerName = GameData.Instance.Localization.Get(eLocalizationId.LID_waiting); //UI DONE
            if (charMain != null) {
                charMain.gameObject.SetActive(false);
            }
            if (charSub != null) {
                charSub.gameObject.SetActive(false);
            }
            Element = eElementTypeId.NULL;
            bubbleDot.SetActive(false);
            bubbleOK.SetActive(false);
            bubbleX.SetActive(false);
            unloadFacebookProfilePic();
        }

        // Set the sprite
        if (rocketSprite.textureInfo != rocketInfo) {
            rocketSprite.textureInfo = rocketInfo;
        }        
        
        // Set text
        if (textPlayerName.GetText() != strPlayerName) {
            textPlayerName.SetText(strPlayerName, 220f, null);
        }
        SetElementColor(Element);
        
        // playerNumber fills placeholder {0} of the localized player-number template.
        textPlayerNumber.SetText(string.Format(GameData.Instance.Localization.Get(eLocalizationId.LID_p1), playerNumber.ToString()));

        //body animations
        if (pPlayer != null) {
            rocketAnim.Play("MPRocketIdleLobby");
            textPlayerName.SetSkinColor(UITextMeshShadow.SkinColor.White);
        } else {
            rocketAnim.Stop();
            textPlayerName.SetSkinColor(UITextMeshShadow.SkinColor.Black);
        }
        return isCurrentPlayer;
    }
    
    /// <summary>
    /// Returns the current effect to the pool before spawning vfx at the anchor, so at most one
    /// flight effect exists per rocket; passing null just clears it. Two effects, recognised by
    /// prefab name, are then oriented: one copies the anchor's local rotation, the other points its
    /// right axis along the anchor's up.
    /// </summary>
    public void PlayRocketFlyEffect(GameObject vfx) {
        if (rocketVfx != null) {
            ObjectPool.Instance.ReleaseObject(rocketVfx);
            rocketVfx = null;
        }
        if (vfx != null) {
            rocketVfx = ObjectPool.Instance.SpawnObject(vfx,vfxAnchor.position,vfxAnchor);
            if (vfx.name == "rocket01_launch") {
                rocketVfx.transform.localRotation = vfxAnchor.localRotation;
            }
            if (vfx.name == "rocket02_multi_flying") {
                rocketVfx.transform.right = vfxAnchor.up;
            }
        }
    }
    
    // Select the first 2 characters having the corresponding element type.
    private void SetFixCharacter(eElementTypeId elementType) {
        const int neededCharacter = 2;
        
        int counter = 0;
        eCharacterId[] characterArr = new eCharacterId[neededCharacter];
        CharacterData charData = GameData.Instance.CharacterData;
        
        for (int i = 0; i < (int)eCharacterId.COUNT; ++i) {
            eCharacterId charId = (eCharacterId)i;
            if (charId == eCharacterId.NULL) {
                continue;
            }
            
            if (elementType == charData.GetProperties(charId).elementType) {
                characterArr[counter] = charId;
                ++counter;
            }
            
            if (counter >= characterArr.Length) {
                break;
            }
        }
        
        // The second match becomes the main hero with skill level 3, and the first becomes the sub
        // hero with skill level 2. For example, matches A then B show B as main and A as sub.
        SetCharacter(characterArr[1], 1, 3, characterArr[0], 1, 2);
    }
    
    /// <summary>
    /// Hides only the rocket body and its overlay; faces, texts and bubbles stay as they are.
    /// </summary>
    public void HideRocketForRocketlessUI() {
        rocketSprite.gameObject.SetActive(false);
        rocketOverlay.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// The picture object is enabled first. An empty id or "-1" means no picture, which hides it
    /// again and clears FacebookId. Any other id requests a 256×256 picture into profilePicture.
    /// </summary>
    private void loadFacebookProfilePic(string szFacebookId) {
        profilePicture.gameObject.SetActive(true);
        FacebookId = szFacebookId;
        if (string.IsNullOrEmpty(szFacebookId) || szFacebookId.Equals("-1")) {
            unloadFacebookProfilePic();
        } else{
            Social.LoadFacebookProfilePicture(szFacebookId, profilePicture, 256, 256);
        }
    }
    
    private void unloadFacebookProfilePic() {
        FacebookId = string.Empty;
        profilePicture.gameObject.SetActive(false);
    }
}
