/*
 * Receives animation events for a stage character. Two methods only raise flags that other code
 * reads to start block landing and touchdown animations. The band-aid handler switches the monster
 * into a looping "EnemyDead" pose once its intro clip finishes.
 */
using UnityEngine;

namespace TelreVo
{
    public class StageCharacterAnimationEventHandler : MonoBehaviour {

        /// <summary>
        /// Public for the Animation system to keyframe; nothing here reads it.
        /// </summary>
        public float horizontalMoveT = 0f;
        public bool monsterLandingAnimTriggered = false;
        public bool monsterTouchdownAnimTriggered = false;
        public StageMonster monster;

        public void TriggerMonsterLandingBlockAnimation() {
            monsterLandingAnimTriggered = true;
        }

        public void TriggerMonsterTouchdownBlockAnimation() {
            monsterTouchdownAnimTriggered = true;
        }


        /// <summary>
        /// Stops the clip that raised the event, then tips the monster's face to 270 degrees about
        /// z. It resets this object's scale and orientation, makes "EnemyDead" the default clip and
        /// plays it looping.
        /// </summary>
        public void OnFinishBandAidInAnimation() {
            (animation as Animation).Stop();

            monster.face.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
            this.transform.localScale = Vector3.one;
            this.transform.up = Vector3.up;
            (animation as Animation).clip = (animation as Animation)["EnemyDead"].clip;
            (animation as Animation)["EnemyDead"].wrapMode = WrapMode.Loop;
            (animation as Animation).Play("EnemyDead");

        }
    }
}
