using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// イベントハンドラー本体
/// ディスパッチ先のイベントを委譲するクラス
/// </summary>
public class EventHandler
{
	// イベントのキューを保持するリスト
	private Queue<Dictionary<string, object>> eventQueue = new Queue<Dictionary<string,object>>();
	
	/**
	 * パブリックメソッド
	 */
	/// <summary>
	/// キューにイベントを登録する
	/// </summary>
	/// <param name='eventData'>
	/// Event data.
	/// </param>
	public void SetEvent( Dictionary<string,object> eventData )
	{
		eventQueue.Enqueue( eventData );
	}

	/// <summary>
	/// キューからイベントを取得する
	/// </summary>
	/// <returns>
	/// The event.
	/// </returns>
	public Dictionary<string,object> GetEvent()
	{
		if (eventQueue.Count == 0)
		{
			// Null, not an exception, means the queue is empty; callers poll until they get null.
			return null;
		}
		
		return eventQueue.Dequeue();
	}

	// 初期化
	public void Reset()
	{
		eventQueue.Clear();
	}
}
