/*
 * Drives an animated mastery progress bar and places event badges along it. Init records the bar's
 * starting width and the point object's starting x; OnUpdate then maps an animation value from 0
 * to 1 onto bar width, point position and a mastery score from 0 to 100. SetEvent creates badges
 * at the bar position of a given mastery and keeps them in eventObjects until Reset destroys them.
 * CalcMastery and CalcNowValue convert between the two scales.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ProgressManager : Singleton<ProgressManager>
{
	// プログレスバーの開始位置
	private const float START_POSITION = 14f;
	// プログレスバーの占める長さ
	private const float BAR_LENGTH = 73.5f;
	// プログレスバーに設置されているクエスト内のイベント画像の調整
	private const float EVENT_IMG_ADJUSTMENT_VALUE = 0f;


	// アニメーションするプログレスバーの母体
	public GameObject masteryObj;
	// アニメーションするプログレスバーの母体に設置されている四角コリジョン
	public GameObject pointObj;
	public Camera uiCamera;

	// 保持しているマスタリ
	private double mastery;
	// プログレスバーの母体の初期幅
	private float startWidth;
	// プログレスバーの始点初期位置
	private float startPos;

	// プログレスバー上に設置されているイベントオブジェクト
	private List<GameObject> eventObjects = new List<GameObject>();


	// Use this for initialization
	void Start()
	{

	}
	
	// Update is called once per frame
	void Update()
	{

	}


	#region Action
	/// <summary>
	/// 初期化
	/// </summary>
	/// <returns></returns>
	public ProgressManager Init()
	{
		// プログレスバーの母体の初期幅を保持
		OrthographicTransform target = masteryObj.GetComponent<OrthographicTransform>();
		// The zero check keeps the first recorded width across repeated Init calls, so a bar
		// already grown is not taken as the baseline; a true starting width of 0 would be read
		// again on each call.
		if (this.startWidth == 0f)
		{
			this.startWidth = target.width;
		}

		// プログレスバーの始点の矩形コリジョンの初期位置
		OrthographicTransform pointOrt = this.pointObj.GetComponent<OrthographicTransform>();
		if (startPos == 0f)
		{
			this.startPos = pointOrt.posX;
		}
		return this;
	}

	public void SetEvent(double mastery, string eventType)
	{
		// イベントの種類でPrefabのパスを決める
		string resName = string.Empty;
		string spriteName = string.Empty;
		// Only "b" and "mg" place a badge; any other type returns with nothing created.
		switch (eventType)
		{
			case "b": // : バトル
				resName = "Models/EVT_battle";
				spriteName = "EnemyBadge";
				break;
			case "mg": // ミニゲーム
				resName = "Models/EVT_minigame";
				spriteName = "MiniGBadge";
				break;
			default:
				return;
		}

		// A mastery at or above Const.QUEST_MAX_MASTERY places no badge.
		if (mastery < Const.QUEST_MAX_MASTERY)
		{
			// 進歩状況
			GameObject eventObj = (GameObject)Instantiate(Resources.Load(resName) as GameObject);
			eventObj.transform.parent = this.gameObject.transform;

			// Sprite の位置を調整する
			OrthographicTransform eventOrt = eventObj.GetComponent<OrthographicTransform>();
			eventOrt.m_camera = uiCamera;

			// カメラの座標が取れていないので、直値を入れている
			eventOrt.posX = (START_POSITION + BAR_LENGTH * this.CalcNowValue(mastery));

			// 同じPrefabから種類を画像を決める
			exSprite sprite = eventObj.GetComponent<exSprite>();
			exAtlas atlas = sprite.atlas;
			sprite.SetSprite(atlas, atlas.GetIndexByName(spriteName), false);
			this.eventObjects.Add(eventObj);
		}
	}

	/// <summary>
	/// アニメーション中に変化する bar の update
	/// </summary>
	/// <param name="nowValue"></param>
	public double OnUpdate(float nowValue)
	{
		OrthographicTransform target = this.masteryObj.GetComponent<OrthographicTransform>();
		// The width and the point move by the same amount, so the point stays at the bar's end;
		// e.g. nowValue 0.5 adds 36.75 to both.
		target.width = startWidth + (BAR_LENGTH * nowValue);
		this.mastery = this.CalcMastery(nowValue);
		OrthographicTransform pointOrt = this.pointObj.GetComponent<OrthographicTransform>();
		pointOrt.posX = startPos + (BAR_LENGTH * nowValue);
		return this.mastery;
	}

	/// <summary>
	/// アニメーションで変化する値を元に、マスタリを求める
	/// </summary>
	/// <param name="nowValue">Nowvalue.</param>
	public double CalcMastery(float nowValue)
	{
		// Ceiling rounds up, so 0.421 gives 42.1 and then 43, while 0 stays 0.
		return Math.Ceiling(100 * nowValue);
	}

	/// <summary>
	/// マスタリと nowValue が一致しているので
	/// マスタリから nowValue を返す関数
	/// </summary>
	/// <returns>The now value.</returns>
	public float CalcNowValue(double mastery)
	{
		// This is the inverse without rounding, e.g. 43 gives 0.43.
		return (float)(mastery / 100);
	}

	public double GetMastery()
	{
		return this.mastery;
	}

	public void Reset()
	{
		// Only badges are removed; the bar width, point position and stored mastery stay as they
		// are.
		for (int i = 0; i < this.eventObjects.Count; i++)
		{
			Destroy(this.eventObjects[i]);
		}
		this.eventObjects.Clear();
	}
	#endregion
}
