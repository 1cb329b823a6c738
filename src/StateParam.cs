using UnityEngine;

public class StateParam {
	public enum GameState : int {
		READY, // 初期化中
		ACTIVE, // バトル前
		FINISH, // バトル後
		/// <summary>
		/// Last entry, so its value is the count of states before it (3).
		/// </summary>
		NUM,
	}
}
