/*
 * Pairs a character id with a skill id for one skill use.
 */
using UnityEngine;

public class SkillOrder
{
	public string charaId;
	public int skillId;

	public SkillOrder(string charaId, int skillId)
	{
		this.charaId = charaId;
		this.skillId = skillId;
	}
	
}
