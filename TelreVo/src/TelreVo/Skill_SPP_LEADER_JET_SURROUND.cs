/*
 * Detonates the triggering block plus every neighbour returned within the configured radius, then
 * deactivates.
 */
namespace TelreVo
{
	using TelreVo.Game.Shared;
	using System.Collections.Generic;
	using UnityEngine;

	public class Skill_SPP_LEADER_JET_SURROUND : Skill_DetonateGroup
	{
		public Skill_SPP_LEADER_JET_SURROUND(SkillProperties props, int level)
			: base(props, level)
		{
		}
		
		public override void ActivateAbility(HexCoord lastBlockHc)
		{
			detonateCoordList.Clear();
			
			// Add blocks in hexagonal expansion pattern, N radius
			int numHex = Props.LevelProps[Level].Params[1].GetInt();
			// The centre is added separately from the neighbour query, so a null neighbour list
			// still detonates the centre.
			this.detonateCoordList.Add(lastBlockHc);
			List<HexCoord> neighbourList = HexUtils.GetNeighbours(lastBlockHc, numHex, false);
			if(null != neighbourList)
			{
				this.detonateCoordList.AddRange( neighbourList );
			}
			
			Detonate(lastBlockHc);
			Deactivate();
		}
	}
}
