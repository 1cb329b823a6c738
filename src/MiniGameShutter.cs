/*
 * Runs the visual flow of a minigame round and shows the orb reward gauge. Init caches child
 * objects, and it must run before the other calls. OpenShutter plays a three-bell countdown,
 * slides the shutters apart and switches the controller to ACTIVE. CloseShutter closes the
 * shutters and drops the result panel. It then records the play time and orb count in the quest's
 * playData, animates an orb gain or loss through a new OrbManager, queues after-events and reports
 * to SceneManager. OrbManager shows orb counts as levels of three orbs, up to level six, using
 * three orb slots, a gauge sprite and a level sprite.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MiniGameShutter : MonoBehaviour {
	/// <summary>
	/// Distance each shutter half moves from zero when open (upper half to +320, lower half to
	/// -320); the lamp base rides the same distance.
	/// </summary>
	public const float OPEN_POSITION_Y = 320f;
	public const float COUNT_ONE_TIME = 1f;
	public Camera gameCamera;
	public Light gameLight;

	/// <summary>
	/// Sibling object found under this object's parent; CloseShutter slides it sideways out of
	/// place.
	/// </summary>
	GameObject mTutorialMsg;

	GameObject m_lampBase;
	GameObject m_lampFrame1;
	GameObject m_lampFrame2;
	GameObject m_lampFrame3;
	GameObject m_lamp1;
	GameObject m_lamp2;
	GameObject m_lamp3;
	exSprite m_successEx;
	exSprite m_failedEx;

	exSprite m_miniGameBGExObj;
	/// <summary>
	/// Lamp base position captured in Init so OpenShutter can put the base back before its
	/// countdown.
	/// </summary>
	Vector3 m_LampBasePosition;

	Transform m_Shutter_Up;
	Transform m_Shutter_Down;

	Transform m_Result;
	exSprite m_ResultEx;
	exSprite m_ResultBestEx;

	Transform m_Treasure;

	TextMesh m_BestTime;
	TextMesh m_GlobalBestTime;
	TextMesh m_PlayTime;

	public GameObject m_Controller;

	/// <summary>
	/// Created fresh by each CloseShutter call from the Orb prefab and driven only from there.
	/// </summary>
	OrbManager orbManager;

	/// <summary>
	/// CloseShutter writes its minigameData and orbNum entries into this object's playData.
	/// </summary>
	QuestData _questData;
	/// <summary>
	/// Orb property id: passed to OrbManager.Init, used in the orb object's name and used as the
	/// key in playData's orbNum dictionary.
	/// </summary>
	int _type;

	/// <summary>
	/// Every lookup uses a fixed child path; if a child is missing, FindChild returns null and the
	/// following .gameObject access throws, so the prefab layout must match these names.
	/// </summary>
	public void Init(ref QuestData questData, int type) {
		_questData = questData;
		_type = type;

		m_Shutter_Up = transform.FindChild("Shutter_Up");
		m_Shutter_Down = transform.FindChild("Shutter_Down");

		m_lampBase = transform.FindChild("LampBase").gameObject;
		m_LampBasePosition = m_lampBase.transform.localPosition;

		m_lampFrame1 = m_lampBase.transform.FindChild("LampFrame1").gameObject;
		m_lampFrame2 = m_lampBase.transform.FindChild("LampFrame2").gameObject;
		m_lampFrame3 = m_lampBase.transform.FindChild("LampFrame3").gameObject;
		m_lamp1 = m_lampBase.transform.FindChild("Lamp1").gameObject;
		m_lamp2 = m_lampBase.transform.FindChild("Lamp2").gameObject;
		m_lamp3 = m_lampBase.transform.FindChild("Lamp3").gameObject;

		m_successEx = m_Shutter_Up.FindChild("Success").gameObject.GetComponent<exSprite>();
		m_failedEx = m_Shutter_Up.FindChild("Failed").gameObject.GetComponent<exSprite>();

		GameObject resultObj = transform.FindChild("Result").gameObject;
		m_Result = resultObj.transform;
		// The result panel is parked at y 1500, which is where CloseShutter's drop tween expects
		// it to start.
		m_Result.localPosition = new Vector3(m_Result.localPosition.x, 1500f, m_Result.localPosition.z);
		m_ResultEx = resultObj.GetComponent<exSprite>();
		GameObject bestTimeObj = resultObj.transform.FindChild("BestTime").gameObject;
		m_ResultBestEx = bestTimeObj.GetComponent<exSprite>();
		m_BestTime = resultObj.transform.FindChild("BestTime/Parsonal").gameObject.GetComponent<TextMesh>();
		m_BestTime.text = string.Empty;
		m_GlobalBestTime = resultObj.transform.FindChild("BestTime/Global").gameObject.GetComponent<TextMesh>();
		m_GlobalBestTime.text = string.Empty;
		m_PlayTime = resultObj.transform.FindChild("PlayTime").gameObject.GetComponent<TextMesh>();
		m_PlayTime.text = string.Empty;

		m_Treasure = transform.FindChild("Treasure");
		m_Treasure.gameObject.SetActive(false);

		// Requires this object to have a parent with a TutorialMsg child.
		mTutorialMsg = transform.parent.FindChild("TutorialMsg").gameObject;

		m_miniGameBGExObj = transform.FindChild("MiniGameBG").gameObject.GetComponent<exSprite>();
		// The background starts fully transparent; CloseShutter later fades it to half alpha.
		m_miniGameBGExObj.color = new Color(1f, 1f, 1f, 0f);
	}

	/// <summary>
	/// Stops the tweens on this object, calls CancelTimeout and stops any MiniGameFinish coroutine,
	/// so a round can be abandoned partway through.
	/// </summary>
	public void Reset() {
		Singleton<SystemCommon>.GetInstance().CancelTimeout();
		iTween.Stop(gameObject);
		StopCoroutine("MiniGameFinish");
	}

	/// <summary>
	/// Timeline: the lamp frames fade in over preTimeTotal. The three lamps then light with a bell
	/// at SetTimeout delays of 1001, 2001 and 3001. At 4001 the shutters open and the lamp base
	/// flies away.
	/// </summary>
	public void OpenShutter() {
		// Shutters are snapped closed, and the result sprites and lamps are reset, so the
		// countdown always starts from the same look.
		m_Shutter_Up.localPosition = Vector3.zero;
		m_Shutter_Down.localPosition = Vector3.zero;

		Color sucFaiColor = new Color(1f, 1f, 1f, 0f);
		m_successEx.color = sucFaiColor;
		m_failedEx.color = sucFaiColor;
		m_ResultEx.color = sucFaiColor;
		m_ResultBestEx.color = sucFaiColor;

		m_lamp1.renderer.enabled = false;
		m_lamp1.GetComponent<exSprite>().color = Color.white;
		m_lamp2.renderer.enabled = false;
		m_lamp2.GetComponent<exSprite>().color = Color.white;
		m_lamp3.renderer.enabled = false;
		m_lamp3.GetComponent<exSprite>().color = Color.white;

		m_lampBase.transform.localPosition = m_LampBasePosition;

		// Length of the frame fade-in tween; it is also added to each countdown delay.
		float preTimeTotal = 1f;

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1f,
			"time", preTimeTotal,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate", (Action<float>)((nowValue) => {
				m_lampFrame1.GetComponent<exSprite>().color = new Color(1, 1, 1, nowValue);
				m_lampFrame2.GetComponent<exSprite>().color = new Color(1, 1, 1, nowValue);
				m_lampFrame3.GetComponent<exSprite>().color = new Color(1, 1, 1, nowValue);
			})
		));

		Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
			// Stopping the bell before playing it restarts the sound instead of layering a second
			// copy.
			SystemCommon.Sound.StopSE("SE_MINIGAME_BELL");
			SystemCommon.Sound.PlaySE("SE_MINIGAME_BELL");
			m_lamp1.renderer.enabled = true;
		}, 1000 + preTimeTotal);
		Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
			SystemCommon.Sound.StopSE("SE_MINIGAME_BELL");
			SystemCommon.Sound.PlaySE("SE_MINIGAME_BELL");
			m_lamp2.renderer.enabled = true;
		}, 2000 + preTimeTotal);
		Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
			SystemCommon.Sound.StopSE("SE_MINIGAME_BELL");
			SystemCommon.Sound.PlaySE("SE_MINIGAME_BELL");
			m_lamp3.renderer.enabled = true;
		}, 3000 + preTimeTotal);

		Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
			SystemCommon.Sound.StopSE("SE_MINIGAME_OPEN");
			SystemCommon.Sound.PlaySE("SE_MINIGAME_OPEN");
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1f,
				"time", 0.25f,
				"easetype", iTween.EaseType.easeInQuart,
				"onupdate", (Action<float>)((nowValue) => {
					// nowValue runs from 0 to 1, so at 0.5 the upper half sits at y 160 and the
					// lower half at y -160.
					m_Shutter_Up.localPosition = new Vector3(0, nowValue * OPEN_POSITION_Y, 0);
					m_Shutter_Down.localPosition = new Vector3(0, - nowValue * OPEN_POSITION_Y, 0);

					// The lamp base moves from 140 to 460 in step with the shutters; 460 is the
					// start value of the follow-up tween below.
					m_lampBase.transform.localPosition = new Vector3 (m_lampBase.transform.localPosition.x, 140f + nowValue * OPEN_POSITION_Y, m_lampBase.transform.localPosition.z);
				}),
				"oncomplete", (Action)(() => {
					// Only once the shutters are fully open does the controller get ACTIVE; it
					// must accept a ChangeState message with a GameState.
					m_Controller.SendMessage("ChangeState", StateParam.GameState.ACTIVE);
				})
			));

			// The 0.25 delay equals the opening tween's length, so this flight continues from 460
			// up to 780 and then destroys the lamp base.
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1.0f,
				"time", 1.0f,
				"delay", 0.25f,
				"easetype", iTween.EaseType.easeOutQuart,
				"onupdate", (Action<float>)((nowValue) => {
					m_lampBase.transform.localPosition = new Vector3 (m_lampBase.transform.localPosition.x, 460f + nowValue * OPEN_POSITION_Y, m_lampBase.transform.localPosition.z);
				}),
				"oncomplete", (Action)(() => {
					Destroy(m_lampBase);
				})
			));

			// tutorialImg非表示
			var tuto = GameObject.Find("TutorialImg");
			if (tuto != null) {
				tuto.SetActive(false);
			}
		}, 4000 + preTimeTotal);
	}

	/// <summary>
	/// gameId keys the stored times; _num is the player's orb count before this round; result is
	/// success; playTime is display text that is also stored.
	/// </summary>
	public void CloseShutter(int gameId, int _num, bool result, string playTime) {
		// The orb gauge is parented to the result panel so it falls with it. Init sets its level
		// from _num and hides its sprites until Show is called.
		GameObject orb = (GameObject)Instantiate(UnityEngine.Resources.Load("Models/Orb") as GameObject);
		orb.name = "Orb" + _type;
		orb.transform.parent = m_Result;
		orb.transform.localPosition = new Vector3(40, -480, -50);
		orb.transform.localScale = new Vector3(1.3f, 1.3f, 1);
		orbManager = orb.GetComponent<OrbManager>().Init(_type, _num);

		Dictionary<string, object> param = new Dictionary<string, object>();

		// Shutters are snapped fully open so the closing tween below always starts from ±320.
		m_Shutter_Up.localPosition = new Vector3(0f, OPEN_POSITION_Y, 0);
		m_Shutter_Down.localPosition = new Vector3(0f, -OPEN_POSITION_Y, 0);
		m_Result.localPosition = new Vector3(m_Result.localPosition.x, 1500f, m_Result.localPosition.z);
		m_Result.GetComponent<exSprite>().color = Color.white;

		// Either the success or the failed banner is faded in during the result drop.
		exSprite resultExObj = m_successEx;
		if (!result) {
			resultExObj = m_failedEx;
		}

		var playData = this._questData.playData;

		// プレイタイム表示
		m_PlayTime.text = RichTextUtil.Italic(playTime);

		// The best-time block runs only on success when one more orb gives exactly level 6,
		// meaning num+1 is 18 to 20. For example, _num 17 qualifies (18/3 = 6), while _num 20 does
		// not (21/3 = 7).
		if (result && orbManager.isMax(orbManager.GetNum()+1)) {
			// ベストタイム更新
			var dic = playData.ContainsKey("minigameData") ? playData["minigameData"] as Dictionary<string, object> : new Dictionary<string, object>();
			var times = dic.ContainsKey(gameId.ToString()) ? dic[gameId.ToString()] as List<object> : new List<object>();
			times.Add(playTime);
			dic[gameId.ToString()] = times;
			this._questData.playData["minigameData"] = dic;

			m_ResultBestEx.color = new Color(1f, 1f, 1f, 1f);
			// Personal (bt) and global (gt) best times come from the quest JSON's minigameData
			// entry for this gameId; without that entry both fields stay blank.
			if (this._questData.jsonElement.get("quest").hasKey("minigameData") && this._questData.jsonElement.get("quest").get("minigameData").hasKey(gameId.ToString())) {
				var minigameData = this._questData.jsonElement.get("quest").get("minigameData").get(gameId.ToString());
				m_BestTime.text = RichTextUtil.Italic(minigameData.getValueString("bt"));
				m_GlobalBestTime.text = RichTextUtil.Italic(minigameData.getValueString("gt"));
			} else {
				m_BestTime.text = string.Empty;
				m_GlobalBestTime.text = string.Empty;
			}
		}

		iTween.ValueTo(mTutorialMsg, iTween.Hash(
			"from", 0.0f,
			"to", 1f,
			"time", 1f,
			"easetype", iTween.EaseType.easeInCubic,
			"onupdate", (Action<float>)((nowValue) => {
				// The tutorial message slides its x from 320 to 960 over one second.
				mTutorialMsg.transform.localPosition = new Vector3(320f + 640 * nowValue, mTutorialMsg.transform.localPosition.y, mTutorialMsg.transform.localPosition.z);
			})
		));

		// The shutters close from ±320 to 0 over one second.
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1f,
			"to", 0.0f,
			"time", 1f,
			"easetype", iTween.EaseType.easeInQuint,
			"onupdate", (Action<float>)((nowValue) => {
				m_Shutter_Up.localPosition = new Vector3(0, nowValue * OPEN_POSITION_Y, 0);
				m_Shutter_Down.localPosition = new Vector3(0, - nowValue * OPEN_POSITION_Y, 0);
			})
		));

		// The one-second delay makes the background darken to half alpha only after the shutters
		// have closed.
		iTween.ValueTo(gameObject, iTween.Hash(
			"delay", 1f,
			"from", 0.0f,
			"to", 1f,
			"time", 1f,
			"easetype", iTween.EaseType.easeInQuint,
			"onupdate", (Action<float>)((nowValue) => {
				m_miniGameBGExObj.color = new Color(1f, 1f, 1f, nowValue * 0.5f);
			})
		));

		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 1f,
			"to", 0.0f,
			"time", 1f,
			"delay", 0.1f,
			"easetype", iTween.EaseType.easeInQuint,
			"onupdate", (Action<float>)((nowValue) => {
				// nowValue goes from 1 to 0, so y = 1500 - (1 - nowValue) * 1000 + 70 moves from
				// 1570 down to 570; at 0.5 it is 1070. Meanwhile the banner fades in.
				m_Result.localPosition = new Vector3(m_Result.localPosition.x, 1500f - (1 - nowValue) * 1000 + 70f, m_Result.localPosition.z);
				resultExObj.color = new Color(1f, 1f, 1f, 1 - nowValue);
			}),
			"oncomplete", (Action)(() => {
				SystemCommon.Sound.StopSE("SE_MINIGAME_CLOSE");
				SystemCommon.Sound.PlaySE("SE_MINIGAME_CLOSE");

				// The screen shake plays after the close sound; everything about orbs waits for it
				// to finish.
				iTween.ShakePosition(gameObject, iTween.Hash(
					"y", 20f,
					"time", 0.5f,
					"looptype", iTween.LoopType.none,
					"oncomplete", (Action)(() => {
						orbManager.Show();

						Dictionary<string, object> orbAns = null;
						int orbVal = 0;
						if (result) {
							// Orb delta: a win adds 1 unless _num is already at level 6, where it
							// adds 0. A loss subtracts 1 only if _num is above 0. For example,
							// _num 18 win gives 0, and _num 0 loss gives 0.
							orbVal = orbManager.isMax(_num) ? 0 : 1;
						} else {
							orbVal = _num > 0 ? -1 : 0;
						}

						// The delta is added to the stored count for this type. A type with no
						// stored entry gets the delta itself, and a missing orbNum dictionary is
						// created.
						if (playData.ContainsKey("orbNum")) {
							orbAns = playData["orbNum"] as Dictionary<string, object>;
							if (orbAns.ContainsKey(Convert.ToString(_type))) {
								int _val = Convert.ToInt32(orbAns[Convert.ToString(_type)]);
								orbAns[Convert.ToString(_type)] = _val + orbVal;
							} else {
								// ミニゲーム経由でオーブを追加した場合
								orbAns[Convert.ToString(_type)] = orbVal;
							}
						} else {
							orbAns = new Dictionary<string, object>();
							orbAns[Convert.ToString(_type)] = orbVal;
						}

						_questData.playData["orbNum"] = orbAns;

						// Win: the BGM stops, the orb is added, and then the treasure boxes run.
						// Their callback builds the incentive event params before Finish.
						if (result) {
							SystemCommon.Sound.StopBGM(string.Empty, 1f, SoundManager.SOUND_KIND.BGM_00);
							SystemCommon.Sound.PlaySE("MINIGAME_SUCCESS");
							m_Treasure.gameObject.SetActive(true);
							orbManager.Add(() => {
								AnimateTreasure(result, (incentive) => {
									EventHandler afterHandler = EventHandlerManager.GetInstance().factory("afterEventHandler");
									afterHandler.SetEvent(new Dictionary<string, object>{
										{ "action", "AfterEffectMinigame" }
									});
									// All incentive fields are copied into param; type is filled
									// from the incentive's et value when no type key was copied.
									foreach (string key in incentive.getKeys()) {
										param.Add(key, incentive.getValue(key));
									}
									if (!param.ContainsKey("type")) {
										param.Add("type", incentive.getValue("et"));
									}
									afterHandler.SetEvent(new Dictionary<string, object>{
										{ "action", "IncentiveAfterMinigame" },
										{ "param", param }
									});

									Finish(gameId, result);
								});
							});
						} else {
							// Loss: after a delay of 1000 the orb is removed and a DownCharaHpBar
							// event is queued with a damage rate.
							Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
								orbManager.Delete(()=>{
									EventHandler afterHandler = EventHandlerManager.GetInstance().factory("afterEventHandler");
									afterHandler.SetEvent(new Dictionary<string, object>{
										{ "action", "AfterEffectMinigame" }
									});
									// Delete has already lowered num when num was above 0, so
									// GetNum()+1 is the pre-loss count. For example, _num 7 leads
									// to CalcLevel(7) = 2. With _num 0, Delete leaves num at 0,
									// which gives level 0.
									param.Add("rate", Const.MINIGAME_DEFEAT_DAMAGE[OrbManager.CalcLevel(orbManager.GetNum()+1)]);
									afterHandler.SetEvent(new Dictionary<string, object>{
										{ "action", "DownCharaHpBar" },
										{ "param", param }
									});
									Finish(gameId, result);
								});
							}, 1000);
						}
					})
				));
			})
		));
	}

	/// <summary>
	/// Sets up the TreasureBoxManager with the quest data and hands the callback to ShowBoxAll;
	/// CloseShutter expects that callback to receive the incentive JSON.
	/// </summary>
	void AnimateTreasure (bool result, Action<JSONElement> callback) {
		TreasureBoxManager tbm = transform.FindChild("Treasure").gameObject.GetComponent<TreasureBoxManager>().Init(ref this._questData);
		tbm.ShowBoxAll(callback);
	}

	/// <summary>
	/// Reports the outcome to the object named SceneManager; if none exists, nothing happens.
	/// </summary>
	void Finish(int gameId, bool result) {
		GameObject sm = GameObject.Find("SceneManager");
		if (sm != null) {
			sm.GetComponent<SceneManager>().OnMinigameFinish(result);
		}
	}
}
/// <summary>
/// Displays one orb type's count, where every three orbs make a level. Init, then Show, must run
/// before Add or Delete, because Show builds the slot dictionary.
/// </summary>
public class OrbManager : MonoBehaviour {

	const string ATLAS_NAME_PREFIX_GAUGE = "gauge";
	const string ATLAS_NAME_PREFIX_BACK = "gaugeBack";
	const string ATLAS_NAME_LEVEL_MAX = "Max";
	const string ATLAS_NAME_ORB = "orb";
	const string ATLAS_NAME_ORB_FLASH = "orbFlash";
	/// <summary>
	/// Six levels of three orbs each, so the count at which the top level begins is 18 (see
	/// GetMaxNum).
	/// </summary>
	const int MAX_LEVEL = 6;
	const int LEVEL_CALCULATED_VALUE = 3;

	/// <summary>
	/// Mutable x/y/z holder for one orb slot's local position.
	/// </summary>
	class Position {
		float x;
		float y;
		float z;

		public float X {
			get { return this.x; }
			set { this.x = value; }
		}
		public float Y {
			get { return this.y; }
			set { this.y = value; }
		}
		public float Z {
			get { return this.z; }
			set { this.z = value; }
		}
	}

	/// <summary>
	/// Local positions for slots 1 to 3, in that order.
	/// </summary>
	List<Position> positions;

	public GameObject _gauge;
	public GameObject _back;
	public GameObject _level;
	public GameObject _orb;

	/// <summary>
	/// Keyed 1 to 3 rather than from 0, so dispOrb directly names the highest lit slot.
	/// </summary>
	Dictionary<int, GameObject> _orbs;

	Prop type;
	/// <summary>
	/// Total orb count; level is derived from it.
	/// </summary>
	int num;
	int level;
	/// <summary>
	/// Number of lit slots in the current level, from 0 to 3.
	/// </summary>
	int dispOrb;

	void Start () {
	}
	
	void Update () {
	}
	
	/// <summary>
	/// wid is parsed into Prop through its decimal string. level = floor(num / 3), so num 7 gives
	/// level 2. All four sprites are hidden, and this is returned so Show can be chained.
	/// </summary>
	public OrbManager Init (int wid, int num) {
		positions = new List<Position>();
		positions.Add(new Position{X = 18, Y = -10, Z = -10});
		positions.Add(new Position{X = -22, Y = -10, Z = -10});
		positions.Add(new Position{X = -62, Y = -10, Z = -10});

		this.type = EnumWrapper<Prop>.Parse(wid.ToString());
		this.num = num;
		this.level = CalcLevel(num);

		// それぞれのオブジェクトを不可視にする
		Color formerColor = new Color(1f, 1f, 1f, 0f);
		this._gauge.GetComponent<exSprite>().color = formerColor;
		this._back.GetComponent<exSprite>().color = formerColor;
		this._level.GetComponent<exSprite>().color = formerColor;
		this._orb.GetComponent<exSprite>().color = formerColor;

		return this;
	}

	public OrbManager Show () {
		// Draws the gauge, back and level sprites, then builds and lights the orb slots from num
		// and level.
		return this.SetGauge().SetBack().SetLevel().CreateOrb();
	}

	/// <summary>
	/// At level 6 this only calls back. Otherwise it increments num and lights the next slot with a
	/// flash that grows to double scale. For example, num 5 (level 1, two lit) becomes 6, which
	/// fills slot 3, raises the level to 2 and clears the slots.
	/// </summary>
	public void Add (Action callback) {
		// すでに満タンならreturn
		if (this.level == MAX_LEVEL) {
			callback();
			return;
		}
		// 個数インクリメント
		this.num++;
		// 表示インクリメント
		this.dispOrb++;
		// オブジェ
		GameObject orb = this._orbs[this.dispOrb];
		// スプライトオブジェ
		exSprite sprite = orb.GetComponent<exSprite>();
		// アトラス
		var atlas = sprite.atlas;
		// フラッシュインデックス
		sprite.SetSprite(atlas, atlas.GetIndexByName (ATLAS_NAME_ORB_FLASH), false);
		// アニメーションの記述
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", 0.0f,
			"to", 1f,
			"time", 0.5f,
			"easetype", iTween.EaseType.linear,
			"onstart", (Action)(() => {
				SystemCommon.Sound.PlaySE("ORB_GET");
			}),
			"onupdate", (Action<float>)((nowValue) => {
				orb.transform.localScale = new Vector3(nowValue * 2, nowValue * 2, 1);
				sprite.color = new Color(1, 1, 1, nowValue);
			}),
			"oncomplete", (Action)(() => {
				// After the flash, the slot takes this type's orb sprite at normal scale.
				sprite.SetSprite(atlas, atlas.GetIndexByName (ATLAS_NAME_ORB + OrbManager.OfOrbName(type)), false);
				orb.transform.localScale = Vector3.one;
				// 3個目(最終)の時はグループを反転させる
				if (this.dispOrb == MAX_LEVEL /2) {
					// レベルをインクリメント
					this.level++;
					// Filling the third slot completes a level: all three slots flash together
					// before the new level is drawn.
					iTween.ValueTo(gameObject, iTween.Hash(
						"from", 0.0f,
						"to", 1f,
						"time", 0.5f,
						"easetype", iTween.EaseType.linear,
						"onstart", (Action)(() => {
							foreach (int key in this._orbs.Keys) {
								exSprite keySprite = this._orbs[key].GetComponent<exSprite>();
								keySprite.color = new Color(1, 1, 1, 0);
								var keyAtlas = keySprite.atlas;
								keySprite.SetSprite(keyAtlas, keyAtlas.GetIndexByName (ATLAS_NAME_ORB_FLASH), false);
							}
						}),
						"onupdate", (Action<float>)((nowValue) => {
							foreach (int key in this._orbs.Keys) {
								this._orbs[key].transform.localScale = new Vector3(nowValue * 2, nowValue * 2, 1);
								exSprite keySprite = this._orbs[key].GetComponent<exSprite>();
								keySprite.color = new Color(1, 1, 1, nowValue);
							}
						}),
						"oncomplete", (Action)(() => {
							foreach (int key in this._orbs.Keys) {
								exSprite keySprite = this._orbs[key].GetComponent<exSprite>();
								var keyAtlas = keySprite.atlas;
								// Below level 6 the slots are emptied for the next level. At level
								// 6 they stay lit with the max (M) variant of the type sprite.
								if (this.level < MAX_LEVEL) {
									keySprite.color = new Color(1f, 1f, 1f, 0f);
									keySprite.SetSprite(keyAtlas, keyAtlas.GetIndexByName (ATLAS_NAME_ORB + OrbManager.OfOrbName(type)), false);
								} else {
									this._orbs[key].transform.localScale = Vector3.one;
									keySprite.color = Color.white;
									keySprite.SetSprite(keyAtlas, keyAtlas.GetIndexByName (ATLAS_NAME_ORB + OrbManager.OfOrbName(type) + "M"), false);
								}
							}
							// The level and gauge sprites are redrawn only after the level has
							// changed; the callback follows after a delay of 1000.
							this.SetLevel();
							this.SetGauge();
							Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
								// コールバック
								callback();
							}, 1000);
						})
					));
				} else {
					// コールバック
					callback();
				}
			})
		));
	}

	/// <summary>
	/// At num 0 this only calls back. Otherwise it decrements num. If no slot in the current level
	/// is lit, the level drops and two slots light up. For example, num 6 (level 2, none lit)
	/// becomes 5, giving level 1 with two lit.
	/// </summary>
	public void Delete (Action callback) {
		// 個数が0ならコールバック実行
		if (this.num == 0) {
			// コールバック
			callback();
			return;
		}
		// 個数デクリメント
		this.num--;
		// 表示オーブが0なら
		if (this.dispOrb == 0) {
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1f,
				"time", 0.5f,
				"easetype", iTween.EaseType.linear,
				"onstart", (Action)(() => {
					SystemCommon.Sound.PlaySE("ORB_LOST");
					// A level-6 gauge shows all three slots, so they are hidden before the two
					// remaining ones are redrawn.
					if (this.level == MAX_LEVEL) {
						foreach (int key in this._orbs.Keys) {
							this._orbs[key].transform.localScale = Vector3.one;
							exSprite keySprite = this._orbs[key].GetComponent<exSprite>();
							keySprite.color = new Color(1, 1, 1, 0f);
						}
					}
					// レベルをデクリメント
					this.level--;
					this.SetLevel();
					// MAX_LEVEL / 2 - 1 gives 2: losing one orb from a full level of three leaves
					// two lit.
					this.dispOrb = MAX_LEVEL /2 - 1;
					for (int i = 1; i <= this.dispOrb; i++) {
						this._orbs[i].transform.localScale = Vector3.one;
						exSprite iSprite = this._orbs[i].GetComponent<exSprite>();
						iSprite.color = new Color(1, 1, 1, 0f);
						var iAtlas = iSprite.atlas;
						iSprite.SetSprite(iAtlas, iAtlas.GetIndexByName (ATLAS_NAME_ORB_FLASH), false);
					}
				}),
				"onupdate", (Action<float>)((nowValue) => {
					for (int i = 1; i <= this.dispOrb; i++) {
						this._orbs[i].transform.localScale = new Vector3(nowValue * 2, nowValue * 2, 1);
						exSprite iSprite = this._orbs[i].GetComponent<exSprite>();
						iSprite.color = new Color(1, 1, 1, nowValue);
					}
				}),
				"oncomplete", (Action)(() => {
					for (int i = 1; i <= this.dispOrb; i++) {
						this._orbs[i].transform.localScale = Vector3.one;
						exSprite iSprite = this._orbs[i].GetComponent<exSprite>();
						iSprite.color = Color.white;
						var iAtlas = iSprite.atlas;
						iSprite.SetSprite(iAtlas, iAtlas.GetIndexByName (ATLAS_NAME_ORB + OrbManager.OfOrbName(type)), false);
					}
					this.SetGauge();
					Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
						// コールバック
						callback();
					}, 1000);
				})
			));
		} else {
			// オブジェ
			GameObject orb = this._orbs[this.dispOrb];
			// スプライトオブジェ
			exSprite sprite = orb.GetComponent<exSprite>();
			// アトラス
			var atlas = sprite.atlas;
			// フラッシュインデックス
			sprite.SetSprite(atlas, atlas.GetIndexByName (ATLAS_NAME_ORB_FLASH), false);
			// アニメーションの記述
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", 0.0f,
				"to", 1f,
				"time", 0.5f,
				"easetype", iTween.EaseType.linear,
				"onupdate", (Action<float>)((nowValue) => {
					// The slot shrinks from double scale to zero while its alpha goes up.
					orb.transform.localScale = new Vector3((1 - nowValue) * 2, (1 - nowValue) * 2, 1);
					sprite.color = new Color(1, 1, 1, nowValue);
				}),
				"oncomplete", (Action)(() => {
					// The slot is hidden, and dispOrb drops in the same completion step, before
					// the delayed callback fires.
					sprite.color = new Color(1f, 1f, 1f, 0f);
					Singleton<SystemCommon>.GetInstance().SetTimeout(()=>{
						// コールバック
						callback();
					}, 1000);
					// 表示カウントデクリメント
					this.dispOrb--;
				})
			));
		}
	}

	/// <summary>
	/// The gauge sprite is named gauge plus the level clamped to 0 through 5, so level 6 shows
	/// gauge5 and a negative level shows gauge0.
	/// </summary>
	OrbManager SetGauge () {
		// レベルが0以下なら0をセット
		int level = this.level;
		if (this.level < 1) {
			level = 0;
			// レベルが5より大きければ5をセット
		} else if (this.level > 5) {
			level = 5;
		}
		// スプライトオブジェ
		exSprite sprite = this._gauge.GetComponent<exSprite>();
		// 可視
		sprite.color = Color.white;
		// アトラス
		var atlas = sprite.atlas;
		// スプライトインデックス
		sprite.SetSprite(atlas, atlas.GetIndexByName (ATLAS_NAME_PREFIX_GAUGE + level), false);

		return this;
	}

	OrbManager SetBack () {
		// The back sprite gets a fixed position and a sprite named gaugeBack plus the type letter.
		this._back.transform.localPosition = new Vector3(60f, 0f, 10f);
		// スプライトオブジェ
		exSprite sprite = this._back.GetComponent<exSprite>();
		// 可視
		sprite.color = Color.white;
		// アトラス
		var atlas = sprite.atlas;
		// スプライトインデックス
		sprite.SetSprite(atlas, atlas.GetIndexByName (ATLAS_NAME_PREFIX_BACK + OrbManager.OfOrbName(type)), false);

		return this;
	}

	/// <summary>
	/// The level sprite is hidden at level 0, uses the sprite named by the level digit for levels 1
	/// to 5, and uses Max at level 6.
	/// </summary>
	OrbManager SetLevel () {
		this._level.transform.localPosition = new Vector3(65f, 5f, - 10f);
		// スプライトオブジェ
		exSprite sprite = this._level.GetComponent<exSprite>();
		// レベルが0以下なら不可視
		if (this.level < 1) {
			sprite.color = new Color(1f, 1f, 1f, 0f);
			// レベルがマックスで無ければ可視とスプライトインデックスをセット
		} else if (this.level < MAX_LEVEL) {
			sprite.color = Color.white;
			// アトラス
			var atlas = sprite.atlas;
			// スプライトインデックス
			sprite.SetSprite(atlas, atlas.GetIndexByName (this.level.ToString()), false);
			// レベルがマックスなら可視とマックス用スプライトインデックスをセット
		} else {
			sprite.color = Color.white;
			// アトラス
			var atlas = sprite.atlas;
			// スプライトインデックス
			sprite.SetSprite(atlas, atlas.GetIndexByName (ATLAS_NAME_LEVEL_MAX), false);
		}

		return this;
	}

	/// <summary>
	/// Slot 1 is the _orb object itself; slots 2 and 3 are clones of it, parented to the gauge and
	/// placed at the matching positions.
	/// </summary>
	OrbManager CreateOrb () {
		int _pos = 0;
		this._orbs = new Dictionary<int, GameObject>();
		// 親オブジェ
		this._orb.transform.localPosition = new Vector3(positions[_pos].X, positions[_pos].Y, positions[_pos].Z);
		this._orbs[_pos + 1] = this._orb;
		_pos++;
		GameObject orb1 = (GameObject)Instantiate(this._orb);
		orb1.transform.parent = this._gauge.transform;
		orb1.transform.localPosition = new Vector3(positions[_pos].X, positions[_pos].Y, positions[_pos].Z);
		orb1.transform.localScale = Vector3.one;
		this._orbs[_pos + 1] = orb1;
		_pos++;
		GameObject orb2 = (GameObject)Instantiate(this._orb);
		orb2.transform.parent = this._gauge.transform;
		orb2.transform.localPosition = new Vector3(positions[_pos].X, positions[_pos].Y, positions[_pos].Z);
		orb2.transform.localScale = Vector3.one;
		this._orbs[_pos + 1] = orb2;
		// マックス以外の場合
		if (this.level < MAX_LEVEL) {
			// Below max, the remainder of num divided by 3 gives the lit slots, so num 7 lights
			// slot 1 only.
			this.dispOrb = this.num % LEVEL_CALCULATED_VALUE;
			for (int i = 1; i <= this.dispOrb; i++) {
				// スプライトオブジェ
				exSprite iSprite = this._orbs[i].GetComponent<exSprite>();
				// 可視
				iSprite.color = Color.white;
				// アトラス
				var iAtlas = iSprite.atlas;
				// スプライトインデックス
				iSprite.SetSprite(iAtlas, iAtlas.GetIndexByName (ATLAS_NAME_ORB + OrbManager.OfOrbName(type)), false);
			}
			// マックスの場合
		} else {
			// At max, all three slots show the M variant whatever the remainder is.
			for (int i = 1; i <= (MAX_LEVEL /2); i++) {
				// スプライトオブジェ
				exSprite iSprite = this._orbs[i].GetComponent<exSprite>();
				// 可視
				iSprite.color = Color.white;
				// アトラス
				var iAtlas = iSprite.atlas;
				// スプライトインデックス
				iSprite.SetSprite(iAtlas, iAtlas.GetIndexByName (ATLAS_NAME_ORB + OrbManager.OfOrbName(type) + "M"), false);
			}
		}

		return this;
	}

	/// <summary>
	/// Gives the letter suffix used in sprite names for the three known Prop values; any other
	/// value yields an empty suffix.
	/// </summary>
	static string OfOrbName (Prop prop) {
		string orbName = string.Empty;
		switch(prop){
		case Prop.HEAVEN:
			orbName = "Y";
			break;
		case Prop.EARTH:
			orbName = "G";
			break;
		case Prop.DEVIL:
			orbName = "R";
			break;
		default:
			break;
		}
		return orbName;
	}

	public int GetNum () {
		return this.num;
	}

	public bool isMax (int num) {
		// Equality, not a threshold: CalcLevel(21) is 7, so 21 orbs does not count as max.
		return CalcLevel(num) == MAX_LEVEL;
	}

	public static int GetMaxNum () {
		// 3 * 6 = 18.
		return LEVEL_CALCULATED_VALUE * MAX_LEVEL;
	}

	public static int CalcLevel (int num) {
		// Floor of a real division, so negative counts round down: -1 gives -1, where integer
		// division would give 0.
		return (int)Math.Floor(num / (double)LEVEL_CALCULATED_VALUE);
	}
}
