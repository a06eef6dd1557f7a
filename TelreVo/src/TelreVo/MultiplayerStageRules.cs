/*
 * Decides when a multiplayer stage ends and whether it may be continued. IsStageDone is polled: it
 * ends at once on a clear, keeps play going while the timer runs, and after time-out may grant a
 * last chance when the player is mid-drag with a possible match or a non-bomb last touched block.
 * Once no chance holds it disables input and, if a chance was given, waits for the board to
 * settle. The potential-match flag comes from a board event subscribed in the constructor, so
 * Stage.Current and its board must exist first. CheckStageContinue chooses whether to show the
 * continue panel from stage results and stored progression.
 */
using System.Collections.Generic;

namespace TelreVo
{
   public class MultiplayerStageRules : StageRules
   {
      /// <summary>
      /// Read by AllowStageContinue; starts false and is set false when offline, when no condition
      /// qualifies and when the panel is popped.
      /// </summary>
      private bool allowStageContinue;

      bool lastChance;
      bool hasPotentialMatches;
      /// <summary>
      /// Remembers a time-out so input is re-enabled if the timer is later found running again.
      /// </summary>
      bool didRunOutOfTime;
      
      public MultiplayerStageRules()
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
         // A granted chance returns false and leaves input on; once it no longer holds, the steps
         // below run.
         if(ShouldGiveChance())
         {
            lastChance = true;
            hasPotentialMatches = false;
            return false;
         }

         stage.Board.InputEnabled = false;
         // After a last chance the stage waits for an idle board and no pending elements before
         // ending; without one it ends right away.
         if(lastChance && !stage.Board.IsIdle)
         {
            return false;
         }
         if(lastChance && stage.HasPendingElements())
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

      public override bool ShowReadyGoIntro()
      {
         return false;
      }
      
      public override bool IsStageCleared()
      {
         Stage stage = Stage.Current;
         if(stage.MultiplayerBossDefeated)
         {
            // With the boss-defeated flag set, only bosses in the last wave count; other monsters
            // may still be alive.
            MonsterWave wave = stage.MonsterWaves[stage.MonsterWaves.Count - 1];
            bool allBossesDead = true;
            for(int i = 0; i < wave.Monsters.Count; ++i)
            {
               StageMonster monster = wave.Monsters[i];
               if(monster.isBoss && !monster.IsDead)
               {
                  allBossesDead = false;
                  break;
               }

            }
            return allBossesDead;
         }
         // Otherwise cleared means no counted monsters and nothing left to collect.
         return (0 == (stage.GetMonsterCount(true) + stage.GetReadyToCollectCount()));
      }
      public override bool IsBlockDroppingEnabled()
      {
         return true;
      }
      public override bool AllowStageContinue()
      {
         return allowStageContinue;
      }
      public override void CheckStageContinue()
      {
         if (Connection.eStage.offline == Connection.Instance.Status)
         {
            allowStageContinue = false;
            return;
         }

         Stage stage = Stage.Current;
         Game.ServiceModel.Dtos.ProgressionStageDto stageProgressData =
            PlayerHelper.GetStageDto(stage.Resource.Id, Player.Instance.UserState.Progression);
         // Any one qualifies: a star stick, a full block clear, all treasure boxes unlocked, or a
         // repeat attempt whose score reaches a percentage of the stored score, e.g. a stored
         // 10000 with a percent of 80 needs 8000 or more.
         if (stage.StarStickCount > 0 || stage.AllBlocksClearedCount > 0 || stage.TreasureBoxMgr.AllUnlocked() ||
            (null != stageProgressData && stageProgressData.Attempts > 1 && stageProgressData.Score > 0
            && stage.Score >= (int)((float)stageProgressData.Score * Game.Shared.GameDefinitions.DEF_SHOP_CONTINUE_REQ_SCORE_PERCENT / 100.0f)))
         {
            // Drag and touches are ended before the panel opens so input does not carry over
            // beneath it.
            Stage.Current.Board.EndDragInput();
            InputManager.Instance.Touches.Clear();
            GuiManager.Instance.OpenUIPanel(
               eGUI_Id.GUI_CONTINUE_STAGE, eGUI_Control.GUI_NORMAL,
               delegate(UIPanel p)
               {
                  UIContinueStage cs = p as UIContinueStage;
                  if (null != cs)
                  {
                     // Popping the panel resets the continue flag to false.
                     cs.evOnPopped += OnCheckStageContinue;
                  }
               },
               null,
            null);
         }
         else
         {
            allowStageContinue = false;
         }
      }
      public void OnCheckStageContinue()
      {
         allowStageContinue = false;
      }
      public override bool AllowLeaderFlag()
      {
         return true;
      }
      public override bool AllowStarStickSpawning()
      {
         return false;
      }
   }

}
