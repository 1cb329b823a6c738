/*
 * Builds and drives an in-game pause overlay. Init sizes the "Bg" sprite to the camera's view and
 * centres the overlay on it. initPauseLayer stores the background camera and hides the overlay and
 * its confirm popup. openPauseLayer turns on grayscale on that camera, loads quest and play data
 * from the scene's SceneManager (or builds test data when there is none), and fills the title and
 * money texts. It then splits the play data's treasure list into card, item and treasure thumbnail
 * URLs and lays out one clone per URL before showing the overlay; closePauseLayer undoes the
 * grayscale and hides it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PauseLayer : MonoBehaviour
{
    /// <summary>
    /// [グレースケール用] このGameObjectと一緒にグレースケール化 処理をしてくれるカメラのGameObject
    /// </summary>
    static GameObject _BGCamera = null;

    public GameObject Confirm = null;
    public GameObject QuestTitle = null;
    public GameObject StageTitle = null;
    public GameObject WorldTitle = null;
    public GameObject GainMoney = null;
    public GameObject cardObjects = null;
    public GameObject itemObjects = null;
    public GameObject treasureObjects = null;
    /// <summary>
    /// Prefix for every thumbnail URL; both Init and initPauseLayer set it, so either one must run
    /// before openPauseLayer.
    /// </summary>
    string URL_BASE;

    /// <summary>
    /// Must be assigned before Init, which reads its size and position.
    /// </summary>
    public Camera _camera;
    private float _screenX, _screenY;
    private exSprite _sprite;

    private SceneManager sceneManager;
    protected QuestData    questData;
    protected Dictionary<string, object> playData;

    void Start()
    {
    }
    void Update()
    {
    }
    void Awake ()
    {
    }

    /// <summary>
    /// Needs a child named "Bg" carrying an exSprite, and returns this so the call can be chained.
    /// </summary>
    public PauseLayer Init()
    {
        _sprite = gameObject.transform.FindChild("Bg").gameObject.GetComponent<exSprite>();
        
        _screenY = _camera.orthographicSize;
        // Half-width from half-height and aspect ratio: orthographicSize 5 on a 480x800 pixel
        // camera gives _screenX = 5 * 480 / 800 = 3.
        _screenX = _screenY * _camera.pixelWidth / _camera.pixelHeight;
        
        _sprite.scale = new Vector2(_screenX, _screenY);
        
        // Follows the camera in x and y but keeps the overlay's own z.
        transform.position = new Vector3(_camera.transform.position.x, _camera.transform.position.y, transform.position.z);
        
        URL_BASE = Native.getImageBaseUrl();

        return this;
    }

    /// <summary>
    /// ポーズ画面を初期化
    /// </summary>
    public void initPauseLayer(GameObject _bgCamera)
    {
        // _BGCamera is static, so this value is shared by every PauseLayer and the last call wins;
        // GrayScaleStart and GrayScaleEnd need it set first.
        _BGCamera = _bgCamera;
        Confirm.SetActive(false);
        gameObject.SetActive(false);
        // Puts the popup at its parent's origin, 100 units toward negative z from it.
        Confirm.transform.localPosition = new Vector3(0f,0f,-100f);
        URL_BASE = Native.getImageBaseUrl();
    }
    
    /// <summary>
    /// [グレースケール用]このGameObject以外のカメラをグレースケール化
    /// </summary>
    void GrayScaleStart()
    {
        // 背景カメラのGrayscaleEffectコンポーネントを有効化
        GrayscaleEffect grayscaleEffect = _BGCamera.GetComponent<GrayscaleEffect>();
        grayscaleEffect.enabled = true;
    }

    //グレースケールを終了する//
    void GrayScaleEnd()
    {
        // 背景カメラのGrayscaleEffectコンポーネントを無効化
        GrayscaleEffect grayscaleEffect = _BGCamera.GetComponent<GrayscaleEffect>();
        grayscaleEffect.enabled = false;
    }
    
    /// <summary>
    /// ポーズ画面を開く
    /// </summary>
    public void openPauseLayer()
    {
        SystemCommon.Sound.PlaySE("POPUP", -1f, 0f, false);
        GrayScaleStart();
        getQuestData();
        Dictionary<string, object> questInfo = questData.GetQuestData().getHash();
        if( questInfo.ContainsKey("questTitle") ){
            QuestTitle.GetComponent<TextMesh>().text = (string)questInfo["questTitle"];
        }
        if( questInfo.ContainsKey("stageTitle") ){
            StageTitle.GetComponent<TextMesh>().text = (string)questInfo["stageTitle"];
        }
        if( questInfo.ContainsKey("wId") ){
            // The boxed value must be a long; a boxed int here throws InvalidCastException.
            int worldId = (int)((long)questInfo["wId"]);
            string worldStr = string.Empty;
            // Only ids 1, 2 and 3 have a name; any other id writes an empty string.
            if(worldId == 1){
                worldStr = "天界";
            }else if(worldId == 2){
                worldStr = "地上界";
            }else if(worldId == 3){
                worldStr = "魔界";
            }
            
            WorldTitle.GetComponent<TextMesh>().text = worldStr;
        }
        // When playData is non-null it must hold "money", or the lookup throws
        // KeyNotFoundException.
        if( playData != null ){
            GainMoney.GetComponent<TextMesh>().text = playData["money"].ToString();

            if( playData.ContainsKey("treasures") ){
                // The list is scanned three times, once per drop type "c", "i" and "t"; an entry
                // whose id (or no) converts to 0 or less is skipped.
                List<object> treasures = playData["treasures"] as List<object>;
                int num = treasures.Count;

                List<string> uris = new List<string>();
                for(int i = 0; i < num; i++){
                    Dictionary<string, object> info = treasures[i] as Dictionary<string, object>;

                    // このドロップはカード
                    if( info["type"].ToString() == "c" && Convert.ToInt32( info["id"] ) > 0 ){
                        string id = info["id"].ToString();
                        string ev = info["ev"].ToString();

                        // With ev "1" and id "1000001" this gives URL_BASE +
                        // "img/chara/small/1/1000001.jpg".
                        string url = URL_BASE + "img/chara/small/" + ev + "/" + id + ".jpg";
                        
                        uris.Add(url);
                    }
                }

                if( uris != null ){
                    dispCards( uris );
                }

                // A fresh list, so the item pass does not also get the card URLs.
                uris = new List<string>();
                for(int i = 0; i < num; i++){
                    Dictionary<string, object> info = treasures[i] as Dictionary<string, object>;

                    // このドロップはアイテム
                    if( info["type"].ToString() == "i" && Convert.ToInt32( info["id"] ) > 0 ){
                        string id = info["id"].ToString();
                        string url = URL_BASE + "img/item/small/all/" + id + ".png";
                        
                        uris.Add(url);
                    }
                }

                if( uris != null ){
                    dispItems( uris );
                }

                uris = new List<string>();
                for(int i = 0; i < num; i++){
                    Dictionary<string, object> info = treasures[i] as Dictionary<string, object>;

                    // このドロップはトレジャー
                    if( info["type"].ToString() == "t" && Convert.ToInt32( info["no"] ) > 0 ){
                        string no = info["no"].ToString();
                        // aId comes from the quest info rather than the drop entry, so questInfo
                        // must contain "aId" whenever a treasure drop is present.
                        string aId = questInfo["aId"].ToString();
                        string url = URL_BASE + "img/treasure/small/" + aId + "/" + no + ".png";
                        
                        uris.Add(url);
                    }
                }

                if( uris != null ){
                    dispTreasures( uris );
                }
            }
        }
        
        // Shown only after the texts and thumbnails are filled in.
        gameObject.SetActive(true);
    }
    
    /// <summary>
    /// ポーズ画面を閉じる
    /// </summary>
    public void closePauseLayer()
    {
        SystemCommon.Sound.PlaySE("BUTTON_NO", -1f, 0f, false);
        GrayScaleEnd();
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// 確認ポップアップを開く
    /// </summary>
    public void openPopup()
    {
        SystemCommon.Sound.PlaySE("POPUP", -1f, 0f, false);
        Confirm.SetActive(true);
    }
    /// <summary>
    /// 確認ポップアップを閉じる
    /// </summary>
    public void closePopup()
    {
        SystemCommon.Sound.PlaySE("BUTTON_NO", -1f, 0f, false);
        Confirm.SetActive(false);
    }

    /// <summary>
    /// Finds the object named "SceneManager" by name; if it is absent, test data is built instead.
    /// </summary>
    public void getQuestData()
    {
        GameObject scene = GameObject.Find("SceneManager");

        // ゲーム本編
        if( scene != null )
        {    
            sceneManager = scene.GetComponent<SceneManager>();
            
            questData = sceneManager.QuestData;
            playData = questData.playData;
        }else{
            // ポーズ画面単体テスト
            CreateTestData();
        }
    }

    private void CreateTestData(){
        // Loads the DebugController prefab from Resources and sets it to skip server access before
        // asking it for quest data.
        GameObject debugObj = GameObject.Instantiate( Resources.Load("Controller/DebugController") ) as GameObject;
        DebugController debug = debugObj.GetComponent<DebugController>();
        debug.isAccessServer = false;
        debug.CreateData(QuestType.Quest, (QuestData _questData) => {
            questData = _questData;

            playData = questData.playData;
            // Overwrites the money value so the money text has a fixed number.
            playData["money"] = 1234;
            
            List<object> lists = new List<object>();
            Dictionary<string,object> chara = new Dictionary<string, object>();

            chara.Add("type","i");
            chara.Add("id","60");
            chara.Add("num","60");
            lists.Add( chara );
            
            chara = new Dictionary<string, object>();
            chara.Add("type","c");
            chara.Add("id","1000001");
            chara.Add("ev","1");
            lists.Add( chara );
            
            chara = new Dictionary<string, object>();
            chara.Add("type","t");
            chara.Add("aId","1");
            chara.Add("no","1");
            lists.Add( chara );

            // Dictionary.Add throws if playData already contains "treasures".
            playData.Add("treasures",lists);

        });
    }

    /// <summary>
    /// Clones the "Chara" template once per URL in a row and hands each clone and its URL to
    /// TextureManager.
    /// </summary>
    private void dispCards(List<string> urls){
        GameObject defaultObj = cardObjects.transform.FindChild("Chara").gameObject;
        // The thumbnails of an earlier opening are removed before this one's are made.
        foreach( Transform old in cardObjects.transform ){ if( old.name == defaultObj.name + "(Clone)" ) GameObject.Destroy( old.gameObject ); }
        
        int num = urls.Count;
        for( int i = 0 ; i < num ; i++ ){
            // Cards sit 80 units apart: the third card (i = 2) is at x = 160.
            float _offset = i * 80;

            GameObject item = (GameObject)GameObject.Instantiate(defaultObj.gameObject, new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
            item.transform.parent = cardObjects.transform;
            item.transform.localPosition = new Vector3(_offset, 0, -1);
            item.transform.localScale = Vector3.one;
                                item.transform.localRotation = new Quaternion(0f,180f,0f,0f);
            
            TextureManager.Instance.load( item, urls[i], null );
        }
    }
    private void dispItems(List<string> urls){
        GameObject defaultObj = itemObjects.transform.FindChild("Item").gameObject;
        // Same clean-up as dispCards: clones left from an earlier opening are destroyed.
        foreach( Transform old in itemObjects.transform ){ if( old.name == defaultObj.name + "(Clone)" ) GameObject.Destroy( old.gameObject ); }
        
        int num = urls.Count;
        for( int i = 0 ; i < num ; i++ ){
            // Items sit 95 units apart, so i = 2 is at x = 190.
            float _offset = i * 95;

            GameObject item = (GameObject)GameObject.Instantiate(defaultObj.gameObject, new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
            item.transform.parent = itemObjects.transform;
            item.transform.localPosition = new Vector3(_offset, 0, -1);
            item.transform.localScale = Vector3.one;
                                item.transform.localRotation = new Quaternion(0f,180f,0f,0f);
            
            TextureManager.Instance.load( item, urls[i], null );
        }
    }
    private void dispTreasures(List<string> urls){
        GameObject defaultObj = treasureObjects.transform.FindChild("Treasure").gameObject;
        foreach( Transform old in treasureObjects.transform ){ if( old.name == defaultObj.name + "(Clone)" ) GameObject.Destroy( old.gameObject ); }
        
        int num = urls.Count;
        for( int i = 0 ; i < num ; i++ ){
            float _offset = i * 95;

            GameObject item = (GameObject)GameObject.Instantiate(defaultObj.gameObject, new Vector3(0.0f, 0.0f, -1.0f), Quaternion.identity);
            item.transform.parent = treasureObjects.transform;
            // Unlike cards and items, treasure clones sit at z 0 in their parent.
            item.transform.localPosition = new Vector3(_offset, 0, 0);
            item.transform.localScale = Vector3.one;
                                item.transform.localRotation = new Quaternion(0f,180f,0f,0f);
            
            TextureManager.Instance.load( item, urls[i], null );
        }
    }
}
