// UIHints
// - Handles displaying hint text and image during Loading State

using UnityEngine;
using System.Collections.Generic;

using Data = TelreVo.Game.Shared;

/// <summary>
/// Shows a random localized hint from a list chosen by the upcoming scene and swaps it on a
/// real-time timer. It also animates dots after the loading text and keeps the spinner shown while
/// this object exists.
/// </summary>
public class UIHints : MonoBehaviour
{
    public UITextMeshShadow textHint;       // Text hint
    public SpriteRenderer imageHint;        // Image hint (optional)
    public UITextMeshShadow textLoading;    // Loading text (optional)

    /// <summary>
    /// Seconds per hint; Start raises this to 7 on the splash loader.
    /// </summary>
    float perHintDuration = 3f;

    List<Data.eLocalizationId> hints;       // List of hints to display
    Data.eLocalizationId hint;              // Current hint

    string loadText;                        // Loading text (default)
    int loadCounter;                        // Loading dots

    float nextHintChangeTime;

    void Start()
    {
        var data = GameData.LoadProtoBuf<Data.HintData>("GameData/Hints");
        // The general list is used when no state manager exists or when the list chosen for the
        // scene is null.
        hints = data.data;

        if (GameStateManager.Instance != null)
        {
            var loadState = GameStateManager.Instance.current as LoadGameState;

            if (loadState != null)
            {
                switch (loadState.GetNextSceneName())
                {
                    case "Main": // Stage Complete
                        hints = data.stageClearHint;
                        break;
                    case "NormalStage":
                        hints = World.IsMultiplayer
                            ? data.multiplayerHint
                            : data.stageEnterHint;
                        break;
                    case "MultiplayerMain":
                        hints = data.multiplayerHint;
                        break;
                }
            }

            else if (Application.loadedLevelName == "SplashLoader")
            {
                hints = data.loadingScreenHint;
                perHintDuration = 7f;
            }

            if (hints == null)
            {
                hints = data.data;
            }
        }

        // Real time is used so the hints keep rotating when the time scale is zero.
        nextHintChangeTime = Time.realtimeSinceStartup + perHintDuration;

        if (textLoading != null)
        {
            // Captured once so the dots are always appended to the original text.
            loadText = textLoading.GetText();
            StartCoroutine(CoUpdate());       // Loading dots
        }

        UpdateHint();

        // Paired with the hide in OnDestroy.
        GuiHelper.ShowSpinner(true);
    }

    void OnDestroy()
    {
        GuiHelper.ShowSpinner(false);
    }

    System.Collections.IEnumerator CoUpdate()
    {
        while (true)
        {
            string dot = string.Empty;
            for (int i = 0; i < loadCounter; i++)
            {
                dot += ".";
            }

            ++loadCounter;
            // Precedence makes this % 4, so the counter cycles 0 to 3 and the text shows zero to
            // three dots, changing every 0.2 seconds.
            loadCounter %= 3 + 1;

            textLoading.SetText(loadText + dot);
            yield return new WaitForSeconds(0.2f);
        }
    }

    void Update()
    {
        if (nextHintChangeTime <= Time.realtimeSinceStartup)
        {
            nextHintChangeTime = Time.realtimeSinceStartup + perHintDuration;
            UpdateHint();
        }
    }

    void UpdateHint()
    {
        // Each pick is uniform over the whole list, so the same hint can appear twice in a row.
        int index = Random.Range(0, hints.Count);
        hint = hints[index];
        textHint.SetText(hint);

        if (imageHint == null)
        {
            return;
        }

        if (imageHint.sprite != null)
        {
            ResourcesManager.Unload(imageHint.sprite);
        }

        // The path is the id name with "MSG_DESC_" replaced by "UI/Hints/", plus ".png"; if
        // nothing loads, the sprite field is not reassigned.
        var sprite = ResourcesManager.Load<Sprite>(hint.ToString().Replace("MSG_DESC_", "UI/Hints/") + ".png");
        if (sprite)
        {
            imageHint.sprite = sprite;
        }
    }
}
