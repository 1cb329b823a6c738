/*
 * Caches GetComponent results per GameObject and component type, so each pair is looked up once
 * and the stored result is returned after that.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// コンポーネントキャッシュ機能<br />
/// </summary>
/// <description>
/// コンポーネントキャッシュ機能<br />
/// 同じGameObjectに対して何度もGetComponentしない事で動作速度向上。<br />
/// </description>
public class ComponentCache {
	private Dictionary<string, object> compoDict = new Dictionary< string, object>();

	public T getComponent<T>(GameObject g) where T : MonoBehaviour {
		int id = g.GetInstanceID();
		string typeName = typeof(T).Name;
		
		// インスタンスIDとタイプ名で検索用のキーを作成
		string key = id + typeName;
		if(!compoDict.ContainsKey(key)) {
			compoDict[key] = g.GetComponent< T >();
		}
		
		return (T) compoDict[key];
	}

}
