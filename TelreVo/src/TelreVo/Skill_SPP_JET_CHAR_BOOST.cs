using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
#if UNITY_EDITOR
    [RegisterSkillAttribute(typeof(Skill_SPP_JET_CHAR_BOOST), eSkillCategory.SPECIALPASS,"[SPP]Jet_CharBoost", path = "SPECIALPASS/SPP",description = "set focustype")]
#endif
    public class Skill_SPP_JET_CHAR_BOOST : Skill
    {
        private int jetCount;
        private int increaseCount;

        public Skill_SPP_JET_CHAR_BOOST(SkillProperties props, int level) : base(props, level)
        {
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            jetCount = GetParam(Rank, 0).GetInt();
            increaseCount = GetParam(Rank, 1).GetInt();
            
            Stage.Current.Logic.GroupMatchedEvent += OnGroupMatchedEvent;
            Stage.Current.Board.InputEnabled = true;
            Stage.Current.Logic.IsBlockMatchingEnabled = true;
            Hud.Instance.darkField.gameObject.SetActive(false); 
            Stage.Current.Logic.SetPauseStageTimer(false);
        }

        protected override void Deactivate()
        {
            Stage.Current.Logic.GroupMatchedEvent -= OnGroupMatchedEvent;
            
            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);
        }

        private bool OnGroupMatchedEvent(Group group)
        {
            if (group.isAutoMatch)
            {
                return false;
            }

            group.BonusHeroCount = increaseCount;
            jetCount--;

            if (jetCount <= 0)
            {
                Deactivate();
            }

            return true;
        }

    }
}
