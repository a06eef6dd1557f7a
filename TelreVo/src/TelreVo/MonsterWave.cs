/*
 * Holds one wave's monsters beside a list of slot indices, and scans the monsters for the first
 * boss or for any that is still alive.
 */
using System.Collections.Generic;


namespace TelreVo
{
	public class MonsterWave
	{	
		public List<StageMonster> Monsters {get; set;}
		public List<int> SlotIndices {get; set;}

		public MonsterWave()
		{
			Monsters = new List<StageMonster>();
			SlotIndices = new List<int>();
		}

		//===============================================================
		public StageMonster GetBoss()
		{
			StageMonster boss = null;
			for(int i = 0; i < Monsters.Count; i++)
			{
				if(Monsters[i].isBoss)
				{
					boss = Monsters[i];
					break;
				}
			}
			return boss;
		}

		//===============================================================
		public bool IsAllMonsterDead()
		{
			// An empty wave counts as all dead, because only a living monster clears the flag.
			bool allDead = true;
			for(int i = 0; i < Monsters.Count; i++)
			{
				if(!Monsters[i].IsDead)
				{
					allDead = false;
					break;
				}
			}		
			return allDead;
		}
	}
}
