/*
 * Tracks a patch of goo made of pooled splat objects on hex cells, together with the monsters
 * standing in it. A rebuild runs BeginAddGroups, then AddGroup for each group, then EndAddGroups.
 * BeginAddGroups marks every splat inactive, AddGroup reactivates existing splats or spawns new
 * ones and records live monsters on new cells, and EndAddGroups removes splats left inactive or
 * isolated. Tick shuts the goo down when the splats no longer form one connected patch or no
 * monster is left inside it. The splat and monster lists are shared by all of these steps, and
 * RecursiveLock on each splat marks visited cells during connectivity checks.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Game.Shared;

namespace TelreVo
{
    public class MonsterGoo
    {
        /// <summary>
        /// Passed to every new splat so its slide-in animation starts from this monster's position.
        /// </summary>
        StageMonster parentMonster;
        /// <summary>
        /// List order matters in IsConnectedToJet, which counts runs of consecutive splats that
        /// share an Id.
        /// </summary>
        List<MonsterGooSplat> splats = new List<MonsterGooSplat>();
        List<StageCharacter> monsters = new List<StageCharacter>();
        Spline.Path elementColors = new Spline.Path();

        /// <summary>
        /// Both lists must be empty, so a goo that still holds monsters but no splats is not empty;
        /// Tick then shuts it down through the connectivity check.
        /// </summary>
        public bool IsEmpty { get { return (0==splats.Count) && 0==monsters.Count; } }

        public MonsterGoo(){ }

        //=========================//
        //=========================//

        public void Initialize(StageMonster monster){
            // Must run before AddGroup, because AddSplat hands parentMonster to each splat.
            parentMonster = monster;
            elementColors.path = new Vector3[1];
        }

        //=========================//
        //=========================//


        public void Reset(){
            // Returns every splat to the object pool and empties both lists, so the goo reads as
            // IsEmpty afterwards.
            for(int i = 0; i < splats.Count; i++){
                MonsterGooSplat splat = splats[i];
                splat.Free();
            }
            splats.Clear();
            monsters.Clear();
        }
        
        //=========================//
        //=========================//
        
        public void Shutdown()
        {
            // Like Reset, but each splat is released through its own Shutdown.
            ClearSplats();
            monsters.Clear();
        }
        
        //=========================//

        public void BeginAddGroups(){
            // Only clears IsActive here; AddGroup sets it again on splats that are still covered,
            // and EndAddGroups removes the rest.
            for(int i = splats.Count-1; 0 <= i; i--){
                MonsterGooSplat splat = splats[i];
                splat.IsActive = false;
            }
        }
        
        //=========================//
        
        public void EndAddGroups(){
            // The maximum is taken over all splats before any are removed, and every removed splat
            // receives this same value.
            int maxMonsterDist = 0;
            for(int i = splats.Count-1; 0 <= i; i--){
                MonsterGooSplat splat = splats[i];
                if(splat.MonsterDist > maxMonsterDist){ maxMonsterDist = splat.MonsterDist; }
            }
            // Walks backwards so RemoveAt does not shift entries that are still unvisited.
            // HasNeighbour sees the list after removals at higher indices, so a splat whose only
            // neighbour was just removed counts as isolated, unless it is the last splat left.
            for(int i = splats.Count-1; 0 <= i; i--){
                MonsterGooSplat splat = splats[i];
                if(!splat.IsActive || !HasNeighbour(splat)){
                    splat.Shutdown(maxMonsterDist);
                    splats.RemoveAt(i);
                }
                
            }
        }
        
        //=========================//
        //=========================//
        
        public void Tick(float dt)
        {
            // Order matters: first connectivity (a split patch ends the goo), then dropping
            // monsters whose cell is not a splat cell, then ticking splats, and finally shutting
            // down if no tracked monster remains.
            if(IsEmpty){ return; }
            if(!AreAllSplatsConnected())
            {
                Shutdown();
                return;
            }
            RemoveMonstersOutsideGoo();
            UpdateSplats(dt);

            if(!HasMonster()){
                Shutdown();
                return;
            }
        }
        
        //=========================//
        
        public bool IsConnected(Group group)
        {
            // True when any block of the group has a splat with the block's Id on its own cell, or
            // on a neighbouring cell that holds a block. The neighbour test matches the group
            // block's Id, not the Id of the neighbour's block. An empty group, or one with only
            // null blocks, gives false.
            for(int i = 0; i < group.blocks.Count; i++)
            {
                BlockInfo blockInfo = group.blocks[i];
                if(null == blockInfo.block){ continue; }
                BlockId id = blockInfo.block.Id;
                // target hexcoord
                if(Contains( blockInfo.hc, id )){ return true; }
                
                for(int iDir = 0; iDir < HexUtils.MaxNeighbours; iDir++)
                {
                    HexCoord hc = HexUtils.GetNeighbour(blockInfo.hc, iDir);
                    Slot slot = Stage.Current.Board.GetSlot(hc);
                    if(slot == null){ continue; }
                    if(slot.block == null){ continue; }
                    
                    if(Contains( hc, id )){ return true; }
                }
            }
            
            return false;
        }
        
        //=========================//
        
        public bool IsConnectedToJet(Group group)
        {
            // With fewer than 3 splats the result is false. Otherwise the code walks the splats in
            // list order, and the counter resets whenever the Id changes. It returns true once a
            // run reaches the match count for its Id and at least one splat in that run lies
            // within some monster's radius. Example: Ids A,A,A,B with a threshold of 3 for A and a
            // monster covering the second splat gives true at the third splat.
            if(splats.Count < 3){ return false; }
            
            BlockId monsterGooId = BlockId.NULL;
            int groupcountby_id = 0;
            bool hasmonsterInGoo = false;
            int decideThreshold = 0;
            for(int i = 0; i < splats.Count; i++)
            {
                MonsterGooSplat splat = splats[i];

                if(splat.Id != monsterGooId){
                    monsterGooId = splat.Id;
                    groupcountby_id = 0;
                    hasmonsterInGoo = false;
                    decideThreshold = Stage.Current.Logic.ValidMatchCountForId(monsterGooId);
                }
                ++groupcountby_id;
                
                if(ContainsMonster(splat)){ hasmonsterInGoo = true; }
                
                if( groupcountby_id >= decideThreshold && hasmonsterInGoo ){ return true; }
            }
            return false;
        }
        
        //=========================//
        
        public void AddGroup(Group group)
        {
            // Null blocks are skipped. If a splat already sits on the cell with the same Id, it is
            // only reactivated and the monster lookup is skipped. A new splat adds the monster on
            // that hex once, and only if the monster exists and is alive.
            Stage stage = Stage.Current;
            for(int i = 0; i < group.blocks.Count; i++)
            {
                BlockInfo blockInfo = group.blocks[i];
                if(null == blockInfo.block){ continue; }

                MonsterGooSplat existingSplat = FindSplat(blockInfo.hc, blockInfo.block.Id );
                if(null != existingSplat){
                    existingSplat.IsActive = true;
                    continue;
                }
                AddSplat(blockInfo);
                StageCharacter monster = stage.Logic.FindMonsterByHexCoord( blockInfo.hc );
                if(null == monster || monster.IsDead) { continue; }
                if (monsters.Contains( monster ))
                    continue;
                monsters.Add( monster );
            }
        }

        //=========================//
        
        public MonsterGooSplat FindSplat(HexCoord hc, BlockId blockId)
        {
            // Linear scan that returns the first splat matching both cell and Id.
            for(int i = 0; i < splats.Count; i++)
            {
                MonsterGooSplat splat = splats[i];
                
                if(splat.Hc == hc && splat.Id == blockId){
                    return splat;
                }
            }
            return null;
        }
        
        //=========================//
        
        public MonsterGooSplat FindSplat(HexCoord hc)
        {
            // Ignores Id and returns the first splat on the cell, so the flood fill treats
            // adjacent splats of different Ids as connected.
            for(int i = 0; i < splats.Count; i++)
            {
                MonsterGooSplat splat = splats[i];
                
                if(splat.Hc == hc){
                    return splat;
                }
            }
            return null;
        }
        
        //=========================//
        
        public bool Contains(HexCoord hc, BlockId blockId)
        {
            return null != FindSplat(hc, blockId);
        }

        /// <summary>
        /// Each entry is read through its StageMonster animation event handler. The flags are not
        /// cleared here, so every call before ClearMonsterLandingAnimTrigger replays the effects on
        /// all splat cells that hold a block.
        /// </summary>
        public void UpdateMonsterLandingAnim()
        {
            foreach (var monster in monsters)
            {
                var stageMonster = monster as StageMonster;

                if (stageMonster.animationEventHandler.monsterLandingAnimTriggered)
                {
                    foreach (var splat in splats)
                    {
                        var slot = Stage.Current.Board.GetSlot(splat.Hc);

                        if (slot != null
                            && slot.block != null)
                        {
                            slot.block.PlayMonsterLandingScale();
                        }
                    }
                }

                if (stageMonster.animationEventHandler.monsterTouchdownAnimTriggered)
                {
                    foreach (var splat in splats)
                    {
                        var slot = Stage.Current.Board.GetSlot(splat.Hc);

                        // The flash only needs the block test, but it is applied to the slot's
                        // visual.
                        if (slot != null
                            && slot.block != null)
                        {
                            slot.visual.FlashOverlay();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets both trigger flags on every tracked monster so UpdateMonsterLandingAnim plays
        /// each effect only until this is called.
        /// </summary>
        public void ClearMonsterLandingAnimTrigger()
        {
            foreach (var monster in monsters)
            {
                StageMonster stageMonster = monster as StageMonster;

                stageMonster.animationEventHandler.monsterLandingAnimTriggered = false;
                stageMonster.animationEventHandler.monsterTouchdownAnimTriggered = false;
            }
        }

        //=========================//
        //=========================//
        
        void AddSplat(BlockInfo blockInfo){
            if( null == blockInfo.block ){ return; }
            
            // Spawned at the origin with no parent; Initialize then moves it to the monster's
            // position.
            GameObject splatGameObject = ObjectPool.Instance.SpawnObject(BoardVfx.Instance.MonsterGooSplat.gameObject, Vector3.zero, null, null);
            MonsterGooSplat splat = splatGameObject.GetComponent<MonsterGooSplat>();
            splat.Initialize(parentMonster, blockInfo.hc, blockInfo.block.Id);
            splats.Add(splat);
        }
        
        //=========================//
        
        void ClearSplats(){
            for(int i = 0; i < splats.Count; i++){
                MonsterGooSplat splat = splats[i];
                splat.Shutdown(0);
            }
            splats.Clear();
        }
        
        //=========================//
        
        void RemoveMonstersOutsideGoo(){
            // Backward removal. A monster is kept only if its hex equals a splat cell exactly; its
            // radius is not used here.
            for(int i = monsters.Count-1; 0 <= i; i--)
            {
                StageCharacter monster = monsters[i];
                if( !ContainsMonster( monster ) ){
                    monsters.RemoveAt(i);
                }
            }
        }
        
        //=========================//
        
        void UpdateSplats(float dt)
        {
            for(int i = 0; i < splats.Count; i++){
                MonsterGooSplat splat = splats[i];
                splat.OnTick(dt);
            }
        }
        
        //=========================//
        
        bool HasMonster()
        {
            // Called right after RemoveMonstersOutsideGoo in Tick, so this is true whenever any
            // monster is still listed.
            for(int i = 0; i < monsters.Count; i++)
            {
                StageCharacter monster = monsters[i];
                if(ContainsMonster( monster )) {return true;}
            }
            return false;
        }
        
        bool ContainsMonster(StageCharacter monster){
            // Exact-cell test, which is stricter than the splat overload below.
            HexCoord hc = HexUtils.WorldToHex(monster.Position);
            for(int i = 0; i < splats.Count; i++)
            {
                MonsterGooSplat splat = splats[i];
                if(hc == splat.Hc) {return true;}
            }
            return false;
        }
        
        /// <summary>
        /// Radius test: the splat counts as occupied if any monster's radius around its hex reaches
        /// the splat's cell.
        /// </summary>
        bool ContainsMonster(MonsterGooSplat splat){
            for(int i = 0; i < monsters.Count; i++)
            {
                StageCharacter monster = monsters[i];
                HexCoord monsterHc = HexUtils.WorldToHex(monster.Position);
                if(HexUtils.IsInRadius(monsterHc, monster.Radius, splat.Hc)) {return true;}
            }
            return false;
        }

        bool HasNeighbour(MonsterGooSplat splat)
        {
            // A lone splat counts as having a neighbour, so EndAddGroups never removes the last
            // splat only for being isolated.
            if(splats.Count == 1){ return true; }
            for(int i = 0; i < splats.Count; i++)
            {
                MonsterGooSplat otherSplat = splats[i];
                if(splat != otherSplat && HexUtils.IsInRadius(splat.Hc, 1, otherSplat.Hc)){
                    return true;
                }
            }
            return false;
        }
        
        //=========================//
        
        bool AreAllSplatsConnected()
        {
            // An empty list counts as disconnected, so Tick shuts down a goo that has monsters but
            // no splats.
            if(splats.Count == 0){ return false; }
            if(splats.Count == 1){ return true; }
            
            // 0번 스플랫에서 시작해서 이웃을 찾아나아가보자..
            int count = 1;
            // The count starts at 1 for splats[0]. Example: splats at (0,0), (1,0) and (5,5) reach
            // 2 and 2 ≠ 3, so the result is false.
            GetConnectedSplatCount(splats[0], ref count);
            
            // Clears the visited marks so the next check starts clean.
            for(int i = 0; i < splats.Count; i++)
            {
                MonsterGooSplat splat = splats[i];
                splat.RecursiveLock = false;

            }
            
            return ( splats.Count == count );
        }
        
        //=========================//
        
        void GetConnectedSplatCount(MonsterGooSplat splat, ref int count)
        {
            // Marked before visiting neighbours so cycles in the patch do not recurse forever. The
            // recursion depth grows with the length of the connected chain.
            splat.RecursiveLock = true;

            for(int i = 0; i < HexUtils.MaxNeighbours; i++)
            {
                HexCoord hc = HexUtils.GetNeighbour(splat.Hc, i);
                
                MonsterGooSplat otherSplat = FindSplat(hc);
                
                if(null != otherSplat && !otherSplat.RecursiveLock){
                    count++;
                    GetConnectedSplatCount(otherSplat, ref count);
                }
            }
        }
        
        //=========================//
        //=========================//
        
    }

}
