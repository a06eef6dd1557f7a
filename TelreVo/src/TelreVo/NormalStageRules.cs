/*
 * Stage rules for normal stages, with the same time-out and last-chance flow as the multiplayer
 * rules plus a wait on pending game changers before ending. Continuing is limited by a counter
 * that CheckStageContinue increments, so AllowStageContinue permits one continue per rules
 * instance and none while offline. Fever is turned off for the first tutorial stage and hints are
 * limited on the first normal stage.
 */
using System.Collections.Generic;

namespace TelreVo
{
   public class NormalStageRules : StageRules
   {
      /// <summary>
      /// Continues used so far; AllowStageContinue is true only at 0.
      /// </summary>
      int continueCount;
      
      bool lastChance;
      bool hasPotentialMatches;
      bool didRunOutOfTime;

      public NormalStageRules()
      {
         hasPotentialMatches = false;
         didRunOutOfTime = false;
         lastChance = false;
         Stage.Current.Board.PotentialMatchesEvent += HandlePotentialMatchesEvent;
      }
      void HandlePotentialMatchesEvent(List<Group> groups)
      {
         hasPotentialMatches = groups.Count > 0;
      }

      public override bool IsStageDone()
      {
         Stage stage = Stage.Current;
         
         if(IsStageCleared())
         {
            // monsters cleared!! ... so let's finish the stage.
            lastChance = false;
            hasPotentialMatches = false;
            return true;
         }

         if(!stage.PlayTimer.IsFinished)
         {
            lastChance = false;
            hasPotentialMatches = false;
            if(didRunOutOfTime)
            {
               stage.Board.InputEnabled = true;
               didRunOutOfTime = false;
            }
            // stage timer hasn't expires and a monster's alive... let the game continue!
            return false;
         }

         // the stage timer has finished but monsters are still alive ....try getting the last chance

         didRunOutOfTime = true;
         // Giving a chance returns false with input still on; when it stops holding, input is
         // disabled below.
         if(ShouldGiveChance())
         {
            lastChance = true;
            hasPotentialMatches = false;
            return false;
         }

         stage.Board.InputEnabled = false;
         if(lastChance && !stage.Board.IsIdle)
         {
            return false;
         }
         if(lastChance && stage.HasPendingElements())
         {
            return false;
         }
         // The end is held back while a game changer is pending, with or without a last chance.
         if(stage.HasPendingGameChanger())
         {
            return false;
         }
         return true;
      }
      
      bool ShouldGiveChance()
      {
         Stage stage = Stage.Current;
         
         // input state must be drag state...
         if(stage.Board.InputState != BoardInputState.Drag)
         {
            return false;
         }

         // if there's potential match, give a last chance... animation will be played at that moment so, watch out!
         if(hasPotentialMatches)
         {
            return true;
         }

         // or if the last swapped element is not a bomb, let's see how it works out...
         if(stage.Board.lastTouchBlock != null &&
            stage.Board.lastTouchBlock.Type != Game.Shared.BlockType.BTY_BOMB)
         {
            return true;
         }
         return false;
      }
      public override bool IsStageCleared()
      {
         Stage stage = Stage.Current;
         // Cleared when no monster is counted and nothing is ready to collect.
         return (0 == stage.GetMonsterCount(true) + stage.GetReadyToCollectCount());
      }
      public override bool IsBlockDroppingEnabled()
      {
         return true;
      }

      public override bool ShowReadyGoIntro()
      {
         return false;
      }

      public override bool AllowStageContinue()
      {
         if (Connection.eStage.offline == Connection.Instance.Status)
         {
            return false;
         }
         return continueCount == 0;
      }
      public override void CheckStageContinue()
      {
         continueCount++;
         // Clearing lastChance means the next time-out must earn a new last chance.
         this.lastChance = false;
         Stage.Current.Board.EndDragInput();
         InputManager.Instance.Touches.Clear();
         // Drag, touches and queued swap animations are dropped so nothing replays under the
         // continue panel.
         Stage.Current.Board.blockSwapAnimations.Clear();

         GuiManager.Instance.OpenUIPanel(
               eGUI_Id.GUI_CONTINUE_STAGE, eGUI_Control.GUI_NORMAL,
               null,
               null,
            null);
      }
      public override bool AllowLeaderFlag()
      {
         return true;
      }
      public override bool AllowFever()
      {
         switch(Stage.Current.Resource.Id)
         {
         case Game.Shared.eStageId.SBS_AREA01_TUTORIAL_STAGE01:
            return false;
         }
         return base.AllowFever();
      }
      public override bool GetHintLevel(int mask)
      {
         switch (Stage.Current.Resource.Id)
         {
         case Game.Shared.eStageId.SBS_AREA01_NORMAL_STAGE01:
            // Only bit 0 enables hints here: a mask of 0x3 gives true, 0x2 gives false.
            int hintMask = 0x1;
            return (hintMask & mask) > 0 ? true : false;
         default:
            return base.GetHintLevel(mask);
         }
      }
   }

}
