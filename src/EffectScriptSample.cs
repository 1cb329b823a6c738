using UnityEngine;

// ==============================================================
// このエフェクトシェーダーのソースリソースバンドル作成時、
// ダミーとして組み込んでいるスクリプトです。
// 
// スクリプトを持っているプレハブからリソースバンドルを作る
// 仕組みが、Unityの仕様に存在し、三角のシェーダーエフェクトの
// ように、プレハブの中身は空っぽ、というケースでは、
// エフェクトコンテンツバンドル内で、種を作るのに苦労します。
// なのでダミーで持たせています。実際に動かしても何もしません。
// ==============================================================
public class EffectScriptSample : NcEffectBehaviour {
	// Use this for initialization
	void Awake () {
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void FixedUpdate() {
	}
	
	/// <summary>
	/// Every body here is empty, so attaching this component adds no behaviour at run time.
	/// </summary>
	public void LateUpdate () {
	}

	void OnDrawGizmos() {
	}
}
