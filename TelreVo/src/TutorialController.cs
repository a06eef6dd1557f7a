/*
 * Runs one scripted tutorial at a time over the stage and GUI: CheckTutorial decides whether a
 * named tutorial should start, builds it, and hands it to Initialize, which freezes the stage and
 * calls the tutorial's OnStart. Update then ticks the tutorial and any spawned characters each
 * frame until the tutorial reports IsDone. At that point it reports completion to the server and
 * Shutdown unfreezes the stage and destroys characters and hints. Tutorials drive the screen
 * through this controller's helpers: queued dialogue with an OK button, focus masks and hints, and
 * static board-slot locks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;

public class TutorialController : MonoBehaviour
{
    #region singleton
    private static TutorialController mInstance;

    /// <summary>
    /// Lazily builds the singleton from the "UI/TutorialController" prefab in Resources on first
    /// access, so every caller gets the component on that one instantiated object.
    /// </summary>
    public static TutorialController Instance
    {
        get
        {
            if (mInstance == null)
            {
                var asset = Resources.Load("UI/TutorialController") as GameObject;
                var go = Instantiate(asset) as GameObject;
                mInstance = go.GetComponent<TutorialController>();
            }
            return mInstance;
        }
    }
    #endregion

    /// <summary>
    /// The legend hero sealed on the area 1 map, flown in by the area 1 tutorial; it must match the
    /// character of that map's sealed hero button.
    /// </summary>
    public const eCharacterId LEGEND_TRUCE_HEROID = eCharacterId.CBS_CHAR_FOOD_HERO_006;

    #region simulation
    private BaseTutorial currentTutorial;
    /// <summary>
    /// Queue of dialogue texts not yet shown; DialogueAnimation shows and removes the first entry
    /// each time it runs.
    /// </summary>
    private List<string> dialogueList = new List<string>();
    /// <summary>
    /// Every character made by CreateCharacter, kept so Update can tick the active ones and
    /// ClearCharacters can destroy them all.
    /// </summary>
    private List<TutorialCharacter> characters = new List<TutorialCharacter>();
    private List<GameObject> hints = new List<GameObject>();
    #endregion

    #region dialogue
    private Transform dialogueTextGroup;
    public UITextIcon DialogueText;
    public ex3DSprite dialogueBg;
    public UIButton btnDialogueOK;
    public UIButton taptaptapPrefab;
    /// <summary>
    /// One-shot handler run instead of hiding the dialogue when OK is clicked with no text left;
    /// cleared before it is invoked and on CloseDialogue.
    /// </summary>
    protected UIButton.ButtonEventHandler dialogOverrideClick;
    /// <summary>
    /// True while DialogueAnimation is waiting on the character animation, which makes an OK click
    /// skip that animation instead of advancing the text.
    /// </summary>
    private bool isPlayingDialogueAnimation;
    public TutorialCharacter characterTemplate;
    public TutorialCharacter dialogueCharacter { get; set; }
    public TutorialPointer tutorialPointer;
    public GameObject hintTemplate;
    #endregion

    #region ui object
    /// <summary>
    /// Z of the tutorial UI; Initialize may lower it below the GUI's top value, and TutorialPointer
    /// draws one unit below it.
    /// </summary>
    public float zValue = -600f;
    public Transform uiTransform;
    public Transform mainCharacterAnchor;      // dialogue character
    public Transform dialogueAnchor;
    public TutorialMask mask;
    public GameObject characterSelectionVfx;
    public GameObject onReachVfx;               // when a monster is dragged to a spot, spawn a vfx
    /// <summary>
    /// Distance in local units from a screen anchor to the dialogue box; SetDialogueAnchor mirrors
    /// its signs so the box sits inward from the chosen corner or edge.
    /// </summary>
    private Vector2 dialogueAnchorOffset = new Vector2(500f, 280f);
    /// <summary>
    /// Indexed by (int)Anchor and filled in Initialize from uiTransform children named after each
    /// Anchor value, so the enum must map to 0 to 8.
    /// </summary>
    private Transform[] screenAnchors = new Transform[9];
    #endregion

    #region properties
    /// <summary>
    /// Reads dialogueTextGroup, which is only assigned in Initialize, so this is only valid after a
    /// tutorial has started.
    /// </summary>
    public bool isDialogueOn { get { return isPlayingDialogueAnimation || dialogueTextGroup.gameObject.activeSelf; } }
    /// <summary>
    /// True when the text now on screen is the final one, since the queue is emptied as texts are
    /// displayed.
    /// </summary>
    public bool hasOneDialogueLeft { get { return isDialogueOn && dialogueList.Count == 0; } }
    #endregion

    void OnDestroy()
    {
        // Dropping the static reference lets the next Instance access load a fresh prefab.
        mInstance = null;
    }

    public void Initialize(BaseTutorial tut)
    {
        gameObject.SetActive(true);
        // The text group is the parent of the dialogue text; showing or hiding it toggles the
        // whole dialogue box.
        dialogueTextGroup = DialogueText.transform.parent.transform;

        // Set z order to a slightly lower than the curtains
        float curtz = GuiManager.Instance.GetTopZValue();
        // zValue only ever moves lower: with the default -600 and a top GUI z of -800, -900 < -600
        // so zValue becomes -900; with a top of -400, -500 is not lower and -600 stays.
        if (curtz - 100f < zValue)
            zValue = curtz - 100f;
        uiTransform.position = new Vector3(0f, 0f, zValue);
        btnDialogueOK.AddUniqueEventHandler(OnDialogueClick);

        Anchor[] anchors = Enum.GetValues(typeof(Anchor)) as Anchor[];
        foreach (Anchor a in anchors)
        {
            screenAnchors[(int)a] = uiTransform.FindChild(a.ToString());
        }

        currentTutorial = tut;
        if (currentTutorial != null)
        {
            var stage = TelreVo.Stage.Current;
            if (stage != null)
            {
                // The stage is frozen before the tutorial starts so the player can only act where
                // the tutorial unlocks input; Shutdown(true) reverses this.
                stage.LeaderAbility.IsDisabled = true;
                stage.SetAllMonstersMoveEnabled(false);
            }
            currentTutorial.OnStart();
        }
        else
        {
            // A null tutorial passes false so the stage, never frozen here, is not unfrozen
            // either; characters and hints are still cleared.
            Shutdown(false);
        }
    }

    /// <summary>
    /// Pass true only when Initialize froze the stage; either way tutorial characters and hints are
    /// destroyed and the controller is hidden.
    /// </summary>
    public void Shutdown(bool is_initialized)
    {
        if (is_initialized)
        {
            var stage = TelreVo.Stage.Current;
            if (stage != null)
            {
                stage.LeaderAbility.IsDisabled = false;
                stage.SetAllMonstersMoveEnabled(true);
            }
        }

        ClearCharacters();
        ClearHints();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Must list the same names that CreateTutorial maps; a name accepted here but unknown there
    /// makes CheckTutorial return false.
    /// </summary>
    public static bool IsTutorialNameValid(string tut_name)
    {
        switch (tut_name)
        {
            case "ABS_AREA01_00":
            case "GUI_START_STAGE":
            case "GUI_FRIEND_BLOCK_SELECTION":
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Maps a tutorial name to its class; on_create runs before Initialize, so a caller can
    /// configure the tutorial before its OnStart. Unknown names return null and skip the callback.
    /// </summary>
    private static BaseTutorial CreateTutorial(string tut_name, Action<BaseTutorial> on_create)
    {
        BaseTutorial tut = null;
        switch (tut_name)
        {
            case "ABS_AREA01_00":
                tut = new TutorialArea1();
                break;
            case "GUI_START_STAGE":
            case "GUI_FRIEND_BLOCK_SELECTION":
                tut = new Tutorial_ShowDialogue();
                break;
        }
        if (tut != null && on_create != null)
            on_create(tut);
        return tut;
    }

    /// <summary>
    /// Starts a tutorial only if the name is non-empty, the player's state does not mark it
    /// finished, and no other tutorial is running; returns true only when one was started.
    /// </summary>
    public static bool CheckTutorial(string tut_name, Action<BaseTutorial> on_create = null)
    {
        PlayerState pstate = Player.Instance.UserState;
        if (!string.IsNullOrEmpty(tut_name) &&
            !pstate.HasFinishedTutorial(tut_name) &&
            !IsTutorialStarted())
        {
            var tut = CreateTutorial(tut_name, on_create);
            if (tut != null)
            {
                Instance.Initialize(tut);
                return true;
            }
        }
        return false;
    }

    public static bool IsTutorialStarted()
    {
        if (mInstance == null)
            return false;

        // A hidden controller or one with no tutorial counts as idle, which lets CheckTutorial
        // start a new one.
        return mInstance.gameObject.activeSelf && mInstance.currentTutorial != null;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // Hidden characters are skipped so tutorials can park characters with SetActive(false)
        // without them animating.
        for (int i = 0; i < characters.Count; ++i)
        {
            TutorialCharacter ch = characters[i];
            if (!ch.gameObject.activeSelf)
                continue;
            ch.Tick(dt);
        }

        if (currentTutorial != null)
        {
            currentTutorial.Tick(dt);
            if (currentTutorial.IsDone)
            {
                // OnFinishTutorial reads currentTutorial for its name, so it has to run before the
                // field is nulled.
                currentTutorial.OnEnd();
                OnFinishTutorial();
                currentTutorial = null;

                // for now, always shut down after end
                Shutdown(true);
            }
        }
    }

    #region generic
    /// <summary>
    /// World characters move to layer 0 under World.Instance when it exists; UI characters go under
    /// uiTransform. The position is applied after parenting, in world space, and the character is
    /// tracked for ticking and cleanup.
    /// </summary>
    public TutorialCharacter CreateCharacter(eCharacterId charId, Vector3 pos, bool is_in_world)
    {
        GameObject go = Instantiate(characterTemplate.gameObject) as GameObject;
        go.SetActive(true);
        TutorialCharacter c = go.GetComponent<TutorialCharacter>();
        c.icon.Set(charId, 1, false);

        if (is_in_world)
        {
            GameUtils.ChangeLayer(go, 0);
            if (World.Instance != null)
            {
                go.transform.parent = World.Instance.transform;
            }
        }
        else
        {
            go.transform.parent = uiTransform;
        }
        go.transform.position = pos;
        characters.Add(c);
        return c;
    }

    public void ClearCharacters()
    {
        for (int i = 0; i < characters.Count; ++i)
        {
            Destroy(characters[i].gameObject);
        }
        characters.Clear();
    }

    /// <summary>
    /// Sends the finish request; the local player state records the tutorial only when the server
    /// answers with Success, so a failed call leaves it unfinished and CheckTutorial may offer it
    /// again.
    /// </summary>
    public void OnFinishTutorial()
    {
        if (currentTutorial == null)
            return;

        string tutorial_name = currentTutorial.TutorialName;
        if (string.IsNullOrEmpty(tutorial_name))
        {
            return;
        }

        Connection.Instance.Server.FinishTutorial(tutorial_name, (Response res) =>
        {
            FinishTutorialResponseDto dto = res.Object as FinishTutorialResponseDto;
            if (dto != null && dto.status == OperationStatus.Success)
            {
                PlayerHelper.OnFinishTutorial(Player.Instance.UserState.Dto, tutorial_name);
            }
        });
    }

    public bool HasActiveHint()
    {
        for (int i = 0; i < hints.Count; ++i)
        {
            if (hints[i].gameObject.activeSelf)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The hint follows trans at offset through UIAttachHighlight; disable_time is handed to that
    /// component unchanged, -1 by default.
    /// </summary>
    public GameObject CreateHint(Transform trans, Vector3 offset, float disable_time = -1f)
    {
        GameObject hint_go = Instantiate(hintTemplate) as GameObject;
        hint_go.SetActive(true);
        hint_go.transform.parent = uiTransform;
        hint_go.transform.localPosition = Vector3.zero;
        UIAttachHighlight toggler = hint_go.GetComponent<UIAttachHighlight>();
        if (toggler != null)
        {
            toggler.attachTransform = trans;
            toggler.offset = offset;
            toggler.selfDisableTime = disable_time;
        }
        // restart
        hint_go.animation.Stop();
        hint_go.animation.Play();
        hints.Add(hint_go);

        return hint_go;
    }

    public void ClearHints()
    {
        for (int i = 0; i < hints.Count; ++i)
        {
            var hint_go = hints[i];
            hint_go.SetActive(false);
            Destroy(hint_go);
        }
        hints.Clear();
    }

    #endregion

    #region board logic
    /// <summary>
    /// Sets the tutorial lock flag on every non-null slot; needs a current stage with a board.
    /// </summary>
    public static void LockBoard(bool is_lock)
    {
        Board b = TelreVo.Stage.Current.Board;
        for (int i = 0; i < b.Slots.Length; ++i)
        {
            Slot s = b.Slots[i];
            if (s != null)
            {
                s.isTutorialLocked = is_lock;
            }
        }
    }

    public static void LockSlot(HexCoord hc, bool is_lock)
    {
        Board b = TelreVo.Stage.Current.Board;
        Slot slot = b.GetSlot(hc);
        if (slot != null)
        {
            slot.isTutorialLocked = is_lock;
        }
    }

    /// <summary>
    /// Coordinates with no slot are skipped; the same list can be passed with false to undo the
    /// locks.
    /// </summary>
    public static void LockPathOnBoard(List<HexCoord> dragPath, bool is_lock)
    {
        Board b = TelreVo.Stage.Current.Board;
        for (int i = 0; i < dragPath.Count; ++i)
        {
            Slot s = b.GetSlot(dragPath[i]);
            if (s != null)
            {
                s.isTutorialLocked = is_lock;
            }
        }
    }
    #endregion

    #region dialogue

    /// <summary>
    /// Reparents the character to the dialogue anchor at its origin so DialogueAnimation can
    /// animate it next to the text.
    /// </summary>
    public void SetDialogueCharacter(TutorialCharacter character)
    {
        dialogueCharacter = character;
        character.transform.parent = mainCharacterAnchor;
        character.transform.localPosition = Vector3.zero;
    }

    public void CreateDialogueCharacter()
    {
        if (dialogueCharacter != null)
            return;

        // Uses the main character of the player's first lunch box entry, so the selection must
        // have at least one element.
        LunchBoxItemDto firstPartner = Player.Instance.UserState.Dto.LunchBoxSelection[0];
        eCharacterId charId = firstPartner.MainCharacter;

        var character = CreateCharacter(charId, Vector3.zero, false);
        SetDialogueCharacter(character);
    }

    public void FocusOnTransform(Transform trans, float radius = 0f, bool enable_highlight = true, bool update_highlight_scale = false)
    {
        // The OK button stays clickable only when it is itself the focus target; any other focus
        // disables its collider.
        btnDialogueOK.collider2D.enabled = trans == btnDialogueOK.transform;
        // The input rect is the circle's bounding square, 2 * radius on each side.
        GuiManager.Instance.SetInputFocusRect(trans, radius * 2f, radius * 2f);
        if (enable_highlight)
        {
            mask.SetEnable(true);
            if (trans != null)
            {
                mask.SetCircleHighlight(trans.position, radius, trans, update_highlight_scale);
            }
        }
    }

    void SetDialogueAnchor(Anchor a)
    {
        // switch anchors
        Transform new_parent = screenAnchors[(int)a];
        // The offset is applied only when the parent changes, so repeating the same anchor keeps
        // any position set since.
        if (dialogueAnchor.parent != new_parent)
        {
            dialogueAnchor.parent = new_parent;

            switch (a)
            {
                case Anchor.TopLeft:
                    // Top anchors use -y and right anchors use -x to point inward; TopLeft with
                    // the default offset gives (500, -280, 0).
                    dialogueAnchor.localPosition = new Vector3(
                        dialogueAnchorOffset.x,
                        -dialogueAnchorOffset.y,
                        0f);
                    break;
                case Anchor.TopRight:
                    dialogueAnchor.localPosition = new Vector3(
                        -dialogueAnchorOffset.x,
                        -dialogueAnchorOffset.y,
                        0f);
                    break;
                case Anchor.BotLeft:
                    dialogueAnchor.localPosition = new Vector3(
                        dialogueAnchorOffset.x,
                        dialogueAnchorOffset.y,
                        0f);
                    break;
                case Anchor.BotRight:
                    dialogueAnchor.localPosition = new Vector3(
                        -dialogueAnchorOffset.x,
                        dialogueAnchorOffset.y,
                        0f);
                    break;

                case Anchor.BotCenter:
                    dialogueAnchor.localPosition = new Vector3(
                        0f,
                        dialogueAnchorOffset.y,
                        0f);
                    break;
                case Anchor.TopCenter:
                    dialogueAnchor.localPosition = new Vector3(
                        0f,
                        -dialogueAnchorOffset.y,
                        0f);
                    break;
                case Anchor.MidCenter:
                    dialogueAnchor.localPosition = new Vector3(
                        0f,
                        0f,
                        0f);
                    break;

                case Anchor.MidLeft:
                    dialogueAnchor.localPosition = new Vector3(
                        dialogueAnchorOffset.x,
                        0f,
                        0f);
                    break;
                case Anchor.MidRight:
                    dialogueAnchor.localPosition = new Vector3(
                        -dialogueAnchorOffset.x,
                        0f,
                        0f);
                    break;
            }
        }
    }

    public void SetFocusOnDialogue(bool focus_input)
    {
        // When dialogue takes input, the GUI focus rect is switched off so it does not restrict
        // clicks around the dialogue.
        btnDialogueOK.collider2D.enabled = focus_input;
        if (focus_input)
            GuiManager.Instance.EnableInputFocusRect = false;
    }

    /// <summary>
    /// Replaces any queued texts with this one and restarts the animation; empty text is ignored
    /// and leaves the current dialogue unchanged.
    /// </summary>
    public void ShowDialogue(string str, Anchor a = Anchor.BotCenter, bool focus_input = true, UIButton.ButtonEventHandler override_handler = null)
    {
        if (string.IsNullOrEmpty(str))
            return;

        dialogOverrideClick = override_handler as UIButton.ButtonEventHandler;
        SetDialogueAnchor(a);
        SetFocusOnDialogue(focus_input);

        dialogueList.Clear();
        dialogueList.Add(str);
        // Stops any running DialogueAnimation so two coroutines cannot dequeue the same list.
        StopAllCoroutines();
        StartCoroutine(DialogueAnimation());
    }

    /// <summary>
    /// Queues every text; only the first is shown now and each later OK click shows the next.
    /// </summary>
    public void ShowDialogue(List<string> texts, Anchor a = Anchor.BotCenter, bool focus_input = true, UIButton.ButtonEventHandler override_handler = null)
    {
        if (texts == null || texts.Count == 0)
            return;

        dialogOverrideClick = override_handler as UIButton.ButtonEventHandler;
        SetDialogueAnchor(a);
        SetFocusOnDialogue(focus_input);

        dialogueList.Clear();
        dialogueList.AddRange(texts);
        StartCoroutine(DialogueAnimation());
    }

    /// <summary>
    /// Plays the dialogue character's animation first, waiting frames until it ends, then shows the
    /// next queued text and clears the playing flag that changes how OK clicks behave.
    /// </summary>
    private IEnumerator DialogueAnimation()
    {
        isPlayingDialogueAnimation = true;
        btnDialogueOK.gameObject.SetActive(true);

        // play dialogue animation for the character - this or the dialogue test will affect the other. game designers' problem.
        if (dialogueCharacter != null)
        {
            dialogueCharacter.SetActive(true);
            dialogueCharacter.PlayAnimation("TutorialHeroDialogue");
            while (dialogueCharacter.animation.isPlaying)
            {
                yield return null;
            }
        }

        dialogueTextGroup.gameObject.SetActive(true);
        if (dialogueList.Count > 0)
        {
            DialogueText.SetText(dialogueList[0], UITextIcon.eHintBubble.WHITE_BUBBLE);
            Vector2 dialog_size = DialogueText.GetSize();
            // The background grows with the text but never below 200: text height 120 gives 200,
            // and 300 gives 350.
            dialogueBg.height = Mathf.Max(dialog_size.y + 50f, 200f);
            dialogueList.RemoveAt(0);
        }

        isPlayingDialogueAnimation = false;
    }

    /// <summary>
    /// Hides the dialogue and drops any queued texts and override handler at once; pass false to
    /// leave the dialogue character visible.
    /// </summary>
    public void CloseDialogue(bool hide_character = true)
    {
        StopAllCoroutines();
        isPlayingDialogueAnimation = false;
        dialogueList.Clear();
        dialogueTextGroup.gameObject.SetActive(false);
        btnDialogueOK.gameObject.SetActive(false);
        dialogOverrideClick = null;

        if (hide_character && dialogueCharacter != null)
        {
            dialogueCharacter.SetActive(false);
        }

        GuiManager.Instance.EnableInputFocusRect = false;
    }

    /// <summary>
    /// One click does one of three things: skips the character animation while it plays, shows the
    /// next queued text, or, at the last text, runs the one-shot override or hides the dialogue.
    /// </summary>
    private void OnDialogueClick(UIButton btn)
    {
        if (isPlayingDialogueAnimation)
        {
            if (dialogueCharacter != null)
            {
                dialogueCharacter.StopAnimation();
                // The animation moves the icon sprite, so its position and scale are reset to rest
                // after stopping.
                var movingTrans = dialogueCharacter.icon.sprite.gameObject.transform;
                movingTrans.localPosition = Vector3.zero;
                movingTrans.localScale = Vector3.one;
            }
        }
        else if (dialogueList.Count > 0)
        {
            StartCoroutine(DialogueAnimation());
        }
        else
        {
            if (dialogOverrideClick != null)
            {
                // The field is cleared before the call so the handler can install a new override,
                // for example through ShowDialogue, without it being wiped afterward.
                var handler = dialogOverrideClick;
                dialogOverrideClick = null;
                handler(btn);
                return;
            }

            dialogueTextGroup.gameObject.SetActive(false);
            btnDialogueOK.gameObject.SetActive(false);

            if (dialogueCharacter != null)
            {
                dialogueCharacter.SetActive(false);
            }
            dialogOverrideClick = null;
        }
    }
    #endregion
}
