/*
 * Shared base for mini games. On Start it makes sure a WebRequest object exists, finds the shutter
 * and the game layer, and takes the quest data and number from a SceneManager object; without one
 * it builds debug quest data instead. It then calls Init, which sizes the camera and layer,
 * initialises the shutter, places the tutorial message and calls the subclass OnStart. Every
 * frame, Update runs CheckTouch, which turns touch or mouse input into Began, Moved or Ended
 * phases, raycasts against the GUI layers and calls OnTouch or OnClick, and then calls the
 * subclass OnUpdate. ReStart resets the shutter and passes a new number to OnReStart.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class MiniGameBase : MonoBehaviour {
	
	/// <summary>
	/// X offset added both to the camera position and to the game layer position, so the two stay
	/// lined up 2000 units from the origin.
	/// </summary>
	private const int DEFAULT_POSITION = 2000;
	
    /// <summary>
    /// ミニゲームの結果を取得
    /// </summary>
    public bool Result {
        get { return m_Result; }
    }

    /// <summary>
    /// シャッターを取得
    /// </summary>
    public MiniGameShutter Shutter {
        get { return m_Shutter; }
    }

    /// <summary>
    /// ゲームレイヤを取得
    /// </summary>
    public GameObject GameLayer {
        get { return m_GameLayer; }
    }
    
	/// <summary>
	/// 番号
	/// </summary>
	public int Num {
		// Set in Start from the SceneManager's Param; a subclass GameStart can overwrite it.
		get { return num; }
	}

    /// <summary>
    /// クエストのデータを取得
    /// </summary>
    public QuestData QuestData {
        get {
            return questData;
        }
    }
    
	/// <summary>
	/// Init turns the camera, its AudioListener and this light off, and the subclass GameStart
	/// turns them back on.
	/// </summary>
	public Camera gameCamera;
	public Light  gameLight;

    /// <summary>
    /// カメラサイズを調整する
    /// </summary>
    /// <param name="camera"></param>
    protected void initCameraScale(Camera camera) {
        // Half the screen height as the orthographic size gives one world unit per pixel. Both
        // halvings are integer division; for example, a 640x1136 screen gives size 568 and places
        // the camera at (2320, 568).
        camera.orthographicSize = Screen.height / 2;
		camera.transform.localPosition = new Vector3(Screen.width / 2 + DEFAULT_POSITION, Screen.height / 2, -500);
	}
	/// <summary>
    /// UIのスケールを調整する
    /// </summary>
    /// <param name="obj"></param>
    protected void adjustScale(GameObject obj) {
        // Maps the 640-wide design onto the real width; for example, a 1080-pixel screen gives a
        // rate of 1.6875.
        float rate = (1.0f / 640.0f) * Screen.width;
        obj.transform.localScale = new Vector3(rate, rate, 1);
		// Adds the same 2000 offset that initCameraScale gives the camera, so the layer stays in
		// front of it.
		obj.transform.localPosition = new Vector3(obj.transform.localPosition.x + DEFAULT_POSITION, obj.transform.localPosition.y, obj.transform.localPosition.z);
    }

    /// <summary>
    /// exSpriteのサイズを取得
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    protected float getExSpriteWidth(GameObject obj) {
        exSprite ex = obj.GetComponent<exSprite>();
        // An object without an exSprite reports a width of zero instead of failing.
        if (ex == null) return 0.0f;

        // 0.0015625 is 1/640, the same ratio of screen width to design width that adjustScale
        // uses.
        float scale = 0.0015625f * UnityEngine.Screen.width;
        return ex.width * scale;
    }

    /// <summary>
    /// exSpriteサイズを取得
    /// </summary>
    /// <param name="sprite"></param>
    /// <returns></returns>
    protected float getExSpriteHeight(GameObject obj) {
        exSprite ex = obj.GetComponent<exSprite>();
        // Same zero fallback and 1/640 scaling as getExSpriteWidth, applied to the height.
        if (ex == null) return 0.0f;

        float scale = 0.0015625f * UnityEngine.Screen.width;
        return ex.height * scale;
    }



    /// <summary>
    /// 起動時の処理
    /// </summary>
    private void Awake() {
    }

    /// <summary>
    /// 開始時の設定
    /// </summary>
    protected virtual void OnStart() {
    }

    /// <summary>
    /// 更新の処理
    /// </summary>
    protected virtual void OnUpdate() {
    }

    /// <summary>
    /// 起動処理
    /// </summary>
    private void Start() {

        // 通信用オブジェクト作成
        GameObject webRequest = GameObject.Find("WebRequest");
        // The prefab is instantiated only when no object named WebRequest exists. Renaming the
        // clone makes later Find calls match it.
        if (webRequest == null) {
            webRequest = Instantiate(Resources.Load("Controller/WebRequest") as GameObject) as GameObject;
            webRequest.name = "WebRequest";
        }

		tutorialMsg = GameObject.Find("GameLayer/ShakeLayer/TutorialMsg");

		// Init uses both of these fields, so both paths must exist in the scene before Start runs.
		m_Shutter = GameObject.Find("GameLayer/ShakeLayer/Shutter").GetComponent<MiniGameShutter>();
		m_GameLayer = GameObject.Find("GameLayer").gameObject;

        // QuestDataを受け取る前提で記述
        GameObject scene = GameObject.Find("SceneManager");

        // Normal path: the quest data and the number come from the SceneManager, and Init runs at
        // once.
        if (scene != null) {
            m_SceneManager = scene.GetComponent<SceneManager>();
            questData = m_SceneManager.QuestData;
            // Convert.ToInt32 gives 0 for a null string and throws when the text is not numeric.
            num = System.Convert.ToInt32(m_SceneManager.Param);
            Init();
        } else {
            // デバッグ用
            GameObject debugObj = Instantiate(Resources.Load("Controller/DebugController") as GameObject) as GameObject;
            // Debug path: CreateData supplies the quest data through a callback. Init runs only
            // inside that callback, so nothing is set up until the callback fires.
            DebugController debugController = debugObj.GetComponent<DebugController>();
            debugController.isAccessServer = true;
            debugController.CreateData(QuestType.Quest, _questData => {
                questData = _questData;

                // 各フィールドのデータ格納
                /* プレイデータの中の現金 */
                questData.playData["money"] = 100;

                /* プレイデータ、イベントの配置 */
                questData.playData["eventIndex"] = 3;

                /* プレイデータの中のカード集合体のHP */
                List<object> deck = questData.jsonElement.get("quest").get("userData").get("deckData").list;
                // Builds a map from card id to the value of the "h" field, then a second map from
                // the "hm" field. A duplicate id keeps its last entry, and non-numeric text makes
                // Int32.Parse throw.
                Dictionary<string, int> dic = new Dictionary<string, int>();
                for (int i = 0; i < deck.Count; i++) {
                    Dictionary<string, object> card = deck[i] as Dictionary<string, object>;
                    dic[card["id"].ToString()] = System.Int32.Parse(card["h"].ToString());
                }
                questData.playData["hp"] = dic;
                dic = new Dictionary<string, int>();
                for (int i = 0; i < deck.Count; i++) {
                    Dictionary<string, object> card = deck[i] as Dictionary<string, object>;
                    dic[card["id"].ToString()] = System.Int32.Parse(card["hm"].ToString());
                }
                questData.playData["hpm"] = dic;

                Init();

                // Schedules the destruction of the debug controller through SetTimeout once the
                // data has been stored.
                SystemCommon.GetInstance().SetTimeout(() => {
                    Destroy(debugObj);
                }, 2000);
            });
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init() {
		// These stay off until the subclass GameStart, reached from OnStart at the end of this
		// method, turns them back on.
		gameCamera.enabled = false;
		gameCamera.GetComponent<AudioListener>().enabled = false;
		gameLight.enabled = false;

		// ミニゲームシーンの
		initCameraScale(gameCamera);
		adjustScale(m_GameLayer);

        // 初期化
        m_Shutter.Init(ref questData, GetType());
		// Puts the shutter at half the screen height in design units. The integer arithmetic
		// truncates; for example, 1080x1920 gives 1228800/1080 = 1137, then 568.
		m_Shutter.transform.localPosition = new Vector3(0, Screen.height * 640/Screen.width/2, -100);

		// Puts the message 50 design units below the top; for example, 640x1136 gives 1086.
		// OnStart comes last, so the subclass sees the camera, layer and shutter already set.
		float tutorialMsgPosY = Screen.height * 640/Screen.width - 50;
		mTutorialMsg.transform.localPosition = new Vector3(mTutorialMsg.transform.localPosition.x, tutorialMsgPosY, mTutorialMsg.transform.localPosition.z);

        // 開始時の設定
        OnStart();
    }

    /// <summary>
    /// リスタート時の設定
    /// </summary>
    protected virtual void OnReStart(int param) {
    }

    /// <summary>
    /// リスタートの処理
    /// </summary>
    public void ReStart(int param) {
		// 音楽設定
		if( !Property.release ) {
			// Background music is played only when Property.release is false.
			SystemCommon.Sound.PlayBGM("MINIGAME", 1, SoundManager.SOUND_KIND.BGM_00);
		}


        // リセット
        m_Shutter.Reset();

        // リスタート時の設定
        OnReStart(param);
    }

    /// <summary>
    /// 更新の処理
    /// </summary>
    private void Update() {

        // タッチをチェック
        CheckTouch();

        // 更新時の処理
        OnUpdate();
    }

    /// <summary>
    /// タッチ時の処理
    /// </summary>
    protected virtual void OnTouch(GameObject target, Vector3 aInputPosition) {
    }

    /// <summary>
    /// クリック時の処理
    /// </summary>
    /// <param name="target"></param>
    protected virtual void OnClick(GameObject target) {
    }

    /// <summary>
    /// タッチの処理
    /// </summary>
    protected void CheckTouch() {
        Vector3 inputPosition;

        //入力状態
        TouchPhase phase = TouchPhase.Stationary;
        // The first touch takes priority. With no touch, mouse input is mapped onto TouchPhase
        // values, so one code path handles both.
        if (Input.touchCount > 0) {
            inputPosition = Input.GetTouch(0).position;
            phase = Input.GetTouch(0).phase;

        } else {
            // The checks run in order, and a later one overrides an earlier one. Because a press
            // stores the current position, the position check right after it does not turn that
            // frame's Began into Moved.
            if (Input.GetMouseButtonDown(0)) {
				phase = TouchPhase.Began;
                mPrevInputPosition = Input.mousePosition;
            }
            
			// 移動の時
            if (mPrevInputPosition != Input.mousePosition) {
                // Reported whenever the pointer differs from the last stored position, whether or
                // not the button is held.
                phase = TouchPhase.Moved;
            }

            if (Input.GetMouseButtonUp(0)) {
                // A release in the same frame overrides Moved.
                phase = TouchPhase.Ended;    
            }

            inputPosition = Input.mousePosition;
        }
        // mBeginInputButton is cleared so that a press that hits nothing can never match a
        // release.
        if (phase == TouchPhase.Began) {
			// 開始地点を登録
			mBeginInputPosition = inputPosition;
            mBeginInputButton = string.Empty;

            Ray inputRay = GUICamera.ScreenPointToRay(inputPosition);
            RaycastHit inputHitInfo;
            // Only hits within 1000 units on GUILayerMask layers count. The object's scale is
            // multiplied by mPressedScale, and the old scale is saved so the release can restore
            // it.
            if (Physics.Raycast(inputRay, out inputHitInfo, 1000, GUILayerMask.value)) {
                mPressedButton = inputHitInfo.collider.gameObject;
                mBeginInputButton = mPressedButton.name;
                mPressedPreScale = mPressedButton.transform.localScale;
                mPressedButton.transform.localScale = new Vector3(mPressedPreScale.x * mPressedScale.x, mPressedPreScale.y * mPressedScale.y, mPressedPreScale.z * mPressedScale.z);

                // ゲーム固有の処理
                OnTouch(mPressedButton, inputPosition);
            }

        //移動した
        } else if (phase == TouchPhase.Moved) {

            // Stores the new position, so the mouse path reports Moved again only after the
            // pointer moves further.
            mPrevInputPosition = inputPosition;

        //離した
        } else if (phase == TouchPhase.Ended) {

            Ray inputRay = GUICamera.ScreenPointToRay(inputPosition);
            RaycastHit inputHitInfo;
            if (Physics.Raycast(inputRay, out inputHitInfo, 1000, GUILayerMask.value)) {
                // A click needs the release to hit an object with the same name as the pressed
                // one. The check is by name, so a different collider with that name also counts.
                if (inputHitInfo.collider.gameObject.name == mBeginInputButton) {
                    OnClick(inputHitInfo.collider.gameObject);
                }
            }

            // Restores the scale of the pressed object even when the release misses it.
            if (mPressedButton) {
                mPressedButton.gameObject.transform.localScale = mPressedPreScale;
            }
            mPressedButton = null;
        }
    }

    /// <summary>
    /// 宝箱のタッチ処理
    /// </summary>
    /// <param name="target"></param>
    protected void OnTouchTreasureBox(GameObject target) {
        // Only names containing "Box" are forwarded, by name, to the TreasureBoxManager on the
        // parent.
        if (target.name.IndexOf("Box") >= 0) {
            target.transform.parent.GetComponent<TreasureBoxManager>().OnTouched(target.name);
        }
    }
	
	public Camera GUICamera;
	public LayerMask GUILayerMask;
	
	protected Vector3 mBeginInputPosition;
	protected Vector3 mPrevInputPosition;
	protected string mBeginInputButton;
	protected GameObject mPressedButton;

	/// <summary>
	/// Game type handed to the shutter in Init; MiniGame4Main returns 1.
	/// </summary>
	protected abstract int GetType();
	/// <summary>
	/// MiniGame4Main calls this from OnStart and OnReStart to begin a round with a number.
	/// </summary>
	public  abstract void GameStart(int num);
	
	/// <summary>
	/// Factor applied to a pressed object's scale; (1,1,1) leaves the scale unchanged.
	/// </summary>
	private Vector3 mPressedScale = new Vector3(1,1,1);
	private Vector3 mPressedPreScale = new Vector3(1,1,1);

    /// <summary>
    /// ゲームのシャッター
    /// </summary>
    protected MiniGameShutter m_Shutter;

    /// <summary>
    /// ゲームレイヤのオブジェクト
    /// </summary>
    protected GameObject m_GameLayer;

	/// <summary>
	/// 番号
	/// </summary>
	protected int num;

    /// <summary>
    /// クエストOBject(受け取り用)
    /// </summary>
    protected QuestData questData;

    /// <summary>
    /// シーンOBject(受け取り用)
    /// </summary>
    protected SceneManager m_SceneManager;

	protected bool m_Result;
	protected GameObject tutorialMsg;

	/// <summary>
	/// Init sets the Y of the message, and the Ready and Finish states tween both objects.
	/// </summary>
	public GameObject mTutorialImg;
	public GameObject mTutorialMsg;
}
