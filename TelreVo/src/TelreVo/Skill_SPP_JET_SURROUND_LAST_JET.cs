/*
 * Turns the next few jet matches into area blasts. Each time the board reports jet groups, every
 * coordinate within a radius of the matched blocks, other than the matched ones themselves, is
 * detonated. Activation reads a count and a radius, subscribes to the jet-match event, and spawns
 * one bomb sprite per charge that flies down the screen. TickFunction animates the sprites with a
 * staggered lerp and, when the flight ends, releases them and turns input and matching back on.
 * Each handled event uses one charge, and the skill deactivates when none remain.
 */
using System.Collections.Generic;
using TelreVo.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class Skill_SPP_JET_SURROUND_LAST_JET : Skill_DetonateGroup
    {
        private int count;
        private int radius;

        /// <summary>
        /// Coordinates of every block in the latest jet groups; rebuilt on each event and read by
        /// SearchDetonateCoords.
        /// </summary>
        private List<HexCoord> jetHexCoords = new List<HexCoord>();

        private List<Transform> bomb = new List<Transform>();
        /// <summary>
        /// Seconds since activation; drives the sprite flight.
        /// </summary>
        private float bombTime;
        private static readonly Vector3 bombScale = new Vector3( 3, 3, 1 );
        /// <summary>
        /// Bomb block loaded on first activation and kept afterwards; only its bomb sprites are
        /// used.
        /// </summary>
        private BombBlock template;

        /// <summary>
        /// Each sprite starts above the board and ends at the mirrored height below it.
        /// </summary>
        private List<Vector3> bombStartPoints = new List<Vector3>();
        private List<Vector3> bombEndPoints = new List<Vector3>();

        public Skill_SPP_JET_SURROUND_LAST_JET(SkillProperties props, int level)
            : base(props, level)
        {
            // Manual detonation lets OnMatchGroupsJet call Detonate itself.
            isManuallyDetonate = true;
        }

        protected override void ActivateFunction()
        {
            base.ActivateFunction();

            count = GetParam( Rank, 0 ).GetInt();
            radius = GetParam( Rank, 1 ).GetInt();

            Stage.Current.Board.MatchGroupsJetEvent += OnMatchGroupsJet;

            if (template==null)
                template = BlockPool.Instance.Load(BlockType.BTY_BOMB) as BombBlock;

            bombTime = 0;

            // Index 4 is the default; radii 1, 2 and 3 pick indices 0, 2 and 3.
            SpriteRenderer bombSprite = template.bombs[4];

            switch (radius)
            {
            case 1: bombSprite = template.bombs[0]; break;
            case 2: bombSprite = template.bombs[2]; break;
            case 3: bombSprite = template.bombs[3]; break;
            }

            bomb.Clear();
            bombStartPoints.Clear();
            bombEndPoints.Clear();

            for (int i = 0; i < count; i ++)
            {
                 // Even indices start at x 200 and odd ones at x -200, all at y 1200, and each
                 // ends at y -1200.
                 bomb.Add ( ObjectPool.Instance.SpawnObject( bombSprite.gameObject, new Vector3(200 * (i % 2==0 ? 1 : -1), 1200f, UIDepthDefinition.SkillScreenVfx) ).transform );
                 bomb[i].localScale = bombScale;
                 Vector3 endPos = bomb[i].position;
                 bombStartPoints.Add(endPos);
                 endPos.y = -endPos.y;
                 bombEndPoints.Add(endPos);
            }
            
            AudioUtils.FireCustomEvent( "TutorialCharFlies00" );
        }

        private void OnMatchGroupsJet(List<Group> groups)
        {
            jetHexCoords.Clear();
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].blocks == null)
                    continue;

                for (int j = 0; j < groups[i].blocks.Count; j++)
                {
                    jetHexCoords.Add(groups[i].blocks[j].hc);
                }
            }

            // The target list is already filled from the jet coordinates, so the coordinate passed
            // to Detonate is HexCoord.Zero.
            SearchDetonateCoords(Rank);
            Detonate(HexCoord.Zero);

            count--;
            UpdateHint( Rank, count , radius);

            if (count <= 0)
            {
                Deactivate();
            }
        }

        protected override void Deactivate()
        {
            Stage.Current.Board.MatchGroupsJetEvent -= OnMatchGroupsJet;
            
            for (int i = 0; i < bomb.Count; i ++)
            {
                ObjectPool.Instance.ReleaseObject(bomb[i].gameObject);    
            }   
            bomb.Clear();
            base.Deactivate();
        }

        public override void TickFunction(float dt)
        {
            base.TickFunction(dt);

            if (bomb.Count<=0)
                return;
            
            bombTime += dt;
            float interpolate = bombTime / 1.0f;
            
            // Interpolate equals the elapsed seconds, and each sprite lags the previous one by
            // 0.1. With count 3 the flight ends after 1.3 s. Vector3.Lerp clamps t to 0..1, so
            // later sprites wait at the start until their turn and stop at the end.
            if (interpolate > 1.0f + 0.1f * count)
            {
                for (int i = 0; i < bomb.Count; i ++)
                {
                    ObjectPool.Instance.ReleaseObject(bomb[i].gameObject);    
                }
                bomb.Clear();
                
                // Input and matching are turned on only when the flight ends.
                Stage.Current.Board.InputEnabled = true;
                Stage.Current.Logic.IsBlockMatchingEnabled = true;
                
                Hud.Instance.darkField.gameObject.SetActive(false);
            }
            else
            {
                for (int i = 0; i < count; i ++)
                {
                    bomb[i].position = Vector3.Lerp( bombStartPoints[i], bombEndPoints[i] , interpolate - i * 0.1f);
                }
            }
        }

        /// <summary>
        /// Collects the ring of coordinates around all matched blocks. A coordinate shared by the
        /// neighbourhoods of two matched blocks is added once, and matched coordinates are never
        /// added.
        /// </summary>
        protected override void SearchDetonateCoords( int rank )
        {
            detonateCoordList.Clear();

            for (int i = 0; i < jetHexCoords.Count; i++)
            {
                List<HexCoord> list = HexUtils.GetNeighbours(jetHexCoords[i], radius, false);

                if (null != list)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        // Avoid detonating at the matched blocks
                        if (jetHexCoords.Contains(list[j]))
                            continue;

                        // Avoid duplicates
                        if (detonateCoordList.Contains(list[j]))
                            continue;

                        detonateCoordList.Add(list[j]);
                    }
                }
            }
        }
    }
}
