/*
 * Records one battle as an ordered list of actions plus summary tables, and turns them into a JSON
 * string. Each Set*Log call stores a one-key dictionary, keyed by an action-type constant, under
 * the next integer index in actionData. Attack logs also add their damage to a running total for
 * the attacker, kept for the left or the right side. Effect entries collected with
 * SetSkillEffectChara are attached to the next SetSkillLog call, so a skill's effects must be
 * recorded before the skill itself. GetBattleLogJson reflects everything recorded so far.
 */
using System.Collections;
using System.Collections.Generic;

public class BattleLog
{
	/// <summary>
	/// Each action entry's dictionary has exactly one of these keys, which tells a reader of
	/// "detail" which payload shape follows.
	/// </summary>
	private const string ACTION_TYPE_FORWARD = "40";
	private const string ACTION_TYPE_FORWARD_HALF = "50";
	private const string ACTION_TYPE_SKILL = "60";
	private const string ACTION_TYPE_ATTACK = "70";
	/// <summary>
	/// Key for the next action in actionData; only the Set*Log methods advance it, so keys never
	/// repeat.
	/// </summary>
	private int nextActionIndex;
	private IDictionary actionData = new Dictionary<int, IDictionary>();
	private string winnerSide = string.Empty;
	/// <summary>
	/// Pending effect entries for the skill that SetSkillLog will record next.
	/// </summary>
	private IList effectCharas = new List<IDictionary>();
	/// <summary>
	/// Damage totals per attacking chara id; written into "point_d" as left first, then right.
	/// </summary>
	private IDictionary<string, int> leftPointBase = new Dictionary<string, int>();
	private IDictionary<string, int> rightPointBase = new Dictionary<string, int>();
	private IDictionary<string, int> userHp = new Dictionary<string, int>();
	private IDictionary<string, int> enemyHp = new Dictionary<string, int>();
	/// <summary>
	/// Values are stored as the non-generic IDictionary so that SetUserAfterSp can write into them
	/// by key.
	/// </summary>
	private IDictionary<string, IDictionary> userAfter = new Dictionary<string, IDictionary>();

	public BattleLog()
	{
		// The first action is stored under key 5, the next under 6, and so on.
		this.nextActionIndex = 5;
		this.ResetSkillEffectChara();
	}

	public void SetAttackLog(string fromUserCharaId, string toUserCharaId, string damage, string damageCritical, string alive, bool sideFlag)
	{
		// sideFlag false adds to the left totals and true to the right ones; for example, two left
		// attacks by the same id for "120" and "30" leave a total of 150.
		IDictionary<string, int> pointBase = this.leftPointBase;
		if (sideFlag)
		{
			pointBase = this.rightPointBase;
		}
		if (pointBase.ContainsKey(fromUserCharaId))
		{
			// int.Parse throws on non-numeric damage, and because this runs before the entry is
			// stored, a failed call records nothing.
			pointBase[fromUserCharaId] += int.Parse(damage);
		}
		else
		{
			pointBase.Add(fromUserCharaId, int.Parse(damage));
		}
		// Payload order is attacker, target, damage, critical flag, alive flag.
		IList<string> list = new List<string>();
		list.Add(fromUserCharaId);
		list.Add(toUserCharaId);
		list.Add(damage);
		list.Add(damageCritical);
		list.Add(alive);
		IDictionary action = new Dictionary<string, IList>();
		action.Add(ACTION_TYPE_ATTACK, list);
		this.actionData.Add(this.nextActionIndex, action);
		this.nextActionIndex++;
	}

	public void SetMoveLog(string leftMove, string rightMove)
	{
		IList<string> list = new List<string>();
		list.Add(leftMove);
		list.Add(rightMove);
		IDictionary dictionary = new Dictionary<string, IList>();
		dictionary.Add(ACTION_TYPE_FORWARD, list);
		this.actionData.Add(this.nextActionIndex, dictionary);
		this.nextActionIndex++;
	}

	public void SetHalfMoveLog(string leftMove, string rightMove)
	{
		IList<string> list = new List<string>();
		list.Add(leftMove);
		list.Add(rightMove);
		IDictionary dictionary = new Dictionary<string, IList>();
		dictionary.Add(ACTION_TYPE_FORWARD_HALF, list);
		this.actionData.Add(this.nextActionIndex, dictionary);
		this.nextActionIndex++;
	}

	public void SetSkillLog(string userCharaId, string skillType, string skillLevel)
	{
		IDictionary skill = new Dictionary<string, object>();
		skill.Add("ucId", userCharaId);
		skill.Add("t", skillType);
		skill.Add("lv", skillLevel);
		// Stores the current list object itself; the reset at the end gives later effects a new
		// list, so this entry keeps only the effects gathered so far.
		skill.Add("ef", this.effectCharas);
		IDictionary action = new Dictionary<string, IDictionary>();
		action.Add(ACTION_TYPE_SKILL, skill);
		this.actionData.Add(this.nextActionIndex, action);
		this.nextActionIndex++;
		this.ResetSkillEffectChara();
	}

	public void ResetSkillEffectChara()
	{
		this.effectCharas = new List<IDictionary>();
	}

	public void SetSkillEffectChara(string userCharaId, string paramType, string param, string turn)
	{
		IDictionary dictionary = new Dictionary<string, string>();
		dictionary.Add("ucId", userCharaId);
		dictionary.Add("at", paramType);
		dictionary.Add("am", param);
		dictionary.Add("tn", turn);
		this.effectCharas.Add(dictionary);
	}

	public void SetUserHp(string ucId, int restHp)
	{
		// Dictionary.Add throws if the same id is recorded twice; the same holds for
		// SetLastEnemyHp.
		this.userHp.Add(ucId, restHp);
	}

	public void SetLastEnemyHp(string enemyId, int restHp)
	{
		this.enemyHp.Add(enemyId, restHp);
	}

	public void SetUserAfterSp(string userCharaId, int skch)
	{
		if (!this.userAfter.ContainsKey(userCharaId))
		{
			this.userAfter.Add(userCharaId, new Dictionary<string, int>());
		}
		// Creates the per-chara entry on first use; later calls overwrite "sp".
		this.userAfter[userCharaId]["sp"] = skch;
	}

	public void SetWinnerSide(string winnerSide)
	{
		this.winnerSide = winnerSide;
	}

	public string GetBattleLogJson()
	{
		IList list = new List<IDictionary>();
		list.Add(this.leftPointBase);
		list.Add(this.rightPointBase);
		IDictionary dictionary = new Dictionary<string, object>();
		dictionary.Add("winnerSide", this.winnerSide);
		dictionary.Add("detail", this.actionData);
		dictionary.Add("point_d", list);
		dictionary.Add("userHp", this.userHp);
		dictionary.Add("enemyHp", this.enemyHp);
		dictionary.Add("userAfter", this.userAfter);
		// The two point tables go into a list so that "point_d" serializes as a two-element array.
		return MiniJSON.Json.Serialize(dictionary);
	}
}
