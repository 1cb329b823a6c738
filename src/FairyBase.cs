/*
 * Drives one figure that drifts across the game layer while fading in and out. A subclass's Init
 * must fill both sprites before StartAnim, which sets their colors at once. StartAnim runs two
 * tweens of equal length on this object: a linear move and a fade. When the move ends, the
 * subclass's OnComplete runs, and touches arrive through OnTouched. StopAnim ends the tweens and
 * destroys the object.
 */
using UnityEngine;
using System.Diagnostics;

public class FairyBase : MonoBehaviour
{
    protected MiniGame1Main m_Controller;
    protected exSprite m_Sprite_Glass;
    protected exSprite m_Sprite_Figure;
    protected bool m_IsTouched;
    protected Stopwatch sw = new Stopwatch ();
	
    public void StartAnim (MiniGame1Main.FairyParam param)
    {
        gameObject.SetActive (true);
        m_Sprite_Glass.color 		= new Color (1, 1, 1, 0);
        m_Sprite_Figure.color		= new Color (1, 1, 1, 0);
        transform.localPosition 	= new Vector3 (param.m_StartPosition.x, param.m_StartPosition.y, transform.localPosition.z);
        // m_MoveTime is in milliseconds, so 900 gives a 0.9 s move and an equally long fade.
        float time = param.m_MoveTime / 1000f;
        iTween.MoveTo (gameObject, iTween.Hash (
            "position", new Vector3 (param.m_EndPosition.x, param.m_EndPosition.y, transform.localPosition.z),
            "time", time,
            "easetype", iTween.EaseType.linear,
            "looptype", iTween.LoopType.none,
            "islocal", true,
            "oncomplete", new System.Action (delegate() {
                OnComplete ();
            })
        ));
        iTween.ValueTo (gameObject, iTween.Hash (
            "from", 0f,
            "to", 10.0f,
            "time", time,
            "easetype", iTween.EaseType.easeInOutQuad,
            "onupdate", new System.Action<float> (delegate(float nowValue) {
                // The fade value runs from 0 to 10. Below 1 it is the alpha, so the figure fades
                // in. Between 1 and 9 alpha holds at 1. Above 9 alpha is 10 minus the value, so
                // 9.5 gives 0.5.
                Color fadeColor = new Color (1, 1, 1, 1);
                if (nowValue < 1) {
                    fadeColor = new Color (1, 1, 1, nowValue);
                } else if (nowValue > 9) {
                    fadeColor = new Color (1, 1, 1, 10 - nowValue);
                }
                m_Sprite_Glass.color		= fadeColor;
            m_Sprite_Figure.color		= fadeColor;
            })
        ));
        sw.Start ();
    }
	
    public void StopAnim ()
    {
        iTween.Stop (gameObject);
        Object.Destroy (gameObject);
    }
	
    public virtual void Init ()
    {
    }
	
    protected virtual void OnComplete ()
    {
    }
	
    public virtual void OnTouched ()
    {
    }
}
