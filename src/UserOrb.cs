/*
 * Serializable record of an orb the user holds: its ID, count and evolution stage, through
 * unchecked properties.
 */
using System;

// ユーザのオーブ
[Serializable]
public class UserOrb {
	// オーブID
	private int wid;
	
	// 個数
	private int num;

	// 進化段階
	private int level;

	public int Wid {
		get { return wid; }
		set { wid = value; }
	}

	public int Num {
		get { return num; }
		set { num = value; }
	}

	public int Level {
		get { return level; }
		set { level = value; }
	}
}
