/*
 * Serializable status of the user: a hash, gold, sapphire money, guaranteed reward drops and the
 * current quest ID. The properties are plain get and set pairs with no validation.
 */
using System;

// ユーザのステータス
[Serializable]
public class UserStatus {
	// ハッシュ
	private string hash;

	// 所持ゴールド
	private int gold;

	// 所持マネー(サファイア)
	private int money;

	// 確定報酬ドロップキャラID
	private int dropCharaId;

	// 確定報酬ドロップキャラ等級
	private int dropCharaEv;
	
	// 確定報酬ドロップアイテムID
	private int dropItemId;

	// 確定報酬ドロップ率
	private int dropTreasurePr;

	// 確定報酬所持ゴールド
	private int dropGold;

	// 現在のクエストID
	private int nowQuestId;

	/// <summary>
	/// The hash is stored as given; nothing here computes or checks it.
	/// </summary>
	public string Hash {
		get { return hash; }
		set { hash = value; }
	}

	public int Gold {
		get { return gold; }
		set { gold = value; }
	}

	public int Money {
		get { return money; }
		set { money = value; }
	}

	public int DropCharaId {
		get { return dropCharaId; }
		set { dropCharaId = value; }
	}

	public int DropCharaEv {
		get { return dropCharaEv; }
		set { dropCharaEv = value; }
	}

	public int DropItemId {
		get { return dropItemId; }
		set { dropItemId = value; }
	}

	/// <summary>
	/// The drop rate is stored as an int, as set by the caller.
	/// </summary>
	public int DropTreasurePr {
		get { return dropTreasurePr; }
		set { dropTreasurePr = value; }
	}

	public int NowQuestId {
		get { return nowQuestId; }
		set { nowQuestId = value; }
	}
}
