/*
 * Turns the rocket into a button. In multiplayer a click launches straight away; otherwise it
 * opens the role selection panel and launches once that panel pops with a mode other than CLOSE.
 * The launch coroutine moves the main avatar into the seats, waits out the fly animation and then
 * changes scene, while isLaunching blocks a second launch.
 */
using TelreVo;
using TelreVo.Multiplayer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/*	CLASS UIMultiplayerRocketButton
*	PURPOSE: Controls the Rocket button
*/

public class UIMultiplayerRocketButton : UIButton {

    public Animation OnClickAnimation;
    public Transform vfxAnchor;
    public GameObject rocketVfx;
    public Transform pilotAnchor;
    public Transform copilotAnchor;
    public ParticleSystem vfx_bomb_fever;

    public SpriteRenderer rocketSprite;
    public UIMultiplayerRocket rocketItem;

    /// <summary>
    /// Set when a launch starts and cleared only after the scene change is requested, so clicks
    /// during the flight are ignored.
    /// </summary>
    private bool isLaunching;
    
    public override void Start() {
        base.Start();
        evClick += OnClickRocket;
    }
    
    private void OnClickRocket(UIButton rocket) {
        if (World.IsMultiplayer) {
            OnClickLoadScene(rocket);
        } else {
            OnClickSelectMode(rocket);
        }
    }
    
    private void OnClickLoadScene(UIButton src) {
        if (isLaunching) {
            return;
        }
        isLaunching = true;
        StartCoroutine(RocketLaunch());
    }

    /// <summary>
    /// Also disables button input while the rocket is hidden. Does nothing when no rocket item is
    /// assigned.
    /// </summary>
    public void ToggleRocketVisibility(bool isShow) {
        if (rocketItem != null) {
            isEnabled = isShow;
            rocketItem.gameObject.SetActive(isShow);
         }
    }

    /// <summary>
    /// Hides the rocket for 0.3 s while the bomb effect's parent is switched on, then shows it
    /// again. The final 2 s wait makes a caller that yields this coroutine wait 2.3 s in total.
    /// </summary>
    public IEnumerator PlayExplode() {
        ToggleRocketVisibility(false);

        vfx_bomb_fever.transform.parent.gameObject.SetActive(true);
        AudioUtils.FireCustomEvent("Tap0");

        yield return new WaitForSeconds(0.3f);

        ToggleRocketVisibility(true);
        yield return new WaitForSeconds(2);
    }

    private IEnumerator RocketLaunch() {
        AudioUtils.FireCustomEvent("TutorialCharFlies00");
        AudioUtils.FireCustomEvent("TutorialCharFlies02");
        yield return StartCoroutine(World.Instance.avatarManager.mainAvatar.JumpToRocket(pilotAnchor, copilotAnchor));

        // Stays 0 when no click animation is assigned, so the wait loop is skipped and the scene
        // changes right after the avatar jump.
        float launchAnimTimer = 0f;
        if (OnClickAnimation != null) {
            OnClickAnimation.Play("MultiplayerRocketFlyAnim");
            AudioUtils.FireCustomEvent("RocketLaunch");
            launchAnimTimer = OnClickAnimation["MultiplayerRocketFlyAnim"].length;
        }

        while (launchAnimTimer > 0) {
            launchAnimTimer -= Time.deltaTime;
            yield return null;
        }
        
        // From multiplayer this returns to main. Otherwise it enters the multiplayer main scene
        // and starts its map music through the callback.
        if (World.IsMultiplayer) {
            MultiplayerManager.Instance.GoToMain();
        } else {
            MultiplayerManager.Instance.GoToMultiplayerMain(StartMultiplayerMapMusic);
        }
        isLaunching = false;
        
        
    }
    
    private void StartMultiplayerMapMusic() {
        MultiplayerManager.Instance.StartMultiplayerMapMusic(true);
    }
    
    private void OnClickSelectMode(UIButton src) {
        StartCoroutine(CoOpenPanel());
    }

    private IEnumerator CoOpenPanel() {
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_MULTIPLAYER_SELECT_ROLE, eGUI_Control.GUI_NORMAL
            , (UIPanel p) => {
            var ui = p as UIMultiplayerSelectRole;
            if (ui != null) {

                ui.evOnPopped += () => {
                    
                    if (World.MultiplayerSelectedMode != (int)World.MULTIPLAYER_SELECTED_MODE.CLOSE) {
                        OnClickLoadScene(null);
                    }
                };
            }
        }
        );

        yield return new WaitForSeconds(1);



    }


}
