/*
 * A FairyBase that reports success when its move finishes untouched and failure when touched. Init
 * finds the MiniGame1Main on GameController and the Glass and Figure sprites. m_IsTouched makes
 * only the first touch count and keeps a later OnComplete from reporting success.
 */
using UnityEngine;

public class Skull : FairyBase
{
    public override void Init ()
    {
        m_Controller		= GameObject.Find ("GameController").GetComponent<MiniGame1Main>();
        m_Sprite_Glass		= transform.FindChild ("Glass").GetComponent<exSprite>();
        m_Sprite_Figure	= transform.FindChild ("Figure").GetComponent<exSprite>();
    }

    protected override void OnComplete ()
    {
        if (m_IsTouched) {
            return;
        }
        m_Controller.Success ();
        Destroy (gameObject);
    }

    public override void OnTouched ()
    {
        if (m_IsTouched) {
            return;
        }
        m_IsTouched = true;
        SystemCommon.Sound.StopSE("SE_MINIGAME_HIT_SKULL", 0f);
        SystemCommon.Sound.PlaySE ("SE_MINIGAME_HIT_SKULL", -1, 0, false);
        // Ends the move and fade tweens so only SkullAnim's tween drives the sprite.
        iTween.Stop (gameObject);
        m_Controller.Failed ();
        m_Sprite_Glass.gameObject.SetActive (false);
        SkullAnim ();
    }

    void SkullAnim ()
    {
        m_Sprite_Figure.SetSprite (m_Sprite_Figure.atlas, m_Sprite_Figure.atlas.GetIndexByName ("skullL"), false);
        m_Sprite_Figure.color = new Color (1, 1, 1, 1);
        iTween.ValueTo (gameObject, iTween.Hash (
			"from", 0f,
			"to", 1.0f,
			"time", 2.0f,
			"easetype", iTween.EaseType.linear,
			"onupdate", new System.Action<float> (delegate(float nowValue) {
        // Over 2 s, alpha 1.6 minus the value stays at or above 1 until 0.6 and ends at 0.6. Scale
        // grows from 1 to 2, and then the object is destroyed.
        m_Sprite_Figure.color = new Color (1, 1, 1, 1.6f - nowValue);
        m_Sprite_Figure.scale = Vector2.one * (1.0f + nowValue);
        }),
        "oncomplete", new System.Action (delegate() {
        Destroy (gameObject);
        })
        ));
    }
}
