/*
 * Rules for secret stages: the stage ends as soon as the play timer finishes, and before that it
 * waits on stage time, an unclaimed treasure box and pending elements, ending once none of these
 * hold. Fever, star sticks, elixir coins and the last-hit effect are turned off.
 */
namespace TelreVo
{
   public class SecretStageRules : StageRules
   {
      public SecretStageRules()
      {
      }
      public override bool IsStageDone()
      {
         Stage stage = Stage.Current;

         // Timer expiry wins over every wait below.
         if (stage.PlayTimer.IsFinished)
         {
            return true;
         }
         if (stage.UseFromStageTimeLeft)
         {
            return false;
         }
         if (stage.TreasureBoxMgr.HasValidCondition() && !stage.GotTreasureBox)
         {
            return false;
         }
         if (stage.HasPendingElements())
         {
            return false;
         }
         return true;
      }

      public override bool IsStageCleared()
      {
         Stage stage = Stage.Current;
         return (0 == (stage.GetMonsterCount(true) + stage.GetReadyToCollectCount()));
      }

      public override bool IsBlockDroppingEnabled()
      {
         return true;
      }
      public override bool AllowStarStickSpawning()
      {
         return false;
      }
      public override bool ShowLastHitEffect()
      {
         return false;
      }
      public override bool IsSecretStage()
      {
         return true;
      }

      public override bool AllowFever()
      {
         return false;
      }
      public override bool AllowSpawnElixirCoin()
      {
         return false;
      }
   }
}
