/*
 * A step that asks the player to clear every block in one move and marks itself complete when the
 * stage logic raises its board-cleared event.
 */
using UnityEngine;
using TelreVo.Game.Shared;
using TelreVo;

public class UITutorialStepAllClear : UITutorialStep
{
    public override bool OnBegin()
    {
        // The texts must be set before base.OnBegin, because SetupOverlay reads them.
        interactiveOverlayUpper = "Clear ALL blocks";
        interactiveOverlayMain = "in a SINGLE move!";
        interactiveOverlayDesc = "You will unlock a STAR!";
        failureOverlayUpper = "Clear ALL blocks";
        failureOverlayMain = "in a SINGLE move!";
        return base.OnBegin();
    }

    public override void RegisterCallbacks()
    {
        Stage.Current.Logic.BoardClearedEvent += OnAllClear;
    }

    void OnAllClear()
    {
        complete = true;
    }
}
