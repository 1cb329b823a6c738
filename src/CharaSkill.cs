/*
 * Turns one character's skill use into a list of SkillTargetEffect entries that say which
 * characters or cells the skill hits, with what value and for how many turns. GetSkillEffect picks
 * a builder from the skill family (skillId / 100). Each builder asks getTargetList for characters
 * and wraps each target with a type code, the skill's effect and turn, and display text. Targets
 * are chosen by ally or enemy side, then by targetType2 and targetType3, from positions, sides,
 * alive state and HP in the passed list. No state is kept between calls; random picks come from
 * the AppCommon singleton.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/*****************************************************
 * 戦闘時のスキル処理
 * 
 *****************************************************/
public static class CharaSkill
{
	public static List<SkillTargetEffect> GetSkillEffect(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		// The hundreds digit selects the family, e.g. skillId 305 gives 3 and goes to SkillAtkUp,
		// while 1412 gives 14 and goes to SkillSingleAttack1. Families 9, 0 and anything above 14
		// match no branch and return the empty list.
		int skillFamily = skillDetail.skillId / 100;
		if (skillFamily == 1 || skillFamily == 2)
		{
			// Families 1 and 2 share one builder, and only this path passes isHp true, so ally
			// picks prefer the most hurt character.
			list = CharaSkill.SkillHp(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 3)
		{
			list = CharaSkill.SkillAtkUp(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 4)
		{
			list = CharaSkill.SkillAtkDown(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 5)
		{
			list = CharaSkill.SkillDamageDown(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 6)
		{
			list = CharaSkill.SkillDamageUp(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 7)
		{
			list = CharaSkill.SkillSpeedUp(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 8)
		{
			list = CharaSkill.SkillSpeedDown(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 10)
		{
			list = CharaSkill.SkillSingleAttack3(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 11)
		{
			// Family 11 puts the three lane effects first and the per-target damage entries after
			// them, so consumers see both kinds in that order.
			list.AddRange(CharaSkill.SkillFireEffectTarget(chList, skillUseChara, skillDetail));
			list.AddRange(CharaSkill.SkillFireDamageTarget(chList, skillUseChara, skillDetail));
		}
		else if (skillFamily == 12)
		{
			list = CharaSkill.SkillBeam(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 13)
		{
			list = CharaSkill.SkillSingleAttack2(chList, skillUseChara, skillDetail);
		}
		else if (skillFamily == 14)
		{
			list = CharaSkill.SkillSingleAttack1(chList, skillUseChara, skillDetail);
		}
		return list;
	}
	
	/// <summary>
	/// Maps side 0 to 1 and every other side value to 0, giving the opposing side for enemy
	/// lookups.
	/// </summary>
	private static int getTargetSide(Chara chara)
	{
		int result;
		if (chara.side == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}
	
	private static List<SkillTargetEffect> SkillHp(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, true);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>(targetList.Count);
		foreach (Chara target in targetList)
		{
			// Heal entries carry turn 0 and show the raw effect number as their text.
			list.Add(new SkillTargetEffect(target.id, "h", skillDetail.effect, skillDetail.effect.ToString(), 0, 0f));
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillAtkUp(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			// Up and down builders are identical; the direction comes only from the sign of
			// effect, and the text drops it, so effect -15 shows "15%".
			string desc = Math.Abs(skillDetail.effect) + "%";
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "a", skillDetail.effect, desc, skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillAtkDown(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			string desc = Math.Abs(skillDetail.effect) + "%";
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "a", skillDetail.effect, desc, skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillDamageDown(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			string desc = Math.Abs(skillDetail.effect) + "%";
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "d", skillDetail.effect, desc, skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillDamageUp(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			string desc = Math.Abs(skillDetail.effect) + "%";
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "d", skillDetail.effect, desc, skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillSpeedUp(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			int speed = (int)target.calcCurrentSpeed();
			// The current speed is shifted by effect and clamped to 1..6 before the lookup, e.g.
			// speed 3 with effect +2 reads entry 5, and speed 2 with effect -4 reads entry 1.
			string desc = target.speedStrHash[Mathf.Clamp(speed + skillDetail.effect, 1, 6)];
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "s", skillDetail.effect, desc, skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillSpeedDown(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			int speed = (int)target.calcCurrentSpeed();
			string desc = target.speedStrHash[Mathf.Clamp(speed + skillDetail.effect, 1, 6)];
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "s", skillDetail.effect, desc, skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillSingleAttack(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "singleAttack", skillDetail.effect, skillDetail.effect.ToString(), skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillBeam(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "beamDamage", skillDetail.effect, skillDetail.effect.ToString(), skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillFireDamageTarget(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "fireDamage", skillDetail.effect, skillDetail.effect.ToString(), skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillFireEffectTarget(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		// Strength is fixed at 20 and turn at 0 regardless of skillDetail; only the enemy front
		// column comes from the battle state.
		int strength = 0;
		int turn = 0;
		strength = 20;
		int frontPosX = CharaSkill.getFrontPosX(chList, CharaSkill.getTargetSide(skillUseChara));
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		int laneCount = 3;
		// One entry per lane 0..2 at the enemy front column, with the last value falling by lane:
		// lane 0 gets 0.9, lane 1 gets 0.6, lane 2 gets 0.3.
		for (int i = 0; i < laneCount; i++)
		{
			SkillTargetEffect effect = new SkillTargetEffect(frontPosX, i, "fireEffect", strength, strength.ToString(), turn, (laneCount - i) * 0.3f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillSingleAttack3(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "singleAttack3", skillDetail.effect, skillDetail.effect.ToString(), skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillSingleAttack2(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "singleAttack2", skillDetail.effect, skillDetail.effect.ToString(), skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	private static List<SkillTargetEffect> SkillSingleAttack1(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> targetList = CharaSkill.getTargetList(chList, skillUseChara, skillDetail, false);
		List<SkillTargetEffect> list = new List<SkillTargetEffect>();
		foreach (Chara target in targetList)
		{
			SkillTargetEffect effect = new SkillTargetEffect(target.id, "singleAttack1", skillDetail.effect, skillDetail.effect.ToString(), skillDetail.turn, 0f);
			list.Add(effect);
		}
		return list;
	}
	
	/// <summary>
	/// Ally skills go through getOurTargetList with isHp; enemy skills ignore isHp. The result can
	/// be null for targetType2 values that set no list, and callers iterate it directly.
	/// </summary>
	private static List<Chara> getTargetList(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail, bool isHp)
	{
		List<Chara> result = null;
		if (skillDetail.targetType1 == Chara.SkillDetail.TARGET_TYPE1_OUR)
		{
			result = CharaSkill.getOurTargetList(chList, skillUseChara, skillDetail, isHp);
		}
		else
		{
			result = CharaSkill.getEnemyTargetList(chList, skillUseChara, skillDetail);
		}
		return result;
	}
	
	private static List<Chara> getOurTargetList(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail, bool isHp)
	{
		List<Chara> list = null;
		// targetType2 selects the area: 1 is the user's own column, 2 widens it by one column, 3
		// is every living ally, 4 is the ally front row, and 7 is the ally directly ahead in the
		// same lane.
		switch (skillDetail.targetType2)
		{
		case 1:
			if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				// Range 0..0 collects living allies whose posX equals the user's, the user
				// included.
				list = CharaSkill.FindAllTargets(chList, skillUseChara, 0, 0, false);
			}
			else if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_SELF)
			{
				list = new List<Chara>(1);
				list.Add(skillUseChara);
			}
			else
			{
				list = new List<Chara>(1);
				Chara chara = CharaSkill.FindTargetByPriority(chList, skillUseChara, 0, 0, isHp);
				if (chara != null)
				{
					list.Add(chara);
				}
			}
			break;
		case 2:
			if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				// A user whose posX equals the front line given by SystemMain.getFrontLine takes
				// its own column and the one behind it (-1..0); any other user takes its own
				// column and the one ahead (0..1).
				if (skillUseChara.posX == SystemMain.getFrontLine(chList, skillUseChara.side))
				{
					list = CharaSkill.FindAllTargets(chList, skillUseChara, -1, 0, false);
				}
				else
				{
					list = CharaSkill.FindAllTargets(chList, skillUseChara, 0, 1, false);
				}
			}
			else
			{
				list = new List<Chara>(1);
				Chara target;
				if (skillUseChara.posX == SystemMain.getFrontLine(chList, skillUseChara.side))
				{
					target = CharaSkill.FindTargetByPriority(chList, skillUseChara, -1, 0, isHp);
				}
				else
				{
					target = CharaSkill.FindTargetByPriority(chList, skillUseChara, 0, 1, isHp);
				}
				if (target != null)
				{
					list.Add(target);
				}
			}
			break;
		case 3:
			if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				list = CharaSkill.FindAllTargets(chList, skillUseChara, true);
			}
			else
			{
				// Picks the ally with the lowest h/hm among those not at full HP, e.g. 30/100
				// (0.3) beats 50/60 (about 0.83). Full-HP allies are skipped, ties keep the
				// earlier one, and with no hurt ally or isHp false one candidate is picked at
				// random.
				float lowestRate = 1f;
				Chara mostHurt = null;
				List<Chara> candidates = CharaSkill.FindAllTargets(chList, skillUseChara, true);
				if (isHp && candidates.Count > 0)
				{
					for (int i = 0; i < candidates.Count; i++)
					{
						if (candidates[i].h != candidates[i].hm)
						{
							float rate = (float)candidates[i].h / (float)candidates[i].hm;
							if (rate < lowestRate)
							{
								lowestRate = rate;
								mostHurt = candidates[i];
							}
						}
					}
				}
				list = new List<Chara>(1);
				if (mostHurt != null)
				{
					list.Add(mostHurt);
				}
				else if (candidates.Count > 0)
				{
					list.Add(candidates[Singleton<AppCommon>.GetInstance().getRandomNumber(0, candidates.Count)]);
				}
			}
			break;
		case 4:
			if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				// Row 0 of the block is the ally front row, the living allies at the side's front
				// posX.
				list = CharaSkill.FindRowTargetsBlock(chList, skillUseChara.side)[0];
			}
			else
			{
				float lowestRate = 1f;
				Chara mostHurt = null;
				list = new List<Chara>(1);
				List<Chara> candidates = CharaSkill.FindRowTargetsBlock(chList, skillUseChara.side)[0];
				if (isHp && candidates.Count > 0)
				{
					for (int j = 0; j < candidates.Count; j++)
					{
						if (candidates[j].h != candidates[j].hm)
						{
							float rate = (float)candidates[j].h / (float)candidates[j].hm;
							if (rate < lowestRate)
							{
								lowestRate = rate;
								mostHurt = candidates[j];
							}
						}
					}
				}
				list = new List<Chara>(1);
				if (mostHurt != null)
				{
					list.Add(mostHurt);
				}
				else if (candidates.Count > 0)
				{
					list.Add(candidates[Singleton<AppCommon>.GetInstance().getRandomNumber(0, candidates.Count)]);
				}
			}
			break;
		case 5:
			break;
		case 6:
			break;
		case 7:
		{
			// The lane list also holds big characters from other lanes, so a big ally one step
			// ahead can be chosen here.
			List<Chara> sameLane = CharaSkill.FindColTargets(chList, skillUseChara.side, skillUseChara.posY);
			list = new List<Chara>(1);
			int aheadPosX;
			// Side 0 counts forward as increasing posX and side 1 as decreasing, matching
			// getFrontPosX.
			if (skillUseChara.side == 0)
			{
				aheadPosX = skillUseChara.posX + 1;
			}
			else
			{
				aheadPosX = skillUseChara.posX - 1;
			}
			int count = sameLane.Count;
			Chara ahead = null;
			for (int k = 0; k < count; k++)
			{
				if (sameLane[k].posX == aheadPosX)
				{
					ahead = sameLane[k];
					break;
				}
			}
			if (ahead != null)
			{
				list.Add(ahead);
			}
			else
			{
				// With nobody directly ahead the skill falls back to the user itself.
				list.Add(skillUseChara);
			}
			break;
		}
		default:
			Debug.Log("Illegal skill!! Unknown targetType2=" + skillDetail.targetType2 + ", charaId=" + skillUseChara.cid + ", skillId=" + skillDetail.skillId);
			break;
		}
		return list;
	}
	
	private static List<Chara> getEnemyTargetList(List<Chara> chList, Chara skillUseChara, Chara.SkillDetail skillDetail)
	{
		List<Chara> list = null;
		switch (skillDetail.targetType2)
		{
		// Types 1 to 3 treat enemies alike: every living enemy, or one random pick restricted to
		// enemies whose isDamaged is true.
		case 1:
		case 2:
		case 3:
			if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				list = CharaSkill.FindAllTargets(chList, skillUseChara, false);
			}
			else
			{
				List<Chara> candidates = CharaSkill.FindAllTargets(chList, skillUseChara, false);
				if (candidates.Count > 0)
				{
					List<Chara> damaged = new List<Chara>(candidates.Count);
					foreach (Chara candidate in candidates)
					{
						if (candidate.isDamaged())
						{
							damaged.Add(candidate);
						}
					}
					// The pool is replaced by the damaged enemies, so when none is damaged no
					// target is chosen.
					candidates = damaged;
				}
				list = new List<Chara>(1);
				if (candidates.Count > 0)
				{
					list.Add(candidates[Singleton<AppCommon>.GetInstance().getRandomNumber(0, candidates.Count)]);
				}
			}
			break;
		case 4:
			if (skillDetail.targetType3 == Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				list = CharaSkill.FindRowTargetsBlock(chList, CharaSkill.getTargetSide(skillUseChara))[0];
			}
			else
			{
				list = new List<Chara>(1);
				// Single pick from the enemy front row (row 0).
				Chara chara = CharaSkill.FindRowTargetByRandom(chList, CharaSkill.getTargetSide(skillUseChara), 0);
				if (chara != null)
				{
					list.Add(chara);
				}
			}
			break;
		case 5:
		{
			List<List<Chara>> rows = CharaSkill.FindRowTargetsBlock(chList, CharaSkill.getTargetSide(skillUseChara));
			// Rows 0 and 1 are merged into the row 0 list, which FindRowTargetsBlock created for
			// this call; a non-ALL skill then keeps one random member.
			list = rows[0];
			list.AddRange(rows[1]);
			if (skillDetail.targetType3 != Chara.SkillDetail.TARGET_TYPE3_ALL)
			{
				List<Chara> candidates = list;
				list = new List<Chara>(1);
				if (candidates.Count > 0)
				{
					list.Add(candidates[Singleton<AppCommon>.GetInstance().getRandomNumber(0, candidates.Count)]);
				}
			}
			break;
		}
		case 6:
			// Enemies in the user's own lane (posY), plus any big enemy, ordered from the front
			// row back.
			list = CharaSkill.FindColTargets(chList, CharaSkill.getTargetSide(skillUseChara), skillUseChara.posY);
			break;
		default:
			Debug.Log("Illegal skill!! Unknown targetType2=" + skillDetail.targetType2 + ", charaId=" + skillUseChara.cid + ", skillId=" + skillDetail.skillId);
			break;
		}
		return list;
	}
	
	/// <summary>
	/// Matches living characters on the same side as chara whose posX is addPosX steps ahead, e.g.
	/// side 1 at posX 7 with addPosX 1 matches posX 6, and addPosX -1 matches posX 8. isHp does not
	/// affect the match.
	/// </summary>
	private static List<Chara> FindTargets(List<Chara> chList, Chara chara, int addPosX, bool isHp = false)
	{
		List<Chara> list = new List<Chara>();
		int step = (chara.side == 0) ? 1 : -1;
		foreach (Chara candidate in chList)
		{
			if (candidate.isAlive() && candidate.side == chara.side && candidate.posX == chara.posX + step * addPosX)
			{
				list.Add(candidate);
			}
		}
		return list;
	}
	
	private static Chara FindTargetByPriority(List<Chara> chList, Chara chara, int backRange = 0, int frontRange = 0, bool isHp = false)
	{
		List<Chara> list = new List<Chara>();
		Chara result = null;
		// Columns are gathered from frontRange down to backRange, so the column nearest the front
		// comes first in the list.
		for (int i = frontRange; i >= backRange; i--)
		{
			list.AddRange(CharaSkill.FindTargets(chList, chara, i, isHp));
		}
		if (list.Count > 0)
		{
			if (isHp)
			{
				float lowestRate = 1f;
				Chara mostHurt = null;
				for (int j = 0; j < list.Count; j++)
				{
					if (list[j].h != list[j].hm)
					{
						float rate = (float)list[j].h / (float)list[j].hm;
						if (rate < lowestRate)
						{
							lowestRate = rate;
							mostHurt = list[j];
						}
					}
				}
				result = mostHurt;
			}
			if (result == null)
			{
				// Reached when isHp is false or every candidate is at full HP; the random index is
				// bounded by the list's count.
				result = list[Singleton<AppCommon>.GetInstance().getRandomNumber(0, list.Count)];
			}
		}
		return result;
	}
	
	private static List<Chara> FindRowAllTargetsByPriority(List<Chara> chList, Chara chara, int backRange = 0, int frontRange = 0, bool isHp = false)
	{
		List<Chara> list = new List<Chara>();
		// Returns the first non-empty column scanning from frontRange back, or null when every
		// column in the range is empty.
		for (int i = frontRange; i >= backRange; i--)
		{
			list = CharaSkill.FindTargets(chList, chara, i, isHp);
			if (list != null && list.Count > 0)
			{
				return list;
			}
		}
		return null;
	}
	
	private static List<Chara> FindAllTargets(List<Chara> chList, Chara chara, int backRange = 0, int frontRange = 0, bool isHp = false)
	{
		List<Chara> list = new List<Chara>();
		for (int i = frontRange; i >= backRange; i--)
		{
			list.AddRange(CharaSkill.FindTargets(chList, chara, i, isHp));
		}
		return list;
	}
	
	private static List<Chara> FindAllTargets(List<Chara> chList, Chara chara, bool isOur)
	{
		List<Chara> list = new List<Chara>();
		foreach (Chara candidate in chList)
		{
			// isOur true keeps living characters on chara's side, the user included; false keeps
			// living characters on any other side.
			if (candidate.isAlive() && ((isOur && chara.side == candidate.side) || (!isOur && chara.side != candidate.side)))
			{
				list.Add(candidate);
			}
		}
		return list;
	}
	
	private static List<List<Chara>> FindRowTargetsBlock(List<Chara> chList, int side)
	{
		// Ten buckets indexed by distance from the side's front column, so callers can read rows 0
		// and 1 without checking the count.
		List<List<Chara>> list = new List<List<Chara>>(10);
		for (int i = 0; i < 10; i++)
		{
			list.Add(new List<Chara>());
		}
		int frontPosX = CharaSkill.getFrontPosX(chList, side);
		foreach (Chara chara in chList)
		{
			if (chara.isAlive() && chara.side == side)
			{
				// For side 0 the front is the largest posX, so front 4 puts posX 2 in row 2; for
				// side 1 the front is the smallest posX, so front 6 puts posX 8 in row 2. Living
				// characters must lie within 9 columns of the front to fit the buckets.
				int row = (chara.side != 0) ? (chara.posX - frontPosX) : (frontPosX - chara.posX);
				list[row].Add(chara);
			}
		}
		return list;
	}
	
	private static int getFrontPosX(List<Chara> chList, int side)
	{
		// Starts at 0 for side 0 and 10 for side 1, then moves to the furthest-forward living
		// character; a side with nobody alive returns the start value.
		int frontPosX = (side == 0) ? 0 : 10;
		foreach (Chara chara in chList)
		{
			if (chara.isAlive() && chara.side == side)
			{
				if (side == 0)
				{
					if (chara.posX > frontPosX)
					{
						frontPosX = chara.posX;
					}
				}
				else if (chara.posX < frontPosX)
				{
					frontPosX = chara.posX;
				}
			}
		}
		return frontPosX;
	}
	
	private static Chara FindRowTargetByRandom(List<Chara> chList, int side, int row)
	{
		List<List<Chara>> list = CharaSkill.FindRowTargetsBlock(chList, side);
		// Rows outside 0..9 yield null instead of an index error.
		if (list.Count - 1 < row || row < 0)
		{
			return null;
		}
		List<Chara> rowList = list[row];
		// The pick is uniform over the characters in the requested row.
		int randomNumber = Singleton<AppCommon>.GetInstance().getRandomNumber(0, rowList.Count);
		return rowList[randomNumber];
	}
	
	private static List<Chara> FindColTargets(List<Chara> chList, int side, int col)
	{
		List<Chara> list = new List<Chara>();
		List<List<Chara>> rows = CharaSkill.FindRowTargetsBlock(chList, side);
		foreach (List<Chara> row in rows)
		{
			foreach (Chara chara in row)
			{
				// A big character joins the column result whatever its posY, so it is hit from any
				// lane.
				if (chara.posY == col)
				{
					list.Add(chara);
				}
				else if (chara.isBig())
				{
					list.Add(chara);
				}
			}
		}
		return list;
	}
}
