/*
 * Bobs the object up and down along local Y every frame, between positionInitY minus positionSpanY
 * and positionInitY.
 */
using UnityEngine;

/// <summary>
/// 矢印エフェクト
/// </summary>
public class ArrowEffect : MonoBehaviour
{
	public float positionInitY = 115.0f;
	public float positionSpanY = 25.0f;

	private void Start()
	{
	}

	/// <summary>
	/// The phase runs from 0 to 1 every 0.7 s, so sinValue goes 1, then 0, then 1; with the
	/// defaults, Y goes 90, then 115, then 90.
	/// </summary>
	private void Update()
	{
		// 動きのスピード
		const float SPEED = 0.7f;

		// サイン値を取得
		float sinValue = 1 - Mathf.Sin(Time.time % SPEED / SPEED * Mathf.PI);// サイン計算

		Debug.Log(sinValue);
		Debug.Log(positionInitY - sinValue * positionSpanY);

		// Y方向に揺らす
		transform.localPosition = new Vector3(transform.localPosition.x, positionInitY - sinValue * positionSpanY, transform.localPosition.z);
	}
}
