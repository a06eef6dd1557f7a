/*
 * Drives a scrollable world map: World keeps itself in a static Instance, picks zoom limits from
 * the screen size, pans and zooms worldCamera, and keeps the view inside areaManager's bounds. It
 * also spawns pooled WorldElement objects such as flying coins and reward bursts. Initialize wires
 * up areas, zoom limits and the orientation handler and, once a player has a main character,
 * focuses the map on a stage. Each call to Tick then either advances elements, avatars, candy
 * events and inertial scrolling, or, while a camera shake runs, only the shake. WorldSplats drops
 * sprites from above onto random points of a rectangle and hands each landing to a SplatReveal,
 * and StageRankingData is a plain holder.
 */
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Ionic.Zlib;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Of the public static properties, only IsMultiplayer is read in this class; it turns off panning,
/// clamping, inertial scrolling and the single-player focus and avatar setup.
/// </summary>
public class World : MonoBehaviour {
    /// <summary>
    /// Live pooled elements: AddWorldElement appends them, and TickElements removes any whose Tick
    /// returns true and releases it back to ObjectPool.
    /// </summary>
    public List<WorldElement> Elements = new List<WorldElement>();

    public AreaManager areaManager;
    public GameObject areaContainer;

    public AvatarManager avatarManager;
    public UIEventPot magicalUrn;

    public Camera worldCamera;
    /// <summary>
    /// Supplies the current orientation for the zoom limits and the GUI camera used by the
    /// world/GUI conversions; Initialize subscribes to its orientation event and OnDestroy
    /// unsubscribes.
    /// </summary>
    public FluidUICamera fluidCamera;

    /// <summary>
    /// Starts as Normal; CameraShake switches it to CamShake, which pauses element, avatar and
    /// scroll ticking until the shake ends.
    /// </summary>
    protected State state;

    /// <summary>
    /// SetupZooms overwrites all four limits during Initialize, so the inspector values only hold
    /// before that.
    /// </summary>
    public int minOrthoSizePortrait;
    public int maxOrthoSizePortrait;
    public int minOrthoSizeLandscape;
    public int maxOrthoSizeLandscape;

    /// <summary>
    /// Also true when no areaManager is assigned, so a missing manager counts as still setting up.
    /// </summary>
    public bool waitForSetup {
        get {
            if (areaManager != null) {
                return !areaManager.isReady;
            }

            return true;
        }
    }

    /// <summary>
    /// Any orientation other than Portrait, including face-up or unknown, uses the landscape
    /// limits.
    /// </summary>
    public int minOrthoSize {
        get { return (fluidCamera.currentOrientation == DeviceOrientation.Portrait) ? (minOrthoSizePortrait) : (minOrthoSizeLandscape); }
    }

    public int maxOrthoSize {
        get { return (fluidCamera.currentOrientation == DeviceOrientation.Portrait) ? (maxOrthoSizePortrait) : (maxOrthoSizeLandscape); }
    }

    public static World Instance { get; protected set; }

    /// <summary>
    /// Zoom kept as a portrait-space size: in landscape the camera gets this value divided by
    /// aspect, so the long screen side spans the same world length either way. OnDestroy saves it
    /// and SetupFocus restores it.
    /// </summary>
    protected float logicalOrthoSize;
    /// <summary>
    /// Per-tick pan delta for a fling; while it is nonzero, CameraTick keeps moving the map, scaled
    /// down along the damping curve by dampenTime.
    /// </summary>
    protected Vector2 areaScrollVelocity;
    protected float dampenTime;
    protected MinMaxToggle cameraToggleMode;
    /// <summary>
    /// Handle of the last started zoom animation, kept so RequestZoom and ToggleMinMaxZoom can stop
    /// it before changing zoom.
    /// </summary>
    protected Coroutine zoomCoroutine;

    /// <summary>
    /// Camera position captured when a shake starts; each shake step offsets around it, and the
    /// shake ends by returning there.
    /// </summary>
    protected Vector2 shakePos;
    protected float shakeMagnitude;
    protected float shakeTimer;
    protected float shakeDuration;

    public static bool IsMultiplayer { get; set; }
    public static int MultiplayerSelectedMode { get; set; }

    public static eStageId mainStageId { get; set; }
    public static eStageId coinStageId { get; set; }
    public static int moveState { get; set; }

    public static List<eCharacterId> bossCharacterIdList { get; set; }
    public static List<int> bossLevelList { get; set; }
    public static List<eSkillId> bossSkillIdList { get; set; }
    public static List<int> bossSkillLevelList { get; set; }

    public static bool isSeenHeroGachaPopup { get; set; }
    public static bool isSeenMonsterGachaPopup { get; set; }
    public static bool isHasCompareNewCollection { get; set; }

    public UIAreaMap[] areas { get; protected set; }

    /// <summary>
    /// A second World logs an error and leaves Instance pointing at the first; the first one takes
    /// its starting zoom from the camera size set in the scene.
    /// </summary>
    void Awake() {
        if (Instance != null) {
            Debug.LogError("[World] Multiple instance detected!");
            return;
        } else {
            Instance = this;
            logicalOrthoSize = worldCamera.orthographicSize;
        }
    }

    /// <summary>
    /// Estimates the screen diagonal in inches from pixel counts and DPI and picks fixed limits by
    /// it. Min and max are set equal in each orientation, so RequestZoom's clamp pins the zoom to
    /// one value. Example: 1080x1920 pixels at 420 DPI gives 2.57 by 4.57 inches, a diagonal of
    /// about 5.24, so the smaller-screen branch is taken.
    /// </summary>
    void SetupZooms() {
        float width = DisplayMetricsAndroid.WidthPixels / DisplayMetricsAndroid.XDPI;
        float height = DisplayMetricsAndroid.HeightPixels / DisplayMetricsAndroid.YDPI;
        float diag = Mathf.Sqrt(width * width + height * height);

        if (diag > 5.5f) {
            minOrthoSizePortrait = maxOrthoSizePortrait = 1500;
            minOrthoSizeLandscape = maxOrthoSizeLandscape = 1180;
        } else {
            minOrthoSizePortrait = maxOrthoSizePortrait = 1220;
            minOrthoSizeLandscape = maxOrthoSizeLandscape = 930;
        }
    }

    /// <summary>
    /// Hook for subclasses; Initialize calls it only when a Player exists, after the first focus
    /// and before avatars are set up.
    /// </summary>
    protected virtual void OnStart() {

    }

    public bool GetNodePosition(string stageIdStr, ref Vector3 node_pos) {
        return areaManager.GetNodePosition(stageIdStr, ref node_pos);
    }

    /// <summary>
    /// Unlike GetNodePosition, this asks areaManager for the stage position, which SetupFocus and
    /// animateFlyingSpell use as the camera target.
    /// </summary>
    public bool GetFocusPosition(string stageIdStr, ref Vector3 focus_pos) {
        return areaManager.GetStagePosition(stageIdStr, ref focus_pos);
    }

    public UIStageButton GetStageButton(string stageIdStr) {
        return areaManager.GetStageButton(stageIdStr);
    }

    public UISealedHeroButton GetSealedHeroButton(string characterIdStr) {
        return areaManager.GetSealedHeroButton(characterIdStr);
    }

    public UIMultiplayerRocketButton GetMultiplayerRocketButton( string stageIdStr)
    {
        return areaManager.GetMultiplayerRocketButton(stageIdStr);
    }

    /// <summary>
    /// Eases logicalOrthoSize from 'from' to 'to' with SmoothStep over duration seconds, applying
    /// the camera size each frame and then either centring on focus_pos or just clamping. The
    /// fraction is computed before time advances, so the first frame applies t = 0, and the loop
    /// stops as soon as the accumulated time passes duration.
    /// </summary>
    IEnumerator AnimateZoomIn(float from, float to, float duration, bool has_focus_pos, Vector3 focus_pos) {
        var time = 0.0f;
        while (time <= duration) {
            logicalOrthoSize = Mathf.SmoothStep(from, to, time / duration);
            time += Time.deltaTime;
            SetOrthographicSize();

            if (has_focus_pos) MoveTo(focus_pos);
            else ClampAreaToScreen();

            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }

    /// <summary>
    /// Order matters: SetupZooms runs before any focus, so the limits are set when SetupFocus
    /// starts its zoom. With no Player, the method stops after hooking orientation changes. A
    /// player without a main character gets the area manager hidden until HandleOnCharacterSelected
    /// runs SetupFocus.
    /// </summary>
    public void Initialize() {
        ResourcesManager.Instance.Audio.LoadMapSoundGroup();
        SetupZooms();
        if (!IsMultiplayer) {
            areaManager.Init();
        } else {
            // Multiplayer skips areaManager.Init and initializes each active UIAreaMap child
            // directly; false leaves inactive children out.
            areas = areaContainer.GetComponentsInChildren<UIAreaMap>(false);
            for (int i = 0; i < areas.Length; i++) {
                UIAreaMap area = areas[i];
                area.Initialize(0);
            }
        }
        fluidCamera.onOrientationChange += OnOrientationChanged;
        // Starting at max means the first ToggleMinMaxZoom animates toward minOrthoSize.
        cameraToggleMode = MinMaxToggle.max;

        if (Player.Instance == null) {
            return;
        } else {
            if (!Player.Instance.UserState.HasSelectedMainCharacter()) {
                areaManager.gameObject.SetActive(false);
            } else {
                if (!IsMultiplayer) {
                    SetupFocus();
                    // Later SetupFocus calls skip the farthest-stage override; the flag is static,
                    // so it carries over to later World instances in the same run.
                    isDoneFirstFocus = true;
                }
            }

            OnStart();

            if (!IsMultiplayer) {
                avatarManager.Initialize(areaManager);
                CandyEventManager.Instance.Initialize(magicalUrn);
            }
        }
    }

    /// <summary>
    /// The camera size is recomputed before clamping, because the visible bounds ClampAreaToScreen
    /// measures depend on it.
    /// </summary>
    protected virtual void OnOrientationChanged(DeviceOrientation orientation) {
        SetOrthographicSize();
        ClampAreaToScreen();
    }

    /// <summary>
    /// Example: logical size 1200 in landscape with aspect 2.0 gives a camera size of 600, so the
    /// visible half-width is 1200, matching the portrait half-height.
    /// </summary>
    void SetOrthographicSize() {
        if (fluidCamera.currentOrientation == DeviceOrientation.Portrait)
            worldCamera.orthographicSize = logicalOrthoSize;
        else worldCamera.orthographicSize = logicalOrthoSize / worldCamera.aspect;
    }

    /// <summary>
    /// Unsubscribing stops the camera from calling into a destroyed World; the zoom is stored as
    /// text for SetupFocus to parse on the next load.
    /// </summary>
    void OnDestroy() {
        fluidCamera.onOrientationChange -= OnOrientationChanged;

        PlayerPreference.Set(PlayerPreference.ePreferences.lastzoomlevel, logicalOrthoSize.ToString());
    }

    public void RequestZoom(float delta) {
        // Stops any running zoom animation so it cannot overwrite this change on the
        // next frame.
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);
        // Example: 1300 plus 300 with limits 1000 and 1500 clamps to 1500.
        logicalOrthoSize = Mathf.Clamp(logicalOrthoSize + delta, minOrthoSize, maxOrthoSize);
        SetOrthographicSize();
        ClampAreaToScreen();
    }

    /// <summary>
    /// Flips the mode, then animates over 0.3 s from the current zoom to the new limit with no
    /// focus point, so each frame clamps instead of recentring.
    /// </summary>
    public void ToggleMinMaxZoom() {
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);

        cameraToggleMode = (cameraToggleMode == MinMaxToggle.max) ? MinMaxToggle.min : MinMaxToggle.max;
        if (cameraToggleMode == MinMaxToggle.min) {
            zoomCoroutine = StartCoroutine(AnimateZoomIn(logicalOrthoSize, minOrthoSize, 0.3f, false, Vector3.zero));
        } else {
            zoomCoroutine = StartCoroutine(AnimateZoomIn(logicalOrthoSize, maxOrthoSize, 0.3f, false, Vector3.zero));
        }
    }

    /// <summary>
    /// A direct drag cancels any fling so leftover inertia does not keep moving the map under the
    /// finger.
    /// </summary>
    public void DragArea(Vector2 delta) {
        if (IsMultiplayer) return;
        CancelSmoothScroll();
        MoveArea(delta);
    }

    /// <summary>
    /// Sets the fling delta and restarts the damping curve from zero; CameraTick applies it on
    /// later ticks.
    /// </summary>
    public void SmoothScrollArea(Vector2 delta) {
        if (IsMultiplayer) return;
        areaScrollVelocity = delta;
        dampenTime = 0.0f;
    }

    /// <summary>
    /// The delta is subtracted so the map follows the finger: dragging right moves the camera left.
    /// Only x and y change, and z keeps the camera's depth.
    /// </summary>
    void MoveArea(Vector2 delta) {
        if (IsMultiplayer) return;

        Vector3 camPos = worldCamera.transform.position;
        camPos.x -= delta.x;
        camPos.y -= delta.y;
        worldCamera.transform.position = camPos;

        ClampAreaToScreen();
    }

    /// <summary>
    /// Has no multiplayer guard of its own, but the ClampAreaToScreen it calls still returns early
    /// in multiplayer.
    /// </summary>
    public void MoveTo(Vector2 targetPos) {
        Vector3 camPos = worldCamera.transform.position;
        camPos.x = targetPos.x;
        camPos.y = targetPos.y;
        worldCamera.transform.position = camPos;

        ClampAreaToScreen();
    }

    void CancelSmoothScroll() {
        if (IsMultiplayer) return;
        areaScrollVelocity = Vector2.zero;
        dampenTime = 0.0f;
    }

    /// <summary>
    /// Pushes the camera so the screen rectangle lies inside areaManager's bounds. Left wins over
    /// right and top over bottom, so a view larger than the area lines up with its left or top
    /// edge. Example: a screen left edge at -120 with MinBound.x at -100 moves the camera 20 to the
    /// right.
    /// </summary>
    void ClampAreaToScreen() {
        if (IsMultiplayer) return;

        // The size is clamped before the corners are read, so the bounds match what is actually
        // rendered.
        worldCamera.orthographicSize = Mathf.Clamp(worldCamera.orthographicSize, minOrthoSize, maxOrthoSize);

        // calculate current screen bounds
        Vector3 bottomLeftPoint = worldCamera.ScreenToWorldPoint(Vector3.zero);
        float areaLeft = bottomLeftPoint.x;
        float areaBottom = bottomLeftPoint.y;

        Vector3 topRightPoint = worldCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
        float areaRight = topRightPoint.x;
        float areaTop = topRightPoint.y;

        Vector3 adjustment = worldCamera.transform.position;
        Vector3 minBound = areaManager.MinBound;
        Vector3 maxBound = areaManager.MaxBound;

        // clamp screen within area bound
        if (minBound.x > areaLeft) {
            adjustment.x += minBound.x - areaLeft;
        } else if (maxBound.x < areaRight) {
            adjustment.x -= areaRight - maxBound.x;
        }
        if (areaTop > maxBound.y) {
            adjustment.y -= areaTop - maxBound.y;
        } else if (areaBottom < minBound.y) {
            adjustment.y += minBound.y - areaBottom;
        }

        worldCamera.transform.position = adjustment;

        // CheckAreaToLoad receives the final, clamped camera position.
        if (areaManager != null)
            areaManager.CheckAreaToLoad(adjustment);
    }

    /// <summary>
    /// Shows at most maxVisuals coins that credit one coin each on arrival, plus one extra coin
    /// that credits the rest. Example: amount 80 with the default 50 gives 50 one-coin flights and
    /// one flight worth 30; amount 20 gives 20 flights and no extra. A zero or negative amount
    /// shows nothing. Coins are credited only as each flight's callback runs.
    /// </summary>
    public void AddCoins(Vector3 from, int amount, int maxVisuals = 50) {
        int spillover = amount - maxVisuals;
        var visuals = Mathf.Clamp(amount, 0, maxVisuals);
        var player = Player.Instance.UserState;
        var playerId = player.Dto.Id;

        for (int i = 0; i < visuals; i++) {
            var element = Instance.AddWorldElement(Resources.Load("UI/World/FlyingCoin") as GameObject, from);
            // The sign alternates by index: even i gives -1/visuals and odd i gives +1/visuals, so
            // x fans coins left and right, wider as i grows. Example with 50 visuals: i=10 gives
            // about -100 and i=11 about 110, each before the random jitter of -50 to 49.
            var angle = (i % 2 - 0.5f) * 2.0f / visuals;
            var x = i * angle * 500 + UnityEngine.Random.Range(-50, 50);
            // The int overload of Random.Range excludes its upper bound, so launch heights run
            // from 666 to 1665.
            var y = UnityEngine.Random.Range(666, 1666);

            element.Play(Vector3.up * y + Vector3.right * x,
                         WorldHud.Instance.textCoin.transform.position + Vector3.forward * 50,
                         UnityEngine.Random.Range(0.5f, 0.666f), 0.5f,
                         () => {
                             AudioUtils.FireCustomEvent("GachaInstallmentKaching");
                             // playerId and player are captured when AddCoins runs, so every
                             // callback credits that same user state.
                             TelreVo.Game.Shared.InventoryHelper.AddHandleFreeVsPaid(playerId, player.Dto.Inventory, eItemTypeId.Coin, 1, "ClearStageGoo");
                             WorldHud.Refresh();
                         }
            );
        }

        if (spillover > 0) {
            var element = Instance.AddWorldElement(Resources.Load("UI/World/FlyingCoin") as GameObject, from);
            // This one flight carries the whole remainder and plays no sound, unlike the per-coin
            // flights.
            element.Play(Vector3.up,
                         WorldHud.Instance.textCoin.transform.position + Vector3.forward * 50,
                         UnityEngine.Random.Range(0.5f, 0.666f), 0.5f,
                         () => {                             
                             TelreVo.Game.Shared.InventoryHelper.AddHandleFreeVsPaid(playerId, player.Dto.Inventory, eItemTypeId.Coin, spillover, "ClearStageGoo");
                             WorldHud.Refresh();
                         }
            );
        }
    }

    /// <summary>
    /// Spawns from ObjectPool. A prefab without a WorldElement returns null, and the spawned object
    /// is not tracked. When textureInfo is given, it replaces the sprite on elementVisual before
    /// Initialize.
    /// </summary>
    public WorldElement AddWorldElement(GameObject prefab, Vector3 position, exTextureInfo textureInfo = null ) {
        GameObject instance = ObjectPool.Instance.SpawnObject(prefab, position);

        var element = instance.GetComponent<WorldElement>();
        if (null == element) {
            return null;
        }
        if (textureInfo != null) {
            element.elementVisual.GetComponent<ex3DSprite>().textureInfo = textureInfo;
        }

        element.Initialize();
        Elements.Add(element);

        return element;
    }
    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries not yet visited; a finished element is
    /// shut down, dropped from the list and then returned to the pool.
    /// </summary>
    void TickElements(float dt) {
        for (int i = Elements.Count - 1; i >= 0; i--) {
            var element = (Elements[i] as WorldElement);
            if (element.Tick(dt)) {
                element.Shutdown();

                Elements.RemoveAt(i);
                ObjectPool.Instance.ReleaseObject(element.gameObject);
            }
        }
    }

    private static bool isDoneFirstFocus = false;

    /// <summary>
    /// Resets state to Normal, which also ends any shake. It centres on the saved focus stage or
    /// else the first tutorial stage, but on the run's first focus it uses the player's farthest
    /// stage instead. The stage's area set is loaded before its position is asked for. The zoom
    /// then animates for one second from maxOrthoSize to the saved zoom, or stays at max, while
    /// following the focus point.
    /// </summary>
    void SetupFocus() {
        state = State.Normal;

        areaManager.gameObject.SetActive(true);
        ClampAreaToScreen();

        string stage_str = eStageId.SBS_AREA01_TUTORIAL_STAGE01.ToString();
        if (PlayerPreference.HasKey(PlayerPreference.ePreferences.worldmapfocusstage)) {
            stage_str = PlayerPreference.Get(PlayerPreference.ePreferences.worldmapfocusstage);
        }
        if (!isDoneFirstFocus) {
            eStageId farthest_id = Player.Instance.UserState.GetFarthestStage();
            if (farthest_id.ToString() != stage_str) {
                stage_str = farthest_id.ToString();
            }
        }

        areaManager.LoadAreaSet(stage_str);

        Vector3 focus_pos = Vector3.zero;
        bool has_focus_pos = GetFocusPosition(stage_str, ref focus_pos);
        if (!IsMultiplayer) {
            if (PlayerPreference.HasKey(PlayerPreference.ePreferences.lastzoomlevel)) {
                // A stored value that is not a number makes float.Parse throw, which stops
                // SetupFocus before any zoom starts.
                float last_zoom = float.Parse(PlayerPreference.Get(PlayerPreference.ePreferences.lastzoomlevel));

                zoomCoroutine = StartCoroutine(AnimateZoomIn(maxOrthoSize, last_zoom, 1.0f, has_focus_pos, focus_pos));
            } else {
                zoomCoroutine = StartCoroutine(AnimateZoomIn(maxOrthoSize, maxOrthoSize, 1.0f, has_focus_pos, focus_pos));
            }
        }
    }

    /// <summary>
    /// During CamShake only the shake advances, so elements, avatars, candy events and fling
    /// scrolling freeze until it finishes.
    /// </summary>
    public void Tick(float dt) {
        switch (state) {
            case State.Normal:
                TickElements(dt);

                if (avatarManager != null) avatarManager.Tick(dt);
                if (CandyEventManager.Instance!=null) CandyEventManager.Instance.Tick(dt);

                CameraTick(dt);
                break;
            case State.CamShake:
                TickCameraShake(dt);
                break;
        }
    }

    public void HandleOnCharacterSelected() {
        SetupFocus();
    }

    /// <summary>
    /// The curve is read at dampenTime before dt is added, and its value blends the fling delta
    /// toward zero. areaScrollVelocity itself stays unchanged, so movement stops once the curve
    /// value reaches 1, where Lerp returns zero, or when a drag cancels it.
    /// </summary>
    void CameraTick(float dt) {
        if (areaScrollVelocity.sqrMagnitude > 0) {
            var time = CurveHelper.Instance.UISmoothScrollOut.Evaluate(dampenTime);
            dampenTime += dt;

            MoveArea(Vector2.Lerp(areaScrollVelocity, Vector2.zero, time));
        }
    }

    /// <summary>
    /// Uses the enum overload of GetStageButton; a stage with no button is ignored.
    /// </summary>
    public void OpenUIStartStage( eStageId stage_id) {
        UIStageButton stage_button = areaManager.GetStageButton(stage_id);
        if (stage_button != null) stage_button.OpenPanel();
    }

    /// <summary>
    /// Converts through screen space: the world camera projects the point to pixels and depth, and
    /// the GUI camera turns those back into its own world space. GuiToWorldTranform does the
    /// reverse.
    /// </summary>
    public Vector3 WorldToGuiTranform(Vector3 point) {
        Vector3 screenPoint = worldCamera.WorldToScreenPoint(point);
        
        return fluidCamera.camera.ScreenToWorldPoint(screenPoint);
    }

    public Vector3 GuiToWorldTranform( Vector3 point) {
        Vector3 screenPoint = fluidCamera.camera.WorldToScreenPoint(point);
        return worldCamera.ScreenToWorldPoint(screenPoint);
    }

    /// <summary>
    /// Calling this again mid-shake restarts from the current camera position, which may already be
    /// offset.
    /// </summary>
    public void CameraShake(float magnitude, float duration) {
        shakePos = worldCamera.transform.position;
        shakeMagnitude = magnitude;
        shakeTimer = 0.0f;
        shakeDuration = duration;
        state = State.CamShake;
    }

    /// <summary>
    /// The strength falls linearly to zero, and each step jumps to a fresh random point around
    /// shakePos. Example: magnitude 40 over 0.5 s gives an offset of 20 units at 0.25 s. Once time
    /// runs out, the camera snaps back and state returns to Normal. MoveTo clamps each step to the
    /// area bounds.
    /// </summary>
    void TickCameraShake(float dt) {
        shakeTimer += dt;

        if (shakeTimer < shakeDuration) {
            float magnitude = (1.0f - shakeTimer / shakeDuration) * shakeMagnitude;

            Vector2 randomDirection = new Vector2(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f));

            randomDirection = randomDirection.normalized * magnitude;

            Vector2 shake = shakePos + randomDirection;
            MoveTo(shake);
        } else {
            MoveTo(shakePos);
            state = State.Normal;
        }
    }

    /// <summary>
    /// Only a delay; callers yield on StartCoroutine of it to pause for waitTime seconds.
    /// </summary>
    private IEnumerator FinishFirst(float waitTime) {
        yield return new WaitForSeconds(waitTime);
    }

    /// <summary>
    /// The target is the lunch box's position converted to GUI space once, at the start. The
    /// confirm panel, inbox and GUI background are hidden while totalExplode elements on the Gui
    /// layer burst toward it. After 0.9 s the lunch box animation plays; after another 0.6 s the UI
    /// is restored, confirm_ui counts one finished animation, and PlayFlyReward runs.
    /// </summary>
    IEnumerator animateFlying(UIConfirmInboxReward confirm_ui, Vector3 position,GameObject flyingObject, exTextureInfo elementVisual, int totalExplode) {
        Vector3 targetPosition = WorldToGuiTranform(avatarManager.mainAvatar.lunchBox.transform.position);

        confirm_ui.SetActive(false);
        UIInbox inbox_ui = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_INBOX) as UIInbox;
        if (inbox_ui != null) { inbox_ui.SetActive(false); }
        GuiManager.Instance.GUIBackground.gameObject.SetActive(false);

        for (int i = 0; i < totalExplode; i++) {
            var element = AddWorldElement(flyingObject, position, elementVisual);
            GameUtils.ChangeLayer(element.gameObject, "Gui");

            var x = UnityEngine.Random.Range(-50, 50);
            var y = UnityEngine.Random.Range(666, 1666);
            element.Play(Vector3.up * y + Vector3.right * x,
                         targetPosition,
                         UnityEngine.Random.Range(0.5f, 0.6f), 0.25f,
                         () => {
                             WorldHud.Refresh();
                         }
            );
        }

        AudioUtils.FireCustomEvent("CoinGet");

        yield return StartCoroutine(FinishFirst(0.9f));
        WorldHud.Instance.PlayLunchboxStretchAnimation();

        yield return StartCoroutine(FinishFirst(0.6f));
        confirm_ui.SetActive(true);
        confirm_ui.totalAnimateDone++;
        if (inbox_ui != null)
            inbox_ui.SetActive(true);
        GuiManager.Instance.GUIBackground.gameObject.SetActive(true);
        confirm_ui.PlayFlyReward();

    }

    /// <summary>
    /// The burst starts at the icon's x and y, with z fixed at -999.
    /// </summary>
    public void AnimateFlyingToLunchbox(UIConfirmInboxReward confirm_ui, GameObject iconObject, GameObject flyingObject, exTextureInfo elementVisual, int totalExplode) {
        var offset = iconObject.gameObject.transform.position;
        offset.z = -999;

        AudioUtils.FireCustomEvent("MapSealBreakTail01");
        StartCoroutine(animateFlying(confirm_ui, offset, flyingObject, elementVisual, totalExplode));
    }

    /// <summary>
    /// Shows the pre-made elements, hides the UI, finds the farthest unlocked normal or boss stage
    /// and its event area, and starts a 0.5 s pan there. Afterwards the elements fly to that area's
    /// stage button. focus_pos starts as the current camera position, which is what the pan uses if
    /// GetFocusPosition leaves it unchanged.
    /// </summary>
    public void animateFlyingSpell(WorldElement[] elementArray, UIConfirmInboxReward confirm_ui) {
        for (int i = 0; i < elementArray.Length; i++) {
            elementArray[i].elementVisual.SetActive(true);
        }

        GuiManager.Instance.GUIBackground.gameObject.SetActive(false);
        confirm_ui.SetActive(false);
        UIInbox inbox_ui = GuiManager.Instance.GetPanelInStack(eGUI_Id.GUI_INBOX) as UIInbox;
        if (inbox_ui != null) { inbox_ui.SetActive(false); }
        var bestStageId = PlayerState.GetFarthestUnlockedStage(Player.Instance.UserState.Progression, eStageTypeId.STY_NORMAL, eStageTypeId.STY_BOSS);
        var eventAreaId = PlayerHelper.GetEventAreaFromInner(bestStageId, GameData.Instance.ProgressionData);

        Vector3 focus_pos = worldCamera.transform.position;
        GetFocusPosition(bestStageId.ToString(), ref focus_pos);

        UIStageButton stageButton = areaManager.GetStageButton(eventAreaId);
        AudioUtils.FireCustomEvent("MapSealBreakTail01");
        StartCoroutine(AnimateCameraMovement(elementArray, confirm_ui, worldCamera.transform.position, focus_pos, 0.5f, stageButton, inbox_ui));
    }

    /// <summary>
    /// Each frame lerps from where the camera is now toward 'to' by a growing fraction, so the pan
    /// moves fast and then slows. Example: with duration 0.5 and frames of 0.1 s, the first step
    /// covers 20% of the gap and the second 40% of what remains. The final MoveTo lands on 'to',
    /// subject to clamping.
    /// </summary>
    IEnumerator AnimateCameraMovement(WorldElement[] elementArray, UIConfirmInboxReward confirm_ui, Vector3 from, Vector3 to, float duration, UIStageButton stageNode, UIInbox inbox_ui) {
        var beginTime = 0.0f;
        while (beginTime < duration) {
            beginTime += Time.deltaTime;
            var t = Mathf.Clamp01(beginTime / duration);
            MoveTo(Vector2.Lerp(worldCamera.transform.position, to, t));
            yield return new WaitForEndOfFrame();
        }
        MoveTo(to);

        // flying the coin
        Vector3 targetPosition = WorldToGuiTranform(stageNode.sprite.position);
        for (int i = 0; i < elementArray.Length; i++) {
            elementArray[i].Play(elementArray[i].transform.position, targetPosition, 0.3f, () => {
                WorldHud.Refresh();
            }
            );
        }
        yield return StartCoroutine(FinishFirst(0.25f));
        AudioUtils.FireCustomEvent("CoinGet");


        GameObject endFxPrefab = Resources.Load("UI/World/StarBurst") as GameObject;
        if (endFxPrefab != null) {
            var vfx = ObjectPool.Instance.SpawnObject(endFxPrefab, targetPosition);
            // The burst takes the layer of the first element.
            GameUtils.ChangeLayer(vfx, elementArray[0].gameObject.layer);
        }

        yield return StartCoroutine(FinishFirst(0.5f));
        confirm_ui.SetActive(true);
        confirm_ui.totalAnimateDone++;
        if (inbox_ui != null)
            inbox_ui.SetActive(true);
        GuiManager.Instance.GUIBackground.gameObject.SetActive(true);
        confirm_ui.PlayFlyReward();

        yield return null;
    }

    protected enum State {
        Normal = 0,
        CamShake = 1
    }

    protected enum MinMaxToggle {
        min,
        max
    }

    /// <summary>
    /// The values of MultiplayerSelectedMode, the role picked on the role panel; they are the
    /// numbers of NetworkPlayer.EMULTIPLAYER_ROLE.
    /// </summary>
    public enum MULTIPLAYER_SELECTED_MODE {
        CLOSE = 0,
        JOIN = 1,
        CREATE = 2
    }
}

/// <summary>
/// Keeps seven parallel lists: entry i of splats, splatShadows, starts, targets, scales, times and
/// durations all describe the same falling splat, so every add and removal must touch all seven.
/// </summary>
public class WorldSplats : MonoBehaviour {
    /// <summary>
    /// World-space rectangle the splats land in; OnDrawGizmosSelected outlines it in the editor.
    /// </summary>
    public Rect limits;
    public SplatReveal splatReveal;

    public GameObject splatPrefab;
    public SpriteRenderer splatShadowPrefab;

    public int splatCount;
    public Vector2 splatSizeMinMax;
    public Vector2 durationMinMax;
    public Vector2 intervalMinMax;

    public List<Transform> splats = new List<Transform>();
    public List<SpriteRenderer> splatShadows = new List<SpriteRenderer>();

    public List<Vector3> starts = new List<Vector3>();
    public List<Vector3> targets = new List<Vector3>();
    public List<float> scales = new List<float>();
    public List<float> times = new List<float>();
    public List<float> durations = new List<float>();

    /// <summary>
    /// times[i] is fall progress and gains deltaTime/duration each frame. The splat moves from
    /// start to target and shrinks from twice to half its radius; for example, radius 100 scales
    /// from 200 to 50. Color.Lerp clamps t-0.5 to zero below the halfway point, so the shadow fades
    /// in only during the second half.
    /// </summary>
    void Update() {
        for (int i = 0; i < splats.Count; i++) {
            times[i] += Time.deltaTime / durations[i];
            splats[i].position = Vector3.Lerp(starts[i], targets[i], times[i]);
            splats[i].localScale = Vector3.Lerp(new Vector3(scales[i] * 2, scales[i] * 2, 1), new Vector3(scales[i] / 2, scales[i] / 2, 1), times[i]);
            splatShadows[i].color = Color.Lerp(Color.clear, Color.white, times[i] - 0.5f);
        }
        // A landed splat hands its target and radius to splatReveal, restarts the shake, and is
        // destroyed and removed from all seven lists.
        for (int i = 0; i < splats.Count; i++) {
            if (times[i] > 1) {
                shakeTime = 1;
                splatReveal.AddSplat(targets[i], scales[i]);
                Destroy(splats[i].gameObject);
                Destroy(splatShadows[i].gameObject);

                splats.RemoveAt(i);
                splatShadows.RemoveAt(i);
                starts.RemoveAt(i);
                targets.RemoveAt(i);
                scales.RemoveAt(i);
                times.RemoveAt(i);
                durations.RemoveAt(i);
            }
        }
        // shakeTime counts down from 1 over shakeDuration seconds. Each frame adds a sine offset
        // to the camera at index 1 of GuiManager.Instance.cameras, and the offsets are added to
        // its position rather than set.
        if (shakeTime > 0) {
            shakeTime -= Time.deltaTime / shakeDuration;
            GuiManager.Instance.cameras[1].transform.position += Vector3.right * Mathf.Sin(Mathf.PI * shake.x * shakeTime) * shake.y + Vector3.up * Mathf.Sin(Mathf.PI * shake.z * shakeTime) * shake.w;
        }
    }

    public void StartSplats() {
        StartCoroutine(Splats());
    }

    void OnDrawGizmosSelected() {
        Gizmos.DrawLine(new Vector3(limits.xMin, limits.yMin, 0), new Vector3(limits.xMax, limits.yMin, 0));
        Gizmos.DrawLine(new Vector3(limits.xMax, limits.yMin, 0), new Vector3(limits.xMax, limits.yMax, 0));
        Gizmos.DrawLine(new Vector3(limits.xMax, limits.yMax, 0), new Vector3(limits.xMin, limits.yMax, 0));
        Gizmos.DrawLine(new Vector3(limits.xMin, limits.yMax, 0), new Vector3(limits.xMin, limits.yMin, 0));
    }

    public float shakeDuration;
    /// <summary>
    /// x and z are the sine frequencies and y and w the amplitudes, for the horizontal and vertical
    /// offsets in that order.
    /// </summary>
    public Vector4 shake;
    float shakeTime;

    /// <summary>
    /// Stratifies x: each of splatCount equal columns gets one point between a third and two thirds
    /// across it, with y random over the full height. Example: splatCount 4 with xMin 0 and width
    /// 400 puts splat 1 between about 133 and 167.
    /// </summary>
    IEnumerator Splats() {
        List<Vector3> tempPositions = new List<Vector3>();
        for (int i = 0; i < splatCount; i++) {
            Vector3 pos = new Vector3(limits.xMin + (i + UnityEngine.Random.Range(0.333f, 0.666f)) / splatCount * limits.width, limits.yMin + UnityEngine.Random.Range(0.0f, limits.height), -10);
            tempPositions.Add(pos);
        }
        List<Vector3> positions = new List<Vector3>();
        int count = tempPositions.Count;
        // Taking a random remaining index each time, without replacement, shuffles the drop order
        // so the landings do not sweep left to right.
        for (int i = 0; i < count; i++) {
            int index = UnityEngine.Random.Range(0, tempPositions.Count);
            Vector3 pos = tempPositions[index];
            positions.Add(pos);
            tempPositions.RemoveAt(index);
        }
        // Each splat starts 2000 to 2999 units above its target. The radius sets both the splat
        // scale and the shadow scale (radius times 0.00125), and the shadow sits one unit further
        // along z, starting clear. The wait between spawns lets earlier splats keep falling while
        // new ones appear.
        for (int i = 0; i < positions.Count; i++) {
            Vector3 pos = positions[i];
            float radius = UnityEngine.Random.Range(splatSizeMinMax.x, splatSizeMinMax.y);
            Transform splat = ((GameObject)Instantiate(splatPrefab)).transform;
            SpriteRenderer splatShadow = (SpriteRenderer)Instantiate(splatShadowPrefab);
            splatShadow.transform.position = pos + Vector3.forward;
            splatShadow.transform.localScale = Vector3.one * 0.00125f * radius;
            splatShadow.color = Color.clear;
            splat.localScale = new Vector3(radius, radius, 0.01f);
            splat.position = pos + Vector3.up * UnityEngine.Random.Range(2000, 3000);
            splat.gameObject.SetActive(true);
            splats.Add(splat);
            splatShadows.Add(splatShadow);
            starts.Add(splat.position);
            targets.Add(pos);
            scales.Add(radius);
            times.Add(0);
            durations.Add(UnityEngine.Random.Range(durationMinMax.x, durationMinMax.y));
            yield return new WaitForSeconds(UnityEngine.Random.Range(intervalMinMax.x, intervalMinMax.y));
        }
    }
}

/// <summary>
/// Data encapsulation for stage data for ranking.
/// </summary>
public class StageRankingData {
    public eStageId StageId { get; set; }
    /// <summary>
    /// No initializer is given, so PlayerIds stays null until assigned.
    /// </summary>
    public List<string> PlayerIds { get; set; }
    public bool TreasureHintRevealed { get; set; }
}
