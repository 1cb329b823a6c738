/*
 * Shows four counters as exSpriteFont text and keeps their values in a dictionary keyed by each
 * font's GameObject name, so fonts on objects with the same name share one value. Init must run
 * before Set or Add because it creates the dictionary, and it resets every counter to 0.
 */
using UnityEngine;
using System.Collections.Generic;

// ユーザのゲームステータスを管理するスクリプト
public class UserStatusManager : Singleton<UserStatusManager> {
	private const string TEMPLATE_NUM_DISP = "{0}";			// ステータス数値描画テンプレート
	private const float DEFAULT_TEXT_SIZE = 0.6f;			// デフォルトの数値描画サイズ

	public exSpriteFont moneyText;                          // 所持金表示(分)
	public exSpriteFont cardText;                           // カード表示(枚)
	public exSpriteFont itemText;							// アイテム表示(分)
	public exSpriteFont treasureText;                       // 宝表示(分)
	Dictionary<string, int> nums;							// 所持金、カード、アイテム、宝の数を保持

	// 初期化
	void Start () {}
	void Update () {}

	// インスタンス変数の初期化
	public UserStatusManager Init()
	{
		this.nums = new Dictionary<string, int>();

		this.Set(this.moneyText, 0).Set(this.cardText, 0).Set(this.itemText, 0).Set(this.treasureText, 0);
		return this;
	}
	
	// 数値を更新する
	public UserStatusManager Set(exSpriteFont font, int num)
	{
		font.text = string.Format(TEMPLATE_NUM_DISP, num.ToString());

		// 結果をセット
		string name = font.gameObject.name;
		if (nums.ContainsKey(name))
		{
			nums[name] = num;
		}else
		{
			nums.Add(name, num);
		}

		return this;
	}

	public void Add(exSpriteFont font, int addNum, System.Action callback)
	{
		// The new total is written when the tween starts, so with a stored 3 and addNum 2 the text
		// shows 5 while it grows from 0.6 to 0.72 over 0.4 seconds, then it returns to 0.6 before
		// callback runs.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from"			, 1f,
			"to"			, 1.2f,
			"time"			, 0.4f, 
			"easetype"		, iTween.EaseType.linear,
			"onstart"		, (System.Action)(() => {
				// 最終入力数はここで更新しとく
				this.Set(font, nums[font.gameObject.name] + addNum);
			}),
			"onupdate"		, (System.Action<float>)((nowValue) => {
				// 拡大
				font.scale = new Vector2(UserStatusManager.DEFAULT_TEXT_SIZE * nowValue, UserStatusManager.DEFAULT_TEXT_SIZE * nowValue);
			}),
			"oncomplete"	, (System.Action)(() => {
				// 拡大終わったらデフォルトサイズに戻してコールバック
				font.scale = new Vector2(DEFAULT_TEXT_SIZE, DEFAULT_TEXT_SIZE);
				callback();
			})
		)
		);
	}

}
