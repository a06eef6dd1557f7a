/*
 * Moves a monster block by block along a hex line that starts in direction 3 and zigzags when
 * blocked. It reverses on the first blocked step and shifts sideways by one direction on the next.
 * Alongside movement it fades the monster out in three visibility levels, raising the level every
 * visibleDuration and blending the face colour over FadeDuration. At the last level the health bar
 * and shadow are hidden. Damage or a slap on this monster snaps it back to fully visible. Once
 * visibility reaches moveThreshold, no new moves start.
 */
using UnityEngine;

namespace TelreVo
{
    public class MonsterMovement_SPP_MOVE_DIAGONAL_RIGHT_LEFT_LINE : MonsterMovement_BlockMovementBase
    {
        /// <summary>
        /// Face colour per visibility level: opaque, half transparent, fully transparent.
        /// </summary>
        private static Color[] FaceColors = new Color[] { Color.white, new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0f) };
        private static float FadeDuration = 0.2f;

        public MonsterMovement_SPP_MOVE_DIAGONAL_RIGHT_LEFT_LINE(StageMonster monster, global::TelreVo.Game.Shared.SkillProperties props, int level) : base (monster, props, level)
        {
            direction = 3;
            flipDir = false;

            var param = props.LevelProps[level].Params;
            visibleDuration = param[3].GetFloat();
            // For example, a threshold of 2 lets the monster keep moving at levels 0 and 1 and
            // stop once fully transparent.
            moveThreshold = param[4].GetInt();

            visibility = 0;
            visibilityTimer = visibleDuration;

            Stage.Current.Logic.MonsterDamagedEvent += OnMonsterDamage;
        }

        public override void Shutdown()
        {
            base.Shutdown();
            
            Stage.Current.Logic.MonsterDamagedEvent -= OnMonsterDamage;
        }

        public override void OnBitchSlap()
        {
            base.OnBitchSlap();

            // A slap is handled like damage. OnMonsterDamage only checks the monster and IsActive,
            // so the null attacker and metadata are not used.
            OnMonsterDamage(Monster, null, 0, null);
        }
        
        protected override void OnTick (float dt)
        {
            // At or above the threshold, the base still ticks while a move is in progress, so the
            // current step finishes before the monster stops.
            if (visibility < moveThreshold || State != MoveState.Idle)
                base.OnTick(dt);
            UpdateVisibility(dt);
            UpdateFade(dt);
        }

        protected override void UpdateMoveDirection()
        {
            HexCoord hc = HexUtils.WorldToHex(Monster.Position);
            HexCoord hcAheadNeighbour = HexUtils.GetNeighbour(hc, direction);
            
            if (HexUtils.IsOutsideGrid(ref hcAheadNeighbour) || !IsValidSlot(hcAheadNeighbour))
            {
                if (flipDir)
                {
                    flipDir = false;
                    // Sideways shift after a reversal. Starting at 3, repeated blocks give 3 to 0
                    // (reverse), then 0 to 1 (shift), then 1 to 4, then 4 to 3.
                    direction = (direction == 0 || direction == 3) ? direction + 1 : direction - 1;
                }
                else
                {
                    direction = (direction + 3) % 6;
                    flipDir = true;
                }
            }
        }
        
        protected override Vector3 GetNewPosition()
        {
            Vector3 newWorldPos = HexUtils.SnapToHexToWorld(Monster.Position);
            HexCoord currHc = HexUtils.WorldToHex(newWorldPos);
            HexCoord hcAheadNeighbour = HexUtils.GetNeighbour(currHc, direction);
            
            Slot slot;
            if (IsValidSlot(hcAheadNeighbour, out slot))
            {
                newWorldPos = slot.Position;
            }
            
            return newWorldPos;
        }

        private void OnMonsterDamage(StageMonster monster, StageCharacter attacker, float damage, DamageMetadata meta)
        {
            // Reacts only to damage on this monster, while the movement is active.
            if (!IsActive || monster != Monster)
                return;
            
            visibility = 0;
            visibilityTimer = visibleDuration;
            // Jumps straight to opaque, and zeroing fadeTimer stops any fade still running so it
            // cannot overwrite this colour.
            Monster.face.color = FaceColors[visibility];
            fromColor = Monster.face.color;
            fadeTimer = 0f;

            Monster.healthBar.gameObject.SetActive(true);
        }

        private void UpdateVisibility(float dt)
        {
            // Each time the timer runs out, a fade starts from the current level's colour toward
            // the next one, and the timer restarts.
            visibilityTimer -= dt;
            if (visibilityTimer > 0)
                return;

            // The disappear sound plays only when leaving the fully visible level.
            if (visibility == 0)
                AudioUtils.FireCustomEvent("EnemyGrassGhostDisappear");

            fromColor = FaceColors[visibility];
            fadeTimer = FadeDuration;

            visibilityTimer = visibleDuration;
            // Capped at 2. After that, each expiry restarts a fade from transparent to
            // transparent, which leaves the face unchanged.
            visibility = Mathf.Min(visibility + 1, 2);
            Monster.healthBar.gameObject.SetActive(visibility < 2);
            Monster.shadow.SetActive(visibility < 2);
        }

        private void UpdateFade(float dt)
        {
            if (fadeTimer <= 0)
                return;

            fadeTimer -= dt;
            if (fadeTimer < 0)
                fadeTimer = 0;

            // The blend factor rises from 0 to 1 as fadeTimer runs down. With 0.1 s left it is
            // 0.5, so going from level 0 to 1 gives alpha 0.75.
            Monster.face.color = Color.Lerp(fromColor, FaceColors[visibility], 1f - fadeTimer / FadeDuration);
        }

        int direction;
        bool flipDir;
        float visibleDuration;
        int moveThreshold;
        int visibility;
        float visibilityTimer;
        float fadeTimer;
        Color fromColor;
    }
}
