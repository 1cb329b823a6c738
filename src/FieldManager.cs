/*
 * Builds a scrolling field from numeric field data: Init picks one of four field prefabs and its
 * two texture URLs from the model id, creates six copies of the prefab spaced 180 units apart in
 * z, loads textures for the first copy and hands its materials to the rest, adds an optional
 * background, and starts OnUpdate. OnUpdate moves the copies forward and sends any copy past z 10
 * behind its neighbour, so the six form an endless conveyor. Reset destroys the background and the
 * copies.
 */
using UnityEngine;
using System.Collections.Generic;

public class FieldManager : Singleton<FieldManager> {
    private const float SPEED = 160f;
    private const int FIELDMODEL_SOUGEN = 1;
    private const int FIELDMODEL_SHINRIN = 2;
    private const int FIELDMODEL_DANGEON = 3;
    private const int FIELDMODEL_HYOUGA = 4;
    private GameObject fieldBgObj;
    /// <summary>
    /// Six pieces of 180 units each; the wrap step in OnUpdate relies on this spacing.
    /// </summary>
    private GameObject[] fieldObject = new GameObject[6];

    void Start() {
    }

    void Update() {
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public FieldManager Init(int wId, Dictionary<string, object> fieldData) {
        // Each entry is turned to text and parsed, so a missing key or non-numeric value throws
        // before anything is created.
        int model = int.Parse(fieldData["model"].ToString());
        int bg = int.Parse(fieldData["bg"].ToString());
        int tex = int.Parse(fieldData["tex"].ToString());

        int bt = int.Parse(fieldData["bt"].ToString());

        string objectUrl = null;
        string fieldTexUrl = null;
        string[] fieldTexUrls = null;

        switch (model) {
            case FIELDMODEL_SOUGEN :
                objectUrl = "Models/FLD05_sougen";
                fieldTexUrls = new string[] {
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-earth.png", Native.getImageBaseUrl(), model, wId, tex),
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-grass.png", Native.getImageBaseUrl(), model, wId, tex)
					};
                break;
            case FIELDMODEL_SHINRIN :
                objectUrl = "Models/FLD03_shinrin";
                fieldTexUrls = new string[] {
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-tree.png", Native.getImageBaseUrl(), model, wId, tex),
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-earth.png", Native.getImageBaseUrl(), model, wId, tex)
					};
                break;
            case FIELDMODEL_DANGEON :
                objectUrl = "Models/FLD00_danjon";
                fieldTexUrls = new string[] {
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-yuka.png", Native.getImageBaseUrl(), model, wId, tex),
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-kabe.png", Native.getImageBaseUrl(), model, wId, tex)
					};
                break;
            case FIELDMODEL_HYOUGA :
                objectUrl = "Models/FLD04_hyouga";
                // The ice model loads only the second material's texture; the first slot is null.
                fieldTexUrls = new string[] {
						null,
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-earth.png", Native.getImageBaseUrl(), model, wId, tex)
					};
                break;
            // Unknown model ids fall back to the grassland prefab and textures, and model is reset
            // to 1 so the background URL below uses the same folder.
            default:
                objectUrl = "Models/FLD05_sougen";
                fieldTexUrls = new string[] {
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-earth.png", Native.getImageBaseUrl(), 1, wId, tex),
						string.Format("{0}/img/quest/field/{1:G}/{2:G}/t{3:G}-grass.png", Native.getImageBaseUrl(), 1, wId, tex)
					};
                model = FIELDMODEL_SOUGEN;
                break;
        }

        //オブジェクト作成
        int start = 0;
        fieldObject[start] = (GameObject)Instantiate(Resources.Load(objectUrl) as GameObject);
        fieldObject[start].transform.parent = this.gameObject.transform;
        fieldObject[start].transform.position = Vector3.zero;

        if (fieldTexUrls != null) {
            TextureManager.Instance.Load(fieldObject[start].renderer.materials, fieldTexUrls);
        }

        for (int i = (start + 1); i < fieldObject.Length; i++) {
            fieldObject[i] = (GameObject)Instantiate(Resources.Load(objectUrl) as GameObject);
            fieldObject[i].transform.parent = this.gameObject.transform;
            fieldObject[i].transform.position = new Vector3(0f, 0f, (180f * i));

            if (fieldTexUrls != null) {
                // Copies reuse the first piece's material array instead of requesting their own
                // textures.
                fieldObject[i].renderer.materials = fieldObject[start].renderer.materials;
            }
        }

        // BG
        if (bg > 0) {
            fieldBgObj = (GameObject)Instantiate(Resources.Load("Models/FLD_haikei"));
            fieldBgObj.transform.parent = this.gameObject.transform;

            var url = string.Format("{0}img/quest/field/{1:G}/{2:G}/bg{3:G}.png", Native.getImageBaseUrl(), model, wId, bg);
            TextureManager.Instance.Load(fieldBgObj.renderer.materials, new string[]{ url });
        }

        // 背景スクロール
        StartCoroutine ("OnUpdate");

        return this;
    }

    /// <summary>
    /// Each call moves all pieces forward by deltaTime × 160, then moves any piece whose local z is
    /// above 10 to 180 behind the piece before it in the array, wrapping index 0 to 5. With the
    /// manager at the origin, pieces start at z 0, 180 … 900, so the first pass leaves piece 0 and
    /// re-chains pieces 1 to 5 to about −180, −360 … −900 behind it.
    /// </summary>
    public void OnUpdate() {
        // フィールドのスクロール
        for (int i = 0; i < fieldObject.Length; i++) {
            fieldObject[i].transform.localPosition += Vector3.forward * Time.deltaTime * SPEED;
        }

        // フィールド循環
        for (int i = 0; i < fieldObject.Length; i++) {
            if (fieldObject[i].transform.localPosition.z > 10) {
                int prev = (i - 1);
                if (prev < 0) {
                    prev = fieldObject.Length - 1;
                }
                fieldObject[i].transform.localPosition = new Vector3(fieldObject[prev].transform.localPosition.x, fieldObject[prev].transform.localPosition.y, fieldObject[prev].transform.localPosition.z - 180);
            }
        }
    }

    public void Reset() {
        if (fieldBgObj != null) {
            Destroy(fieldBgObj);
        }
        for (int i = 0; i < fieldObject.Length; i++) {
            Destroy(fieldObject[i]);
        }
    }
}
