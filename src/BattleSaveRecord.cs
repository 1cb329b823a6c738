/*
 * Records battle actions by turn and flattens them into nested dictionaries for saving. SetSkill
 * appends a record that stores the skill id as a string. ToDictionary maps each record to a
 * cId/actionType/actionValue dictionary, keyed by turn.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BattleSaveRecord
{
	public enum ActionType
	{
		Skill = 1,
	}

	List<RecordSet> records = new List<RecordSet>();

	public BattleSaveRecord()
	{
	}

	public void SetSkill(int turn, string cId, int skillId)
	{
		RecordSet record = new RecordSet(turn, cId, ActionType.Skill, skillId.ToString());
		this.records.Add(record);
	}

	public Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();

		int recordCount = this.records.Count;
		for(var i=0; i<recordCount; i++) {
			Dictionary<string, object> info = new Dictionary<string, object>();
			info["cId"] = this.records[i].cId;
			info["actionType"] = (int)this.records[i].actionType;
			info["actionValue"] = this.records[i].actionValue;

			// Turn numbers are the keys, so a later record for the same turn replaces an earlier
			// one: two SetSkill calls on turn 3 leave only the second.
			dic[this.records[i].turn.ToString()] = info;
		}

		return dic;
	}

	class RecordSet
	{
		public int turn;
		public string cId;
		public ActionType actionType;
		public string actionValue;

		public RecordSet(int turn, string cId, ActionType actionType, string actionValue)
		{
			this.turn = turn;
			this.cId = cId;
			this.actionType = actionType;
			this.actionValue = actionValue;
		}
	}
}
