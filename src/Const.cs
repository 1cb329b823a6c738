/*
 * Holds app-wide constants: frame rate, server timeout, base window width, mastery cap, short
 * codes for event and reward types, image URL templates and minigame defeat damage. The event and
 * reward code sets reuse the strings m, i and c, so a bare code does not tell which set it came
 * from. Each URL template takes its base path as {0} with no separator after it, so that path must
 * end in a slash.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// MINIGAME_DEFEAT_DAMAGE maps keys 0 to 6 to 5, 5, 10, 10, 15, 15, 20, and reading any other key
/// with the indexer throws KeyNotFoundException. Example: string.Format(IMG_URL_TEMPLATE_ITEM_BIG,
/// base, 42) yields base followed by img/item/big/all/42.png.
/// </summary>
public class Const
{
	// アプリで利用するFPS
	public const int APP_FPS = 30;

	// サーバとの接続がタイムアウトするまでの時間
	public const float SERVER_TIMEOUT_TIME = 10f;
	
	// ウィンドウの基準横幅
	public const float BASE_WINDOW_WIDTH = 640f;

	// クエスト習得レベル上限
	public const int QUEST_MAX_MASTERY = 100;

	// イベント系
	// ====================================================
	// バトル
	public const string EVENT_TYPE_BATTLE = "b";

	// ミニゲーム
	public const string EVENT_TYPE_MINIGAME = "mg";

	// お金
	public const string EVENT_TYPE_MONEY = "m";
	
	// アイテム
	public const string EVENT_TYPE_ITEM = "i";
	
	// カード
	public const string EVENT_TYPE_CARD = "c";

	// ====================================================

	// 報酬イベント系定数
	// お金
	public const string INCENTIVE_TYPE_MONEY = "m";
	
	// アイテム
	public const string INCENTIVE_TYPE_ITEM = "i";
	
	// カード
	public const string INCENTIVE_TYPE_CARD = "c";
	
	// 宝箱
	public const string INCENTIVE_TYPE_TREASURE = "t";

	// HP減少
	public const string INCENTIVE_TYPE_HP = "hp";

	// ゲーム中に使用する画像URL群
	// マップ背景(1:フォルダ名、2:workShopId、3:questId、4:x100タイル)
	public const string IMG_URL_TEMPLATE_FIELD_BG = "{0}img/quest/field/{1}/{2}/bg{3}.png";
	// バトル背景(1:フォルダ名、2:workShopId、3:questId、4:画像種)
	public const string IMG_URL_TEMPLATE_FIELD_BATTLE = "{0}img/quest/field/{1}/{2}/bt{3}.jpg";
	// キャラ顔画像サムネ(1:workShopId、2:リソースId)
	public const string IMG_URL_TEMPLATE_CHARA_SMALL = "{0}img/chara/small/{1}/{2}.jpg";
	// キャラ顔画像大(1:workShopId、2:リソースId)
	public const string IMG_URL_TEMPLATE_CHARA_BIG = "{0}img/chara/big/{1}/{2}.jpg";
	// キャラ立ち絵(1:workShopId、2:リソースId)
	public const string IMG_URL_TEMPLATE_CHARA_BATTLE = "{0}img/chara/battle/{1}/{2}.png";
	// 所持金（Exchange画面金額部分背景）
	public const string IMG_URL_TEMPLATE_MONEY_BIG = "{0}img/common/item/big/coin.png";
	// アイテム大(1:アイテムID)
	public const string IMG_URL_TEMPLATE_ITEM_BIG = "{0}img/item/big/all/{1}.png";
	// 宝箱大(1:workShopId、2:relationId)
	public const string IMG_URL_TEMPLATE_TREASURE_BIG = "{0}img/treasure/big/{1}/{2}.png";


	// ダメージ系 ===================================================
	// ミニゲームの敗北ダメージ
	public static readonly Dictionary<int,int> MINIGAME_DEFEAT_DAMAGE = new Dictionary<int, int>() { 
		{0,5},{1,5} ,{2,10} ,{3,10} ,{4,15} ,{5,15} ,{6,20} 
	};

	// ====================================================
}
