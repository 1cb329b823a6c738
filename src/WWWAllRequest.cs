/*
 * Declares constants for a quest's end state in server exchanges and for the device back button,
 * plus callback types for responses, progress and index changes.
 */
using UnityEngine;
/****************************************
 * サーバ通信時の、クエストの終了状態を表す定数
 */
public enum ServerRequestStatus
{
	QUEST_FINISH,//当クエスト完了
	RETIRE,//全クエストを終了して帰宅
	CONTINUE,//まだチャレンジ可能
	RETUREN_HOME//帰宅する
}

// 端末の戻るボタンの挙動
public enum BackActionStatus
{
	CONTINUE,//何もしない
	PAUSE//ポーズ画面を開く
}

/// <summary>
/// Typed variant that carries a value of T instead of the raw response bytes.
/// </summary>
public delegate void WWWJSONResponce<T > ( WWW www, T data );
public delegate void WWWResponce ( WWW www, byte[] responce );
public delegate void WWWProgressChanged ( float progress );

public delegate void WWWRequestIndexChanged ( int index );
