/*
 * Serializable record of one user character: its ID, evolution stage, level, current and maximum
 * HP, current and maximum skill points, and three skill names. Each private field is exposed
 * through a plain get and set property.
 */
using System;

// ユーザのキャラクター
[Serializable]
public class UserChara {
	// キャラID
	private int charaId;

	// 進化段階
	private int evol;

	// 現在のレベル
	private int level;

	// 現在のHP
	private float hp;

	// 最大HP
	private float maxHp;

	// スキルポイント
	private float skillPoint;

	// 最大スキルポイント
	private float maxSkillPoint;

	// スキル名1
	private string skillName1;

	// スキル名2
	private string skillName2;

	// スキル名3
	private string skillName3;

	public int CharaId {
		get { return charaId; }
		set { charaId = value; }
	}

	public int Evol {
		get { return evol; }
		set { evol = value; }
	}

	public int Level {
		get { return level; }
		set { level = value; }
	}

	/// <summary>
	/// No clamping is done, so Hp can be set above MaxHp or below zero.
	/// </summary>
	public float Hp {
		get { return hp; }
		set { hp = value; }
	}
	
	public float MaxHp {
		get { return maxHp; }
		set { maxHp = value; }
	}

	/// <summary>
	/// As with HP, SkillPoint is not checked against MaxSkillPoint.
	/// </summary>
	public float SkillPoint {
		get { return this.skillPoint; }
		set { skillPoint = value; }
	}

	public float MaxSkillPoint {
		get { return this.maxSkillPoint; }
		set { maxSkillPoint = value; }
	}

	public string SkillName1 {
		get { return this.skillName1; }
		set { skillName1 = value; }
	}

	public string SkillName2 {
		get { return this.skillName2; }
		set { skillName2 = value; }
	}

	public string SkillName3 {
		get { return this.skillName3; }
		set { skillName3 = value; }
	}
}
