using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// イベント管理マネージャ
/// </summary>
public class EventHandlerManager
{
	private static EventHandlerManager instance = null;

	// ハンドラーを溜めておくDictionary
	private static Dictionary<string, EventHandler> handlers = new Dictionary<string, EventHandler>();
	
	/**
	 * パブリックメソッド
	 */
	/// <summary>
	/// 使用先でハンドラーが無い場合は生成を要求するためのファクトリ
	/// </summary>
	/// <returns>
	/// The factory.
	/// </returns>
	/// <param name='name'>
	/// Name.
	/// </param>
	public EventHandler factory( string name )
	{
		// ハンドラーがDictionary内に無い場合は生成する
		if (!handlers.ContainsKey(name))
		{
			// Unsynchronized; calls are assumed to come from the main thread only.
			handlers.Add(name, new EventHandler());
		}
		
		// 生成したハンドラーを返す
		return handlers[ name ];
	}
	
	/// <summary>
	/// イベントマネージャのシングルトンはこれを使用してください。
	/// </summary>
	/// <returns>
	/// The instance.
	/// </returns>
	public static EventHandlerManager GetInstance()
	{
		// Lazy singleton with no lock. The handler table is static, so even a second instance
		// would share it.
		if( instance == null )
		{
			instance = new EventHandlerManager();
		}
		
		return instance;
	}
}
