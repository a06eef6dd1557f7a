/*
 * Makes every monster on the current stage weak against all elements while active. Activation also
 * re-enables board input and matching, hides the dark field and listens for match jets. Each jet
 * lowers a counter, and the tick deactivates once it reaches zero on an idle board, clearing the
 * weakness and the listener.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_ELEMENT_WEAKNESS : Skill
    {
        /// <summary>
        /// Jets left before the skill may end, read from the rank's first parameter. With 3, the
        /// third jet brings it to 0 and the next idle tick ends the skill.
        /// </summary>
        private int count;

        public Skill_SPP_ELEMENT_WEAKNESS(SkillProperties props, int level) : base(props, level) { }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();
            count = GetParam(Rank, 0).GetInt();

            var stage = Stage.Current;
            for (int i = 0; i < stage.Monsters.Count; i++)
			{
				stage.Monsters[i].IsWeakAgainstAllElement = true;
			}


			stage.Board.InputEnabled = true;
			stage.Logic.IsBlockMatchingEnabled = true;

			Hud.Instance.darkField.gameObject.SetActive(false);

            // Each raised event lowers count by one, however many groups it carries. Deactivate
            // removes this handler so a later activation does not stack it.
            stage.Board.MatchGroupsJetEvent += OnMatchGroupsJet;

            if (ActiveScreenVfx != null)
            {
                var vfxScript = ActiveScreenVfx.GetComponent<OnParticleStartAnim>();
                if (vfxScript != null)
                {
                    if (vfxScript.character != null)
                    {
                        var spriteRenderer = vfxScript.character.GetComponent<SpriteRenderer>();
                        if (spriteRenderer != null)
                        {
                            spriteRenderer.sprite = SkillOwner.face.sprite;
                        }
                    }
                }
            }
        }

        private void OnMatchGroupsJet(List<Group> groups)
        {
            count--;
        }

        protected override void Deactivate()
        {
			var stage = Stage.Current;
			for (int i = 0; i < stage.Monsters.Count; i++)
			{
				stage.Monsters[i].IsWeakAgainstAllElement = false;
			}

            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);
            // A count of zero or less at activation ends the skill on the first idle tick.
            if (count <= 0 && Stage.Current.Board.IsIdle)
            {
                Deactivate();
            }
        }
    }
}
