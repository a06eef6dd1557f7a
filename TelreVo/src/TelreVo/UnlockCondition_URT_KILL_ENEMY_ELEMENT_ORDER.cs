/*
 * Unlocks when monsters in one wave are killed in a configured element order. OnCreate parses a
 * '|'-separated list of element names and a 1-based wave number. Each kill in that wave must match
 * the element at killIndex, which then advances. Any mismatch sets fail for good, and later kills
 * are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
    //"URT_KILL_ENEMY_ELEMENT_ORDER",
    public class UnlockCondition_URT_KILL_ENEMY_ELEMENT_ORDER : UnlockCondition
    {
        private int killIndex;
        private int waveID;
        private List<eElementTypeId> elementOrder = new List<eElementTypeId>();

        private bool fail = false;

        public UnlockCondition_URT_KILL_ENEMY_ELEMENT_ORDER()
        {
        }

        public override void OnCreate()
        {
            string var = GetValue(0);
            if (string.IsNullOrEmpty(var) == false)
            {
                //eElementTypeId
                string[] datas = var.Split('|');
                for(int i = 0; i < datas.Length; i++)
                    elementOrder.Add((eElementTypeId)System.Enum.Parse(typeof(eElementTypeId), datas[i]));
            }
			
            var = GetValue(1);
            if (string.IsNullOrEmpty(var) == false)
                waveID = int.Parse(var) - 1; //data는 1부터 시작

            Stage.Current.Logic.MonsterKilledEvent += OnKilled;
        }

        public override void Clear()
        {
            Stage.Current.Logic.MonsterKilledEvent -= OnKilled;
        }

        void OnKilled(StageMonster monster, StageCharacter attacker, bool elementalAttack, DamageMetadata meta)
        {
            // Kills in other waves, null monsters and kills after the order is complete are
            // ignored without failing.
            if (fail == true || Stage.Current.CurrentMonsterWaveIndex != waveID || monster == null || killIndex >= elementOrder.Count)
                return;

            if (monster.ElementType == elementOrder[killIndex])
            {
                ++killIndex;
                CheckCondition();
            }
            else
                fail = true;
        }

        public override void Unlock()
        {
            // An empty order list makes this true at the first check.
            if (killIndex >= elementOrder.Count)
                isUnlocked = true;
        }
		
		public override float GetCurrentProgress()
		{
			return 0;
		}
    }
}
