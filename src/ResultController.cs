/*
 * Drives the result scene. Start takes result JSON from the SceneManager's QuestData, or parses
 * testJson when there is none, and wraps it in ResultData. It shows the quest layer when the
 * result type is 1 and the battle layer otherwise, after placing the camera and scaling that layer
 * to the screen. Update polls input through CheckTouch, which turns a press and a release on the
 * same named object into an OnClick. OnClick dispatches by object name to skipping, closing
 * level-up popups or finishing the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class ResultController : MonoBehaviour
{
	public GameObject QuestResultLayer;
	public GameObject BattleResultLayer;

	private SceneManager sceneManager;
	private QuestData questData;

	public float BASE_WINDOW_WIDTH = 640;

	public Camera GUICamera;
	public LayerMask GUILayerMask;

	protected Vector3 mBeginInputPosition;
	protected Vector3 mPrevInputPosition;

	protected string mBeginInputButton;
	protected GameObject mPressedButton;

	// ファイル生成待ち
	private string testJson = @"{""ver"":""0.1"",""returnCode"":""OK"",""result"":{""type"":1,""ret"":1,""k"":""3afb61dee6c1bc47d7682194c4d1b6ff9999bd21"",""money"":2321,""gold"":3,""useGold"":3,""treasures"":[{""type"":""i"",""id"":60,""num"":2},{""type"":""g"",""num"":2} ,{""type"":""c"",""ev"":1,""id"":1000001,""num"":1},{""type"":""c"",""ev"":1,""id"":1000001,""num"":1},{""type"":""c"",""ev"":1,""id"":1000002,""num"":1},{""type"":""t"",""aId"":1,""no"":1},{""type"":""fp"",""num"":50}],""sp"":{""1"":50,""2"":40,""3"":30,""4"":40,""5"":100},""eventCount"":{""b"":3,""m"":1,""t"":1},""replayData"":{""winnerSide"":0},""sendResult"":{""exp"":100,""beforeExp"":{""lv"":5,""exp"":14,""upExp"":38,""ap"":1,""bp"":2},""afterExp"":{""lv"":7,""exp"":20,""upExp"":48,""ap"":2,""bp"":5},""beforeMoney"":2700,""afterMoney"":5021,""clearIncentives"":[{""type"":""i"",""id"":102,""num"":1,""rate"":100},{""type"":""g"",""num"":1}],""questData"":{""stageTitle"":""afterMoney"",""questTitle"":""afterMoney"",""wId"":2},""charas"":[{""id"":  1000001,""ev"":1,""beforeLv"":9,""afterLv"":10,""beforeExp"":9,""afterExp"":10},{""id"":  1000001,""ev"":1,""beforeLv"":9,""afterLv"":10,""beforeExp"":9,""afterExp"":10},{""id"":  1000001,""ev"":1,""beforeLv"":9,""afterLv"":10,""beforeExp"":9,""afterExp"":10},{""id"":  1000001,""ev"":1,""beforeLv"":9,""afterLv"":10,""beforeExp"":9,""afterExp"":10},{""id"":  1000001,""ev"":1,""beforeLv"":9,""afterLv"":10,""beforeExp"":9,""afterExp"":10},{""id"":  1000001,""ev"":1,""beforeLv"":10,""afterLv"":10,""beforeExp"":9,""afterExp"":10}]}}}";

	private static Vector3 mPressedScale = new Vector3(1.1f, 1.1f, 1.0f);

	private enum ResultType
	{
		Quest = 1,
		Battle = 2,
	};

	/// <summary>
	/// Set by Start from the result type; OnClick uses it to choose which level-up popup to close.
	/// </summary>
	private ResultType resultType;

	/// <summary>
	/// 初期化処理
	/// </summary>
	private void Start()
	{
		// Applies SystemSetting.TimeScale to Unity's global time scale, which also scales
		// coroutine waits such as WaitForSeconds.
		Time.timeScale = SystemSetting.TimeScale;

		GameObject sceneManagerObject = GameObject.Find("SceneManager");
		if (sceneManagerObject != null) {
			sceneManager = sceneManagerObject.GetComponent<SceneManager>();
			questData = sceneManager.QuestData;
		}

		Dictionary<string, object> jsonData;

		// When no SceneManager is found, or it holds no QuestData, the built-in testJson is parsed
		// instead; its result type of 1 leads to the quest result.
		if (questData != null)
		{
			jsonData = questData.ResultData;
		}
		else
		{
			jsonData = Json.Deserialize(testJson) as Dictionary<string, object>;
		}

		// リザルドデータをセット
		ResultData resultData = new ResultData();
		resultData.initialize(jsonData);

		// The order is the component's Init, then camera and layout, then open with the data.
		if (resultData.getResultType() == 1)
		{
			// クエストリザルト
			QuestResult questResult = QuestResultLayer.GetComponent<QuestResult>().Init();
			initQuestResult();
			questResult.open(resultData);
			resultType = ResultType.Quest;
		}
		else
		{
			// 戦闘リザルト
			BattleResult battleResult = BattleResultLayer.GetComponent<BattleResult>().Init();
			initBattleResult();
			battleResult.open(resultData);
			resultType = ResultType.Battle;
		}
	}

	/// <summary>
	/// クエストリザルト初期化処理
	/// </summary>
	private void initQuestResult()
	{
		// An orthographic size of half the screen height, with the camera centred on the screen,
		// maps one world unit to one pixel with the origin at the bottom-left. For an
		// 1136-pixel-tall screen the size and the camera y are both 568, so the view shows y from
		// 0 to 1136.
		Camera.main.orthographicSize = Screen.height / 2;
		Camera.main.transform.localPosition = new Vector3(Screen.width / 2, Screen.height / 2, -500);

		adjustExScaleFromSprite(QuestResultLayer);
		setExLeftMiddle(QuestResultLayer);

		// The other layer is switched off so that only one result layer stays active.
		BattleResultLayer.SetActive(false);
	}

	/// <summary>
	/// 戦闘リザルト初期化処理
	/// </summary>
	private void initBattleResult()
	{
		Camera.main.orthographicSize = Screen.height / 2;
		// The camera sits 10% higher than in the quest view: with a half-height of 568 its y is
		// 624.8, so the view spans 56.8 to 1192.8. Screen.height / 2 is integer division before
		// the float multiply.
		Camera.main.transform.localPosition = new Vector3(Screen.width / 2, Screen.height / 2 * 1.1f, -500);

		adjustExScaleFromSprite(BattleResultLayer);
		setExLeftMiddle(BattleResultLayer);

		QuestResultLayer.SetActive(false);
	}

	/// <summary>
	/// フレーム更新ごとの処理
	/// </summary>
	private void Update()
	{
		CheckTouch();
	}

	/// <summary>
	/// Spriteの大きさに比例してスケーリングする関数
	/// </summary>
	/// <param name="obj">Object.</param>
	private void adjustExScaleFromSprite(GameObject obj)
	{
		// Scales against a 640-wide design: a 1080-wide screen gives 1080 / 640 = 1.6875.
		float scale = (1.0f / BASE_WINDOW_WIDTH) * Screen.width;

		obj.transform.localScale = new Vector3(scale, scale, 1);
	}
	/// <summary>
	/// Widthに比例してスケーリングする関数
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="width">Width.</param>
	private void setExScaleFromWidth(GameObject obj, float width)
	{
		exSprite sprite = obj.GetComponent<exSprite>();

		float scale = width / (sprite.width * obj.transform.localScale.x) * Screen.width / BASE_WINDOW_WIDTH;

		obj.transform.localScale = new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// Heightに比例してスケーリングする関数
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="height">Height.</param>
	private void setExScaleFromHeight(GameObject obj, float height)
	{
		exSprite sprite = obj.GetComponent<exSprite>();
		
		float baseHeight = height * Screen.width / BASE_WINDOW_WIDTH;
		float scale = baseHeight / sprite.height;
		
		obj.transform.localScale = new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// 指定したheightにスケーリングする関数
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="baseHeight">Base height.</param>
	/// <param name="height">Height.</param>
	private void setExScaleFromHeight(GameObject obj, float baseHeight, float height)
	{
		float widthHeight = height * Screen.width / BASE_WINDOW_WIDTH;
		float scale = widthHeight / baseHeight;
		
		obj.transform.localScale = new Vector3(scale, scale, 1);
	}

	/// <summary>
	/// 左上を基準に配置する関数
	/// </summary>
	/// <param name="obj">Object.</param>
	private void setExLeftTop(GameObject obj)
	{
		exSprite sprite = obj.GetComponent<exSprite>();
		Vector3 pos = obj.transform.position;
		
		pos.x = 0;
		pos.y = Screen.height - (sprite.height * obj.transform.localScale.y);

		obj.transform.localPosition = pos;
	}

	/// <summary>
	/// 左中央を基準に配置する関数
	/// </summary>
	/// <param name="obj">Object.</param>
	private void setExLeftMiddle(GameObject obj)
	{
		exSprite sprite = obj.GetComponent<exSprite>();
		Vector3 pos = obj.transform.position;
		
		pos.x = 0;
		// Centres the layer vertically by its scaled height: a screen height of 1920 and a sprite
		// height of 960 at scale 1.6875 give (1920 − 1620) / 2 = 150.
		pos.y = (Screen.height - (sprite.height * obj.transform.localScale.y)) / 2;

		obj.transform.localPosition = pos;
	}

	/// <summary>
	/// x,yを左上から降る位置で配置する関数
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	private void setExPositionFromTop(GameObject obj, float x, float y)
	{
		Vector3 pos = obj.transform.position;
		
		pos.x = (Screen.width / BASE_WINDOW_WIDTH) * x;
		pos.y = Screen.height - y * Screen.width / BASE_WINDOW_WIDTH;
		
		obj.transform.localPosition = pos;
	}

	/// <summary>
	/// 画面の高さを取得する関数
	/// </summary>
	/// <returns>The screen height.</returns>
	private float getExScreenHeight()
	{
		return BASE_WINDOW_WIDTH * Screen.height / Screen.width;
	}

	/// <summary>
	/// 横幅取得
	/// </summary>
	/// <returns>The ex width.</returns>
	/// <param name="obj">Object.</param>
	private float getExWidth(GameObject obj)
	{
		return obj.GetComponent<exSprite>().width * obj.transform.localScale.x;
	}

	/// <summary>
	/// 高さ取得
	/// </summary>
	/// <returns>The ex height.</returns>
	/// <param name="obj">Object.</param>
	private float getExHeight(GameObject obj)
	{
		return obj.GetComponent<exSprite>().height * obj.transform.localScale.y * BASE_WINDOW_WIDTH / Screen.width;
	}

	/// <summary>
	/// ボタンが押された時の処理
	/// </summary>
	/// <param name="target">Target.</param>
	protected void OnTouch(GameObject target)
	{
	}

	/// <summary>
	/// ボタンがクリックされた時の処理
	/// </summary>
	/// <param name="target">Target.</param>
	protected void OnClick(GameObject target)
	{
		Debug.Log(target.name);

		QuestResult questResult = QuestResultLayer.GetComponent<QuestResult>();
		BattleResult battleResult = BattleResultLayer.GetComponent<BattleResult>();

		switch(target.name)
		{
		case "BattleResultLayer":
			battleResult.skip();
			break;
		case "QuestResultLayer":
			questResult.skip();
			break;
		case "ResultYesBtn":
			// The button removes the object named Result after zeroing the font size of every
			// TextMesh under it. Unity's Destroy completes only after the current frame, while the
			// font size of 0 takes effect at once.
			GameObject resultObject = GameObject.Find("Result");
			ClearText(resultObject);
			Destroy(resultObject);
			
			// When Start found no SceneManager, the button only removes Result and the scene stays
			// as it is.
			if (sceneManager != null)
			{
				questResult.onClickResultYesBtn();
				
				SystemCommon.Sound.PlaySE("BUTTON_OK");
				
				sceneManager.OnResultFinish(string.Empty);
			}
			
			break;
		case "levelUpPopup":
			// A popup tap closes the popup of the active result type, and does nothing when that
			// popup is not open.
			if (resultType == ResultType.Quest)
			{
				if (!questResult.islevelUpPopupOpen)
				{
					return;
				}
				questResult.levelUpPopupClose();
			}
			else
			{
				if (!battleResult.islevelUpPopupOpen)
				{
					return;
				}
				battleResult.levelUpPopupClose();
			}
		break;
		default:
			break;
		}
	}
	/// <summary>
	/// タッチの検知
	/// </summary>
	protected void CheckTouch()
	{
		Vector3 currentInputPosition;
		TouchPhase currentInputPhase = TouchPhase.Stationary;

		// タッチ情報の取得
		if (Input.touchCount > 0)
		{
			// Touch takes priority and only the first touch is used; the mouse is read only when
			// no finger is down.
			currentInputPosition = Input.GetTouch(0).position;
			currentInputPhase = Input.GetTouch(0).phase;
		}
		else
		{
			if (Input.GetMouseButtonDown(0))
			{
				currentInputPhase = TouchPhase.Began;
				mPrevInputPosition = Input.mousePosition;
			}
			// Any mouse movement counts as Moved, whether a button is held or not, and only
			// updates mPrevInputPosition.
			if (mPrevInputPosition != Input.mousePosition)
			{
				currentInputPhase = TouchPhase.Moved;
			}
			if (Input.GetMouseButtonUp(0))
			{
				currentInputPhase = TouchPhase.Ended;
			}
			currentInputPosition = Input.mousePosition;
		}

		// タッチしたときの処理
		if (currentInputPhase == TouchPhase.Began)
		{
			mBeginInputPosition = currentInputPosition;
			// Cleared first so that a press hitting nothing cannot match a stale name on release.
			mBeginInputButton = string.Empty;

			Ray ray = GUICamera.ScreenPointToRay(currentInputPosition);
			RaycastHit hitInfo;
			
			// Casts up to 1000 units from the GUI camera and hits only colliders on GUILayerMask.
			if (Physics.Raycast(ray, out hitInfo, 1000.0f, GUILayerMask.value))
			{
				mPressedButton = hitInfo.collider.gameObject;
				mBeginInputButton = mPressedButton.name;
				OnTouch(mPressedButton);
			}
		}
		else if (currentInputPhase == TouchPhase.Moved)
		{
			mPrevInputPosition = currentInputPosition;
		}
		else if (currentInputPhase == TouchPhase.Ended)
		{
			Ray ray = GUICamera.ScreenPointToRay(currentInputPosition);
			RaycastHit hitInfo;
			
			// A click needs the release to hit an object with the same name as the pressed one.
			// The match is by name, so a different object with that name also counts.
			if (Physics.Raycast(ray, out hitInfo, 1000.0f, GUILayerMask.value) && hitInfo.collider.gameObject.name == mBeginInputButton)
			{
				OnClick(hitInfo.collider.gameObject);
			}
			
			mPressedButton = null;
		}
	}
	/// <summary>
	/// Walks the whole hierarchy recursively, including the object passed in, and sets fontSize to
	/// 0 on every TextMesh it finds.
	/// </summary>
	private void ClearText(GameObject gameObject)
	{
		TextMesh text = gameObject.GetComponent<TextMesh> ();

		if (text != null) {
			text.fontSize = 0;
		}

		foreach (Transform child in gameObject.transform)
		{
			ClearText(child.gameObject);
		}
	}

}
