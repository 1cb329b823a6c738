/*
 * Runs one fairy-in-a-glass target for the minigame. Init picks a random fairy and glass sprite
 * and links to the scene's MiniGame1Main controller. The first touch records the stopwatch time,
 * reports success and starts tweens that break the glass and fly the fairy away. If OnComplete
 * fires before any touch, it reports a failure instead. The m_IsTouched flag makes only the first
 * touch count and stops OnComplete failing a fairy that was caught.
 */
using System;
using System.Linq;
using UnityEngine;

public class Fairy : FairyBase
{
	exSprite m_Sprite_Sparkle;

	/// <summary>
	/// フェアリー番号
	/// </summary>
	int m_FairyId;

	/// <summary>
	/// グラス番号
	/// </summary>
	int m_GlassId;

	/// <summary>
	/// 初期化処理
	/// </summary>
	public override void Init()
	{
		m_Controller = GameObject.Find("GameController").GetComponent<MiniGame1Main>();

		m_Sprite_Glass = base.transform.FindChild( "Glass" ).GetComponent<exSprite>();
		m_Sprite_Figure = base.transform.FindChild( "Figure" ).GetComponent<exSprite>();
		m_Sprite_Sparkle = base.transform.FindChild( "Sparkle" ).GetComponent<exSprite>();

		// Range with ints excludes the upper bound, so the fairy id is 1 to 3 and the glass id is
		// 1 to 2.
		m_FairyId = UnityEngine.Random.Range( 1, 4 );
		m_GlassId = UnityEngine.Random.Range( 1, 3 );

		exAtlas atlas = m_Sprite_Glass.atlas;
		m_Sprite_Glass.SetSprite( atlas, atlas.GetIndexByName( "glass" + m_GlassId ) );
		// The figure's sprite is looked up in the glass sprite's atlas.
		m_Sprite_Figure.SetSprite( atlas, atlas.GetIndexByName( "fairy" + m_FairyId ) );
	}

	protected override void OnComplete()
	{
		// A fairy that was caught is left for its catch tween to destroy.
		if( m_IsTouched == true ) return;
		m_Controller.Failed();
		GameObject.Destroy( this.gameObject );
	}

	public override void OnTouched()
	{
		if( m_IsTouched == true ) return;
		m_IsTouched = true;

		// タイム計測
		sw.Stop();
		m_Controller.SetPlayTime( sw.ElapsedMilliseconds );
		sw.Reset();

		// コンボ判定
		SystemCommon.Sound.StopSE( "SE_MINIGAME_HIT_FAIRY" );
		SystemCommon.Sound.PlaySE( "SE_MINIGAME_HIT_FAIRY" );
		m_Controller.Success();

		// This must come before GlassAnim, which tweens this same object; otherwise the new tween
		// would be stopped too.
		iTween.Stop( this.gameObject );
		GlassAnim();
		FairyAnim();
	}

	/// <summary>
	/// フェアリーいない時のガラスアニメ
	/// </summary>
	void GlassAnim()
	{
		m_Sprite_Glass.color = new Color( 1,1,1,1 );
		m_Sprite_Sparkle.gameObject.SetActive( true );
		// Over 0.5 s, the glass fades from alpha 1 to 0 and grows to 1.5x. The sparkle grows to 2x
		// while its alpha goes from 1.5 to 0.5.
		iTween.ValueTo( this.gameObject, iTween.Hash( new object[]{"from", 0.0f,
			"to", 1.0f, "time", 0.5f, "easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((nowValue) =>
				{
					m_Sprite_Glass.color = new Color( 1, 1, 1, 1 - nowValue );
					m_Sprite_Glass.scale = Vector2.one * ( 1 + (nowValue / 2) );
					// キラキラ
					m_Sprite_Sparkle.scale = Vector2.one * ( 1 + nowValue );
					m_Sprite_Sparkle.color = new Color( 1, 1, 1, 1.5f - nowValue );
				}
			),
			"oncomplete", (Action)(() =>
				{
					// Only the glass and sparkle go here; the figure's own catch tween removes the fairy.
					GameObject.Destroy( m_Sprite_Glass.gameObject );
					GameObject.Destroy( m_Sprite_Sparkle.gameObject );
				}
			)
		}));
	}

	/// <summary>
	/// フェアリー捕まえた時の演出
	/// </summary>
	void FairyAnim()
	{
		// For example, fairy id 2 switches to the sprite "fairy2fry".
		m_Sprite_Figure.SetSprite( m_Sprite_Figure.atlas, m_Sprite_Figure.atlas.GetIndexByName( "fairy" + m_FairyId + "fry"  ) );
		m_Sprite_Figure.color = new Color( 1,1,1,1 );

		// ランダムに移動し、フェードアウトさせてキャラクターを削除
		int moveX = UnityEngine.Random.Range(-200, 200);
		// The offset ranges from -200 to 199 on each axis.
		int moveY = UnityEngine.Random.Range(-200, 200);

		iTween.MoveBy( m_Sprite_Figure.gameObject, iTween.Hash(
			new object[]{
				"amount", new Vector3( moveX, moveY, 0 ), "time", 1.0f, "easetype", iTween.EaseType.linear, "looptype", iTween.LoopType.none, "islocal",true,
				"oncomplete", (Action)(() =>
					{
						GameObject.Destroy( this.gameObject );
					}
				)
			})
		);

		// This fade takes the same 1 s as the move, so the fairy is fully transparent when the
		// move destroys it.
		iTween.ValueTo( m_Sprite_Figure.gameObject, iTween.Hash( new object[]{"from", 1.0f,
			"to", 0.0f, "time", 1.0f, "easetype", iTween.EaseType.linear,
			"onupdate", (Action<float>)((nowValue) =>
				{
					m_Sprite_Figure.color = new Color( 1, 1, 1, nowValue );
				}
			)
		}));
	}
}
