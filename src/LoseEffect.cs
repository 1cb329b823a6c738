/*
 * Plays a defeat effect. A red overlay fades in, the battle camera turns grayscale, and the
 * overlay fades back out; then a logo drops into place and the camera shakes. Init must run first,
 * as it fetches the grayscale effect, sprite and RedBG child that StartEffect's tweens use.
 */
using UnityEngine;
using System;

public class LoseEffect : MonoBehaviour
{
    private const float INIT_LOGO_POSITION_Y = 5000f;
    private const float OFFSET_LOGO_POSITION_Y = -5000f;
    private const float COLOR_BASE = 0.8f;

    private CameraManager cameraManager;
    private float logoPositionY;

    private exSprite redBG;
    private exSprite sprite;
    private GrayscaleEffect grayScale;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public LoseEffect Init(CameraManager cameraManager) {
        this.cameraManager = cameraManager;
        GameObject gameObj = cameraManager.battleCameraObject;
        logoPositionY = LoseEffect.INIT_LOGO_POSITION_Y;
        // The grayscale component is taken from the battle camera and held off until the first
        // tween ends.
        grayScale = gameObj.GetComponent<GrayscaleEffect> ();

        grayScale.enabled = false;
        sprite = gameObject.GetComponent<exSprite>();
        redBG = this.transform.FindChild("RedBG").GetComponent<exSprite>();

        // Both sprites start fully transparent.
        sprite.color = new Color(1f, 1f, 1f, 0f);
        redBG.color = new Color(COLOR_BASE, COLOR_BASE, COLOR_BASE, 0f);

        return this;
    }

    /// <summary>
    /// Three iTween value tweens are chained by delays: red in over 0–1 s, red out over 1–2 s, and
    /// logo over 2–2.5 s. The logo's delay is 1 + 0 + 1 = 2 and it lasts logoBdelay.
    /// </summary>
    public void StartEffect( Action callback = null ){

        float redBgBtime = 1f;
        float redBgBdelay = 0.0f;
        float logoBtime = 1f;
        float logoBdelay = 0.5f;

        iTween.ValueTo(gameObject, iTween.Hash("from", 0f, "to", 1f, "time", redBgBtime,
            "easetype", iTween.EaseType.easeInQuart, "onupdate", (System.Action<float>)((float nowValue) => {
                redBG.color = new Color( LoseEffect.COLOR_BASE, LoseEffect.COLOR_BASE, LoseEffect.COLOR_BASE, nowValue );
            }),"oncomplete", (System.Action)(() => {
                grayScale.enabled = true;
            })));

        iTween.ValueTo(gameObject, iTween.Hash("delay", redBgBtime + redBgBdelay, "from", 0f, "to", 1f, "time", logoBtime,
            "easetype", iTween.EaseType.easeOutQuart, "onupdate", (System.Action<float>)((float nowValue) => {
                // Alpha goes from 0.75 at the start down to 0, so the overlay steps down from
                // fully opaque before it fades.
                redBG.color = new Color( LoseEffect.COLOR_BASE, LoseEffect.COLOR_BASE, LoseEffect.COLOR_BASE, ( 1.0f - nowValue ) *3f/4f );
            }),"oncomplete", (System.Action)(() => {
            })));

        iTween.ValueTo(gameObject, iTween.Hash("delay", redBgBtime + redBgBdelay + logoBtime, "from", 0f, "to", 1f, "time", logoBdelay,
            "easetype", iTween.EaseType.easeOutQuart, "onupdate", (System.Action<float>)((float nowValue) => {
                sprite.color = new Color( LoseEffect.COLOR_BASE, LoseEffect.COLOR_BASE, LoseEffect.COLOR_BASE, nowValue );
                // Y moves from 5000 to 5000 + 1 × −5000 = 0 as nowValue goes from 0 to 1.
                gameObject.transform.localPosition = new Vector3( gameObject.transform.localPosition.x , LoseEffect.INIT_LOGO_POSITION_Y + nowValue*LoseEffect.OFFSET_LOGO_POSITION_Y , gameObject.transform.localPosition.z );
            }),"oncomplete", (System.Action)(() => {
                // The shake and the callback come only after the logo has landed.
                cameraManager.DamageShake(30, 0.3f);
                if( callback!=null ){
                    callback();
                }
            })));
    }
}
