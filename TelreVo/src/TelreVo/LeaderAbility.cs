/*
 * Holds one leader skill for the current stage: Init looks up its properties and level data, then
 * hooks into the stage according to the skill's part id, and Shutdown undoes those hooks. For the
 * block-skill refill kind it listens for skill-bar activations and, from Tick, re-casts the same
 * rank a set number of times. For the catch kinds it creates a Skill and fires it at a monster's
 * hex when the first hero attack lands. Tick must run each frame for both the owned Skill and the
 * queued re-casts, and GetLeaderAbilityValue and GetMultiplierValue expose the level's parameters
 * to other code.
 */
using UnityEngine;
using TelreVo;

namespace TelreVo
{
   public class LeaderAbility
   {
      /// <summary>
      /// Re-casts still queued by OnSkillActivated; Tick spends one per free cast.
      /// </summary>
      int myBlockSkillCastCount;
      /// <summary>
      /// Skill-bar rank to re-cast, used 1-based: Tick indexes Ranks with rank - 1.
      /// </summary>
      int myBlockSkillRank;
      /// <summary>
      /// Set just before a free cast, so the activation event that cast raises is not taken as a
      /// new player cast that would refill the count.
      /// </summary>
      bool isMyBlockSkillFreeCast;

      public bool IsDisabled;

      public LeaderAbility()
      {
         Props = null;
         this.IsDisabled = false;
      }

      public TelreVo.Game.Shared.SkillProperties Props { get; private set; }

      public int Level { get; private set; }
      public TelreVo.Game.Shared.SkillLevelProperties LvProps { get; private set; }

      public Skill Skill { get; private set; }

      public void Init(TelreVo.Game.Shared.eSkillId skill_id, int lv)
      {
         // Levels below DEF_MAX_SKILL_LEVEL leave Props null, which turns Shutdown and
         // GetLeaderAbilityValue into no-ops.
         if (lv < (int)TelreVo.Game.Shared.GameDefinitions.DEF_MAX_SKILL_LEVEL)
         {
            return;
         }
         this.Props = GameData.Instance.SkillData.GetProperties(skill_id);
         this.Level = lv;
         this.LvProps = GameData.Instance.SkillData.GetLevelProperties(this.Props, lv);

         Stage stage = Stage.Current;

         switch(this.Props.PartId)
         {
         case TelreVo.Game.Shared.eSkillPartId.ATTR_REFIELD_AT_MY_BLOCK_SKILL_INFO:
            if (null != stage.SkillBar)
            {
               // Removing before adding keeps a repeated Init from subscribing the handler twice.
               stage.SkillBar.SkillActivateEvent -= OnSkillActivated;
               stage.SkillBar.SkillActivateEvent += OnSkillActivated;
            }
            break;
         case TelreVo.Game.Shared.eSkillPartId.CATCH_ICE:
         case TelreVo.Game.Shared.eSkillPartId.CATCH_FIRE:
         case TelreVo.Game.Shared.eSkillPartId.CATCH_VENOM:
         case TelreVo.Game.Shared.eSkillPartId.CATCH_STARSTICK:
            stage.Logic.OnAttackedByFirstHeroEvent -= OnAttackedByFirstHero;
            stage.Logic.OnAttackedByFirstHeroEvent += OnAttackedByFirstHero;

            // Only the catch kinds own a Skill; it is what OnAttackedByFirstHero activates and
            // Tick advances.
            this.Skill = Skill.Create(this.Props.Id, this.Level, true, false);
            break;
         }
      }
      public void Shutdown()
      {
         // Nothing was hooked if Init returned early, so there is nothing to undo.
         if (null == this.Props)
         {
            return;
         }

         if (null != this.Skill)
         {
            Skill.Shutdown();
         }
         this.Skill = null;

         Stage stage = Stage.Current;
         // Mirrors the switch in Init so each subscription made there is removed.
         switch (this.Props.PartId)
         {
         case TelreVo.Game.Shared.eSkillPartId.ATTR_REFIELD_AT_MY_BLOCK_SKILL_INFO:
            if (null != stage.SkillBar)
            {
               stage.SkillBar.SkillActivateEvent -= OnSkillActivated;
            }
            break;
         case TelreVo.Game.Shared.eSkillPartId.CATCH_ICE:
         case TelreVo.Game.Shared.eSkillPartId.CATCH_FIRE:
         case TelreVo.Game.Shared.eSkillPartId.CATCH_VENOM:
         case TelreVo.Game.Shared.eSkillPartId.CATCH_STARSTICK:
            stage.Logic.OnAttackedByFirstHeroEvent -= OnAttackedByFirstHero;
            break;
         }
      }
      public void Tick(float dt)
      {
         // While the owned skill runs it takes the whole tick and queued re-casts wait.
         if (null != Skill && Skill.IsActive)
         {
            Skill.Tick(dt);
            return;
         }
         if (this.myBlockSkillCastCount > 0)
         {
            SkillBar bar = Stage.Current.SkillBar;
            // A re-cast waits until the bar's skill is not active and the block group is not idle.
            if (!bar.Skill.IsActive && !Hud.Instance.myBlockGroup.IsIdle())
            {
               bar.Activate(bar.Ranks[this.myBlockSkillRank - 1]);
               this.isMyBlockSkillFreeCast = true;
               this.myBlockSkillCastCount--;
            }
         }
      }
      public float GetMultiplierValue(TelreVo.Game.Shared.eSkillPartId part_id)
      {
         if (!ShouldApplyAbility(part_id))
         {
            return 1.0f;
         }
         // Turns a percentage into a factor: a value of 20 gives 1.0 + 20 / 100 = 1.2; when the
         // ability does not apply the factor is a neutral 1.0.
         return 1.0f + GetLeaderAbilityValue(part_id) / 100.0f;
      }
      public bool ShouldApplyAbility(TelreVo.Game.Shared.eSkillPartId part_id)
      {
         return false;
      }

      public float GetLeaderAbilityValue(TelreVo.Game.Shared.eSkillPartId part_id)
      {
         // Returns 0 when no skill is loaded or the caller asks about a part id other than this
         // skill's.
         if (null == this.Props || part_id != this.Props.PartId)
         {
            return 0.0f;
         }
         switch (part_id)
         {
         case TelreVo.Game.Shared.eSkillPartId.ATTR_ADD_TAP_DAMAGE:
         case TelreVo.Game.Shared.eSkillPartId.ATTR_ADD_SKILL_DAMAGE: 
         case TelreVo.Game.Shared.eSkillPartId.ATTR_ADD_FEVER_TIME:
            // These three kinds read the first level parameter; every other kind reads the second.
            return this.LvProps.Params[0].GetFloat();
         default:
            return this.LvProps.Params[1].GetFloat();
         }
      }

      void OnSkillActivated(int rank)
      {
         // Swallows the event raised by Tick's own free cast so the queue is not reset by it.
         if (this.isMyBlockSkillFreeCast)
         {
            this.isMyBlockSkillFreeCast = false;
            return;
         }
         if (ShouldApplyAbility(TelreVo.Game.Shared.eSkillPartId.ATTR_REFIELD_AT_MY_BLOCK_SKILL_INFO))
         {
            // The value is truncated to a whole count, e.g. 2.0 queues two re-casts of the rank
            // just cast; a new player cast overwrites the count rather than adding to it.
            this.myBlockSkillCastCount = (int)GetLeaderAbilityValue(TelreVo.Game.Shared.eSkillPartId.ATTR_REFIELD_AT_MY_BLOCK_SKILL_INFO);
            this.myBlockSkillRank = rank;
         }
      }
      void OnAttackedByFirstHero(StageMonster monster)
      {
         if (null == monster)
         {
            return;
         }
         // The catch skill fires only when it is not already running, at the hex under the
         // attacked monster.
         if (null != Skill && !Skill.IsActive && 
            ShouldApplyAbility(this.Props.PartId))
         {
            HexCoord hexCoord = HexUtils.WorldToHex(monster.Position);
            Skill.ActivateAbility(hexCoord);
         }
      }
   }
}
