/*
 * Lets the player tap the board a set number of times. Each tap detonates a vertical band of
 * columns centred on the tapped column and plays a laser sweep there. Activate reads the count and
 * width for the given rank, enables input and subscribes to board touches. Each touch computes the
 * band, detonates it, starts the laser coroutine and spends one charge. On the last charge it
 * unsubscribes and starts a half-second delay, after which Tick deactivates the skill and
 * Deactivate releases the laser visuals.
 */
using System.Collections;
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_JET_VERTICAL_COUNT : Skill_DetonateGroup
    {
        int count;
        
        int columnWidth;

        /// <summary>
        /// Slot coordinate of the latest tap; SearchDetonateCoords centres the band on its q.
        /// </summary>
        HexCoord touchHex;

        public Skill_SPP_JET_VERTICAL_COUNT(SkillProperties props, int level)
            : base(props, level)
        {
        }

        /// <summary>
        /// Rank saved in Activate for the later touch, search and visual calls.
        /// </summary>
        private int rank;

        private float delayToExit;

        public override void Activate ( int rank, HexCoord lastBlockHc)
        {
            // Set before base.Activate, so it is already in place while the base activation runs.
            isManuallyDetonate = true;

            base.Activate(rank, lastBlockHc);
            this.rank = rank;

            count = GetParam(rank, 0).GetInt();
            columnWidth = GetParam(rank, 1).GetInt();
            delayToExit = 0;
            
            Stage.Current.Board.InputEnabled = true;
            
            Hud.Instance.darkField.gameObject.SetActive(false);
            
            Stage.Current.Board.TouchSlotEvent += OnTouchSlot;
        }
     
        private void OnTouchSlot(Slot slot)
        {
            touchHex = slot.hc;
            Stage.Current.Board.EndDragInput();
            
            SearchDetonateCoords(rank);
            Detonate(touchHex);
            // The laser sweeps at the world x of the tapped hex.
            JobManager.CreateAndStart(PlayLaserAnim(HexUtils.HexToWorld(ref touchHex).x));
           
            count--;
            
            if (count <= 0)
            {
                 // Unsubscribing stops further taps; Tick calls Deactivate after 0.5 s.
                 delayToExit = 0.5f;
                 Stage.Current.Board.TouchSlotEvent -= OnTouchSlot;
            }
        }

        List<Transform> laserList = new List<Transform>();

        /// <summary>
        /// Moves one visual from y 1000 to y -1000 over 0.5 s, one step per frame end. The visual
        /// stays in laserList and is released in Deactivate, not here.
        /// </summary>
        IEnumerator PlayLaserAnim(float x)
        {

            Vector3 startPos = new Vector3(x, 1000f, UIDepthDefinition.SkillScreenVfx);
            Vector3 endPos = new Vector3(x, -1000f, UIDepthDefinition.SkillScreenVfx);
            var vfx = SpawnBlockVisual(rank).transform;
            vfx.position = startPos;
            laserList.Add(vfx);
            
            float time = 0;
            float duration = 0.5f;
            
            while(time < duration)
            {
                vfx.position = Vector3.Lerp(startPos, endPos, time / duration);
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
            }
        }

        protected override void Deactivate()
        {
            for (int i = 0; i < laserList.Count; i ++)
            {
                ObjectPool.Instance.ReleaseObject(laserList[i].gameObject);
            }
            laserList.Clear();
            
            Stage.Current.Board.TouchSlotEvent -= OnTouchSlot;
            
            base.Deactivate();
        }

        public override void Tick(float dt)
        {
            base.Tick(dt);

            if (!IsActive)
                return;
            
            if (delayToExit>0)
            {
                delayToExit -= dt;

                if (delayToExit<=0)
                {
                    Deactivate();
                    return;
                }
            }
        }
        
        protected override void SearchDetonateCoords( int rank )
        {
            detonateCoordList.Clear();
            
            {
                // Rounding example: width 3 at q 4 gives half 1.5, start (int)3.0 = 3 and end
                // (int)6.0 = 6, so columns 3 to 5. Width 2 at q 4 gives start (int)3.5 = 3 and end
                // (int)5.5 = 5, so columns 3 and 4.
                float halfBlockCount = columnWidth / 2f;
                int center = touchHex.q;
                
                int xStart = (int)(center - halfBlockCount + 0.5f);
                int xEnd = (int)(center + halfBlockCount + 0.5f);

                for ( int x = xStart; x < xEnd; ++x)
                {
                    // Every row of each column in the band is added, using that column's own row
                    // count.
                    var numRows = HexUtils.NumRows( x );

                    for ( int y = 0; y < numRows; ++y )
                    {
                        detonateCoordList.Add( new HexCoord( x , y ) );
                    }
                }
            }
        }
    }
}
