/*
 * Plays the stage-start curtain: a clipped center cover shrinks while its tear sprite slides along
 * it, then the top and bottom covers glide onto two HUD anchors, after which listeners are told
 * and the object destroys itself. Awake detaches the object, records the cover positions for both
 * orientations, hides the anchors, applies the current orientation and style, and queues the
 * opening stinger music. StartTearAnimation must come after Awake; it starts the stage music and
 * the Tear coroutine. Orientation events from FluidUIPanel swap startPos, which the slide phase
 * reads, until TearDone unsubscribes.
 */
using UnityEngine;
using System.Collections;
using TelreVo.Game.ServiceModel.Dtos;

public class UIStageGoalTearAnimation : MonoBehaviour
{
    public Transform mainAnchor;
    public Transform topCover;
    public Transform botCover;
    public Transform centerCover;
    public exClipping clipper;
    public ex3DSprite topCoverSprite;
    public ex3DSprite botCoverSprite;
    public ex3DSprite topTeethSprite;
    public ex3DSprite botTeethSprite;
    public ex3DSprite centerCoverSprite;
    public ex3DSprite centerCoverTear;
    public Transform goalScreen;

    /// <summary>
    /// Clipper width read in Awake; the tear is finished once the width drops to zero or below.
    /// </summary>
    private float fullLength;
    /// <summary>
    /// Distance torn so far, grown by transitionSpeed units per second inside Tear.
    /// </summary>
    private float transitionLength;
    private float transitionSpeed;
    /// <summary>
    /// One-time pause in the tear; set to -1 after it is used so it never fires again.
    /// </summary>
    private float transitionPauseDuration;
    private float rootTearPosX;

    private FluidUIPanel fluidUiPanel;

    private Transform topCoverAnchor;
    private Transform botCoverAnchor;
    /// <summary>
    /// Index 0 is the top cover and index 1 the bottom cover; startPos refers to one of these two
    /// arrays.
    /// </summary>
    private Vector3[] rootLandscapePos;
    private Vector3[] rootPortraitPos;
    private Vector3[] startPos;

    private GameObject guiBackground;

    public event AnimationEndEventHandler AnimationEndEvent;

    public Transform tapHint { get; set; }

    #region MonoBehaviour methods
    void Awake()
    {
        transform.parent = null;    // You don't want the canvas tied to hud lol.
        // Keeps the original z but moves x and y to the world origin.
        Vector3 position = Vector3.zero;
        position.z = transform.position.z;
        transform.position = position;

        clipper.Add(centerCoverSprite);
        clipper.Add(centerCoverTear);
        // Read after both sprites are added to the clipper, so fullLength is the full uncut width.
        fullLength = clipper.width;
        rootTearPosX = centerCoverTear.transform.localPosition.x;
        transitionLength = 0;
        transitionSpeed = 3000;
        transitionPauseDuration = 0.4f;

        fluidUiPanel = GuiManager.Instance.GetComponentInChildren<FluidUIPanel>();
        fluidUiPanel.OrientationChangedEvent += new FluidUIPanel.OrientationChangedEventHandler(OnOrientationChanged);

        topCoverAnchor = TelreVo.Hud.Instance.bgCenterTop.transform;
        botCoverAnchor = TelreVo.Hud.Instance.bgCenterBot.transform;
        // Hidden until Tear finishes, when they are switched back on to replace the covers.
        topCoverAnchor.gameObject.SetActive(false);
        botCoverAnchor.gameObject.SetActive(false);

        rootLandscapePos = new Vector3[2];
        rootPortraitPos = new Vector3[2];
        rootPortraitPos[0] = topCover.position;
        rootPortraitPos[1] = botCover.position;
        // Landscape positions rotate the portrait ones by 90 degrees, (x, y) becoming (-y, x); for
        // example a top cover at (0, 300) maps to (-300, 0), matching the 90 degree z rotation
        // applied in landscape.
        rootLandscapePos[0] = new Vector3(-topCover.position.y, topCover.position.x, topCover.position.z);
        rootLandscapePos[1] = new Vector3(-botCover.position.y, botCover.position.x, botCover.position.z);

        // Must run after both position arrays are filled, because it points startPos at one of
        // them.
        OnOrientationChanged(fluidUiPanel.loadedOrientation);

        // Needs fullLength, so it must follow its assignment above.
        SetToScreenEdge(fluidUiPanel.loadedOrientation);

        ReparentTeeth();

        SetStyle();

        guiBackground = GameObject.Find("GUIbackground");
        if (guiBackground != null)
        {
            guiBackground.SetActive(false);
        }

        //BGM setup
        AudioUtils.PlaylistAutoAdvance(false);
        
        if (TelreVo.Stage.Current.IsMultiplayer)
        {
            AudioUtils.PlayNewSequence("bgm.of.full.course.puzzle",
                new string[] { "SE_STAGE_START_MULTIPLAYER_STINGER_00", "BGM_STAGE_MULTIPLAYER_00", "BGM_STAGE_MULTIPLAYER_01" });
        }
        else
        {
            AudioUtils.PlayNewSequence("bgm.of.full.course.puzzle",
                new string[] { "SE_STAGE_START_STINGER_00" });
        }
    }

    /// <summary>
    /// Face-up, face-down and unknown orientations match no case, so startPos and the rotation keep
    /// their previous values, though the borders are still set to not rotated.
    /// </summary>
    void OnOrientationChanged(DeviceOrientation orientation)
    {
        UIBorderFullscreen[] uiBorders = mainAnchor.GetComponentsInChildren<UIBorderFullscreen>();
        bool rotate = false;

        switch (orientation)
        {
            case DeviceOrientation.LandscapeRight:
            case DeviceOrientation.LandscapeLeft:
                startPos = rootLandscapePos;
                transform.localRotation = Quaternion.Euler(0, 0, 90);
                rotate = true;
                break;

            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
                startPos = rootPortraitPos;
                transform.localRotation = Quaternion.identity;
                break;
        }
        
        for (int i = 0; i < uiBorders.Length; i++)
        {
            uiBorders[i].isRotated = rotate;
        }

        // Keeps the goal screen upright in world space whatever rotation its parent now has.
        goalScreen.rotation = Quaternion.identity;
    }

    void SetToScreenEdge(DeviceOrientation orientation)
    {
        // World position of the screen's pixel origin; in landscape the object is turned 90
        // degrees, so the world y of that corner lines up with the cover's local x axis.
        Vector3 screenEdge = TelreVo.Hud.Instance.camera2d.ScreenToWorldPoint(Vector3.zero);
        Vector3 position = centerCover.localPosition;

        switch (orientation)
        {
            case DeviceOrientation.LandscapeRight:
            case DeviceOrientation.LandscapeLeft:
                // The cover is offset by half its full width from the screen edge.
                position.x = screenEdge.y + (fullLength / 2);
                break;
            
            case DeviceOrientation.Portrait:
            case DeviceOrientation.PortraitUpsideDown:
                position.x = screenEdge.x + (fullLength / 2);
                break;
        }
        centerCover.localPosition = position;
    }

    void ReparentTeeth()
    {
        topTeethSprite.transform.parent = topCover;
        botTeethSprite.transform.parent = botCover;
    }

    void SetStyle()
    {
        //boss or bonus?
        bool isBossStage = TelreVo.Stage.Current.HasBossMonster();
        bool isBonusStage = GameData.Instance.StageData.IsBonusStage(TelreVo.Stage.Current.Resource.Id);
        bool isBossOrBonus = isBossStage || isBonusStage;

        // State 1 marks a boss or bonus stage, state 0 any other; the icon is optional.
        int state = (isBossOrBonus) ? 1 : 0;
        UIMultiStateIcon icon = botCover.GetComponentInChildren<UIMultiStateIcon>();
        if (icon != null)
        {
            icon.SetState(state);
        }
    }
    #endregion

    #region Tear
    public void StartTearAnimation()
    {
        AudioUtils.FireCustomEvent("PaperTear");
        // Turns playlist auto advance back on after Awake switched it off, so the queued sequence
        // can continue.
        AudioUtils.PlaylistAutoAdvance(true);

        //Turn up the volume of the BGMs from the beginning!!!
        AudioUtils.OnlyPlaylistController.PlaylistVolume = 1.0f;

        // Only single-player stages queue their own music; multiplayer tracks were already queued
        // in Awake.
        if (!string.IsNullOrEmpty(TelreVo.Stage.Current.Logic.BGMusic) && !TelreVo.Stage.Current.IsMultiplayer)
        {
            AudioUtils.PlayInSequence(true, TelreVo.Stage.Current.Logic.BGMusic);
        }

        StartCoroutine(Tear());
    }

    IEnumerator Tear()
    {
        // perform teeering closing
        Vector3 pos = Vector3.zero;

        // Each frame cuts transitionSpeed times deltaTime, for example 3000 / 60 = 50 units at 60
        // fps.
        while(clipper.width > 0)
        {
            // Pauses once after more than 5 percent is torn; with fullLength 1000 that is once
            // transitionLength passes 50.
            if (transitionPauseDuration > 0 && transitionLength / fullLength > 0.05f)
            {
                //hard coded distance of %% clipped. everything is taken into account %%. at landscape.
                yield return new WaitForSeconds(transitionPauseDuration);
                transitionPauseDuration = -1f;
            }

            transitionLength += transitionSpeed * Time.deltaTime;
            clipper.width = fullLength - transitionLength;

            // Teethe animation stuff
            pos = centerCoverTear.transform.localPosition;
            // The tear sprite moves twice as far as the clip edge, and its y goes from -60 at the
            // start to -250 when fully torn.
            pos.x = rootTearPosX + transitionLength * 2;
            pos.y = (transitionLength / fullLength) * (-190) - 60;
            centerCoverTear.transform.localPosition = pos;
            yield return new WaitForEndOfFrame();
        }

        float time = 0;
        float duration = 0.5f;

        while(time < duration)
        {
            float mid = time / duration;
            // Vector2.Lerp drops z, so z is restored from startPos on the next line; mid runs from
            // 0 up to just below 1.
            pos = Vector2.Lerp(startPos[0], topCoverAnchor.position, mid);
            pos.z = startPos[0].z;
            topCover.position = pos;
            pos = Vector2.Lerp(startPos[1], botCoverAnchor.position, mid);
            pos.z = startPos[1].z;
            botCover.position = pos;

            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        // The loop stops before mid reaches 1, so the covers are snapped onto the anchors here.
        pos = topCoverAnchor.position;
        topCover.position = topCoverAnchor.position;
        pos = botCoverAnchor.position;
        botCover.position = botCoverAnchor.position;

        // Destroy inside TearDone takes effect at the end of the frame, so the anchor activation
        // below still runs.
        TearDone();
        topCoverAnchor.gameObject.SetActive(true);
        botCoverAnchor.gameObject.SetActive(true);
    }

    void TearDone()
    {
        if (AnimationEndEvent != null)
        {
            AnimationEndEvent();
        }

        TelreVo.Hud.Instance.ShowMyBlock(true);
        // A new delegate for the same target and method compares equal, so this removes the
        // handler added in Awake.
        fluidUiPanel.OrientationChangedEvent -= new FluidUIPanel.OrientationChangedEventHandler(OnOrientationChanged);
        Destroy(gameObject);
    }
    #endregion

    public delegate void AnimationEndEventHandler();
}
