/*
 * Keeps a stage's running score as one float total per score type, fed by pooled Record objects. A
 * caller takes a Record from RequestRecord and fills it with one of its Set or Append methods. It
 * then passes the Record to Add or AddAndInvalidate, which sum its breakdown into the totals;
 * AddAndInvalidate also marks the Record free for reuse. TotalScore sums and rounds the per-type
 * totals, and UpdateBonusExp checks that total and the elapsed time against ExpBonusTable one
 * level at a time.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Game.Shared;


public class StageScore
{
	/// <summary>
	/// Count is not a score type; it sizes the breakdown and currentScore arrays, so any new type
	/// must be added before it.
	/// </summary>
	public enum eScoreTypeId
	{
		Normal = 0,
		ComboBonus,
		TechnicalBonus,
		ItemBonus,
		MedalBonus,
		SecretBonus,
		Count
	}

	public enum eScoreSource
	{
		JetScore = 0,
		FlagGet,
		StarStickGet,
		TreasureBoxGet,
		GimmickGet,
		JuiceBonus,
		MonsterKill,
		MonsterDamage,
		MultiJet,
		SequentialJetDamage,
		MatchStreakBonus
	}

	/// <summary>
	/// One scoring event: breakdown holds the amount per eScoreTypeId, score is its integer total,
	/// and active marks it as handed out by the pool.
	/// </summary>
	public class Record
	{
		public float[] breakdown;
		public bool active;
		public int score;
		public eScoreSource from;
		/// <summary>
		/// Clear resets this to -1.
		/// </summary>
		public int feedbackstartscore;
		
		public Record() 
		{ 
			breakdown = new float[(int)eScoreTypeId.Count];
			Clear();			
		}
		
		public void SetJetScore(int charBase, int snipeComboBonus, int medalBonus)
		{
			Clear();
			from = eScoreSource.JetScore;
			AppendJetScore(charBase, snipeComboBonus, medalBonus);
		}

		/// <summary>
		/// Adds the other record's breakdown entry by entry, then rebuilds score by truncating each
		/// entry to int before summing, so fractions are dropped per entry; e.g. {1.6, 2.6} gives
		/// 3, not 4. The from and active fields are left unchanged.
		/// </summary>
		public void Append(StageScore.Record other)
		{
			for(int i =0; i < (int)eScoreTypeId.Count; i++) {
				breakdown[i] += other.breakdown[i];
			}
			score = 0;
			for(int j = 0; j < breakdown.Length; j++)
				score += (int)breakdown[j];
		}
		
		/// <summary>
		/// Does not clear first, so repeated calls accumulate; starting from zero, two calls with
		/// (100, 20, 5) give Normal 200, ComboBonus 40, MedalBonus 10 and score 250.
		/// </summary>
		public void AppendJetScore(int charBase, int snipeComboBonus, int medalBonus)
		{
			from = eScoreSource.JetScore;

			float fCharBase = charBase;
			
			breakdown[(int)eScoreTypeId.Normal] += fCharBase;
			breakdown[(int)eScoreTypeId.MedalBonus] += medalBonus;
			breakdown[(int)eScoreTypeId.ComboBonus] += snipeComboBonus;
			score = 0;
			for(int j = 0; j < breakdown.Length; j++)
				score += (int)breakdown[j];
		}
		
		/// <summary>
		/// Replaces all contents with a single ItemBonus entry, so breakdown and score agree.
		/// </summary>
		public void SetJuiceScore(int score)
		{
			Clear();
			from = eScoreSource.JuiceBonus;
			this.score = score;
			breakdown[(int)eScoreTypeId.ItemBonus] = score;
		}
		
		public void SetSecretScore(int score, eScoreSource source)
		{
			Clear();
			from = source;
			this.score = score;
			breakdown[(int)eScoreTypeId.SecretBonus] = score;
		}

		public void SetMonsterScore(int score, eScoreSource source)
		{
			Clear();
			from = source;
			this.score = score;
			breakdown[(int)eScoreTypeId.Normal] = score;
		}

		public void Clear()
		{
			for (int i = 0; i < breakdown.Length; i++)
			{
				breakdown[i] = 0;
			}
			score = 0;
			feedbackstartscore = -1;
		}
	}

	float[] currentScore;
	List<Record> recordPool;

	public int expBonusLevel { get; private set; }
	public bool expBonusCutoff { get; private set; } 
	public float expBonusStartTime { get; set; }

	/// <summary>
	/// Each row is one bonus level: a time limit compared with time elapsed since
	/// expBonusStartTime, a TotalScore threshold, and a third value that this class does not read.
	/// </summary>
	public static float[][] ExpBonusTable = new float[][]
	{
		new float[] {   30.0f,   5000.0f,   10.0f },
		new float[] {   60.0f,  15000.0f,   20.0f },
		new float[] {   90.0f,  30000.0f,   30.0f },
		new float[] {  120.0f,  50000.0f,   40.0f },
		new float[] {  150.0f, 100000.0f,   50.0f },
	};

	public float medalBoostValue = 0.0f;

	/// <summary>
	/// Pre-fills the pool with 20 inactive records; expBonusLevel -1 means no bonus level has been
	/// reached yet.
	/// </summary>
	public StageScore()
	{		
		currentScore = new float[(int)eScoreTypeId.Count];
		recordPool = new List<Record>(20);
		for (int i = 0; i < 20; i++) {			
			recordPool.Add(new Record());
		}
	
		expBonusCutoff = false;
		expBonusLevel = -1;
	}

	/// <summary>
	/// Returns 0 for BlockId.NULL or when no hero template exists; otherwise base score at the
	/// hero's level × multiplier × BaseScoreMultiplier, truncated, e.g. 100 × 1.5 × 2 = 300.
	/// </summary>
	public static int CalculateBlockScore(BlockId blockId, float multiplier)
	{
		if (blockId == BlockId.NULL) {
			return 0;
		}
		StageCharacter hero = CharacterPool.Instance.GetHeroTemplate(blockId, CharacterRole.Main);
		if (hero == null) {
			return 0;
		}
		float blockScore = hero.CharProps.levelProps[hero.level].baseScore * multiplier * hero.BaseScoreMultiplier;
		return (int)blockScore;
	}

	/// <summary>
	/// Base score × BaseScoreMultiplier × number of active board slots, truncated; e.g. 100 × 1 ×
	/// 12 slots gives 1200.
	/// </summary>
	public static int CalculateClearBoardScore(Board board, BlockId blockId)
	{
		StageCharacter hero = CharacterPool.Instance.GetHeroTemplate(blockId, CharacterRole.Main);
		return (int)(hero.CharProps.levelProps[hero.level].baseScore * hero.BaseScoreMultiplier * board.activeSlots.Count);
	}

	public int TotalScore {
		get {
			float total = 0.0f;
			for (int i = 0; i < (int)eScoreTypeId.Count; i++) {
				total += currentScore[i];
			}
			// Rounds to the nearest integer after summing, so a float total of 99.6 reports 100.
			total = Mathf.Round(total);
			return (int)total;
		}
	}

	/// <summary>
	/// Only marks the record inactive and does not clear it, so the next holder must call a Set
	/// method or Clear before relying on its contents.
	/// </summary>
	public void AddAndInvalidate(Record record)
	{
		Absorb(record.breakdown);
		ReturnRecord(record);
	}
	
	public void Add(Record record) 
	{
		Absorb(record.breakdown);
	}
	
	/// <summary>
	/// Advances at most one level per call and returns true only when it does. The next level is
	/// reached when TotalScore meets that row's threshold before its time limit passes. Once the
	/// time passes, expBonusCutoff is set and later calls return false. E.g. at level -1, 20 time
	/// units after the start and with a score of 6000, row 0 (30, 5000) is met and the level
	/// becomes 0.
	/// </summary>
	public bool UpdateBonusExp(float elapsedTime)
	{
		if (expBonusCutoff) return false;
		if (expBonusLevel + 1 >= ExpBonusTable.Length) return false;

		// check time limit
		float passedTime = elapsedTime - expBonusStartTime;
		if (passedTime > ExpBonusTable[expBonusLevel + 1][0]) {
			expBonusCutoff = true;
			return false;
		}

		// check score
		if (TotalScore >= ExpBonusTable[expBonusLevel + 1][1]) {
			expBonusLevel++;
			return true;
		}

		return false;
	}

	public float GetScoreBonusXPMultiplier()
	{
		return 0.0f;
	}

	/// <summary>
	/// Expects breakdown to have at least currentScore.Length entries, which holds for Record
	/// arrays sized by eScoreTypeId.Count.
	/// </summary>
	void Absorb(float[] breakdown)
	{
		for (int i = 0; i < currentScore.Length; i++) {
			currentScore[i] += breakdown[i];	
		}
	}

	/// <summary>
	/// Returns the first inactive pooled record, marked active and not cleared; when every record
	/// is in use, the pool grows by one.
	/// </summary>
	public Record RequestRecord()
	{
	    for (int i = 0; i < recordPool.Count; i++) { 
	        if (!recordPool[i].active) {
	            recordPool[i].active = true;
	            return recordPool[i];
	        }
		}
		// New records are marked active before being handed out.
		Record newRecord = new Record();
		newRecord.active = true;
        recordPool.Add(newRecord);
        return newRecord;
	}

	public void ReturnRecord(Record record)
	{
		record.active = false;
	}
	
	public float GetScore(eScoreTypeId type)
	{
		return currentScore[(int)type];	
	}

	/// <summary>
	/// Zeros only the per-type totals; the bonus level, cutoff and record pool are kept.
	/// </summary>
	public void Clear() 
	{
		for (int i = 0; i < currentScore.Length; i++) {
			currentScore[i] = 0;	
		}			
	}

	/// <summary>
	/// TechnicalBonus and SecretBonus are not listed separately, though TotalScore includes them.
	/// </summary>
	public override string ToString ()
	{
		return string.Format ("[StageScore: Normal Score={0}, Class Bonus={1}, Medal Bonus={2}, Item Bonus={3}, TotalScore={4}]", 
			currentScore[(int)eScoreTypeId.Normal],
			currentScore[(int)eScoreTypeId.ComboBonus],
			currentScore[(int)eScoreTypeId.MedalBonus],
			currentScore[(int)eScoreTypeId.ItemBonus],
			TotalScore);
	}
}
