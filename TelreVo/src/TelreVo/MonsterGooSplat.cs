/*
 * Draws one pooled sprite for a single goo cell. It slides from the owning monster's position to
 * the cell as alpha goes from 0 to 1. Initialize records the cell and Id, places the object at the
 * monster, and derives a rounded distance to the monster and a shake direction. UpdatePosition
 * colours the sprite from the block under its current position, and the grow, shrink and shake
 * helpers advance alpha, scale and offset over time. Free and Shutdown both return the object to
 * the pool.
 */
using UnityEngine;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class MonsterGooSplat : MonoBehaviour
    {
        enum State
        {
            Grow,
            Shrink,
            Shake,
            Idle
        }

        /// <summary>
        /// Alpha change per second; at 6, a full grow or shrink takes about 1/6 s.
        /// </summary>
        const float Speed = 6f;
        const float ShakeSpeed = 20f;
        const float DelayMod = 0.05f;
        /// <summary>
        /// Amplitude falls by 2.5 per second, so a shake fades from 1 to 0 in 0.4 s.
        /// </summary>
        const float ShakeAmplitudeDelta = 2.5f;
        const float MaxShakeScale = 0.4f;
        const float MaxShakePosOffset = 60f;

        public SpriteRenderer sprite;

        float alpha;
        Vector3 fromPosition;
        Vector3 toPosition;
        Transform cachedTransform;
        Transform cachedScaleTransform;

        float shakeAmplitudeT;
        float shakeT;
        Vector3 shakeDir;

        public HexCoord Hc { get; set; }
        public BlockId Id { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Visited mark used by MonsterGoo's flood fill; it must be false between checks.
        /// </summary>
        public bool RecursiveLock { get; set; }
        public int MonsterDist { get; private set; }

        public void Initialize(StageMonster monster, HexCoord hc, BlockId blockId)
        {
            cachedTransform = this.gameObject.transform;
            cachedScaleTransform = sprite.transform;

            this.Hc = hc;
            this.Id = blockId;
            this.IsActive = true;
            this.toPosition = HexUtils.HexToWorld(ref hc);
            this.fromPosition = monster.Position; // use the monster's position
            
            // calculate monsterdist
            HexCoord dist = HexUtils.WorldToHex(monster.Position) - hc;
            // The squared axial difference is square-rooted and truncated below. Example: a
            // difference of (3,4) gives 25, then 5; a difference of (1,1) gives 2, then 1.
            this.MonsterDist = dist.q*dist.q + dist.r*dist.r;
            
            shakeDir = Vector3.zero;
            // When the monster stands on this cell, shakeDir stays zero, so shaking never offsets
            // the position and no zero vector is normalized.
            if (this.MonsterDist != 0)
            {
                this.MonsterDist = (int)Mathf.Sqrt(this.MonsterDist);
                shakeDir = toPosition - fromPosition;
                shakeDir = shakeDir.normalized;
                // z is dropped after normalizing, so the direction may end up shorter than 1.
                shakeDir.z = 0f;
            }
            
            this.alpha = 0f;
            this.shakeT = 0f;
            this.shakeAmplitudeT = 1f;
            
            // With alpha at 0 the object sits at the monster, and the sprite starts hidden.
            UpdatePosition();
            sprite.gameObject.SetActive(false);
        }

        public void Free()
        {
            ObjectPool.Instance.ReleaseObject(this.gameObject);
            this.IsActive = false;
        }

        public void Shutdown(int maxMonsterDist)
        {
            Free();
        }

        public void OnTick(float dt)
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        void UpdateGrow(float dt)
        {
            alpha += dt * Speed;
            // Reaching full size also resets the shake phase and amplitude for a fresh shake.
            if (alpha >= 1f)
            {
                alpha = 1f;
                this.shakeT = 0f;
                this.shakeAmplitudeT = 1f;
            }
            UpdatePosition();
        }

        //===========================================//

        void UpdateShrink(float dt)
        {
            alpha -= dt * Speed;
            if (alpha <= 0f)
            {
                alpha = 0f;
            }
            UpdatePosition();
            
            // Exact comparison works because alpha was clamped to 0 above; the splat then returns
            // itself to the pool.
            if(alpha == 0f)
            {
                Free();
                return;
            }
        }

        //===========================================//

        void UpdateShake(float dt)
        {
            shakeT += dt * ShakeSpeed;

            shakeAmplitudeT -= ShakeAmplitudeDelta * dt;
            // When the amplitude runs out, UpdatePosition snaps the object back to its lerped
            // spot.
            if (shakeAmplitudeT <= 0f)
            {
                shakeAmplitudeT = 0f;
                UpdateScale();
                UpdatePosition();
            }
            else
            {
                UpdateScale();
                // The factor (0.5·sin+0.5) lies in [0,1], so the offset runs from 0 to 60 times
                // the amplitude, pushing away from the monster along shakeDir.
                cachedTransform.position = toPosition + (0.5f*Mathf.Sin(shakeT)+0.5f) * shakeDir * shakeAmplitudeT * MaxShakePosOffset;
            }
        }

        //===========================================//

        void UpdatePosition()
        {
            cachedTransform.position = Vector3.Lerp(fromPosition, toPosition, alpha);

            // Colour comes from the block under the current, possibly mid-slide, position and is
            // clear when no block is there.
            Slot slot = Stage.Current.Board.GetSlot( HexUtils.WorldToHex(cachedTransform.position) );
            
            sprite.color = ( null != slot && null != slot.block ? GameConfig.Instance.GetBlockIdColor( slot.block.Id ) : Color.clear );
        }

        //===========================================//

        void UpdateScale()
        {
            // Each axis grows by up to 0.4 times the amplitude over 1 (Y by up to 0.42). Sine and
            // cosine keep X and Y out of phase.
            float localScaleX = (0.5f*Mathf.Sin(shakeT)+0.5f) * shakeAmplitudeT * MaxShakeScale;
            float localScaleY = (0.5f*Mathf.Cos(shakeT)+0.5f) * shakeAmplitudeT * MaxShakeScale * 1.05f;
            cachedScaleTransform.localScale = Vector3.one + new Vector3(localScaleX, localScaleY, 0);
        }

        //===========================================//
    }

}
