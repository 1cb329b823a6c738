/*
 * Drives the visual effects of one map square. It finds or creates a CharaEffects child and an
 * EffectCondition child on first use, then plays attack, damage, critical and skill animations on
 * them, passing posY, side and sc along. Skill sequences are timed by scheduling closures through
 * Singleton<AppCommon>.SetTimeout, and setEffectSkillInvoke returns the length of its camera
 * sequence so the caller can wait for it. ReceiveSkill picks animations and sounds from the skill
 * kind (skillId / 100), changes the target chara's HP or buffs according to the at code, and
 * schedules the optional callback after the longest wait it chose.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/*
 *  マップの状態を遷移するクラス
 */
public class Square : MonoBehaviour {

    /// <summary>
    /// Grid coordinates: they form the "square{posY}{posX}" name used by the static lookups. posY
    /// also sets the depth of spawned children and is passed to every PlayAnimation call.
    /// </summary>
    public int		posX;
    public int		posY;

    public CharaEffectController charaEffectsClass
    {
        get
        {
            // The result is cached after the first access. An existing child named "CharaEffects"
            // is reused, and setCharaEffects spawns one only when none is found, so repeated calls
            // never duplicate it.
            if( m_charaEffectClass == null ) {
                Transform tf = gameObject.transform.Find( "CharaEffects" );
                GameObject ef = tf == null ? setCharaEffects() : tf.gameObject;
                m_charaEffectClass = ef.GetComponent<CharaEffectController>();
            }
            return m_charaEffectClass;
        }
    }

    private CharaEffectController m_charaEffectClass = null;

    /// <summary>
    /// Same lazy find-or-create pattern as charaEffectsClass, but it returns the GameObject itself,
    /// which ReceiveSkill activates.
    /// </summary>
    public GameObject effectCondition
    {
        get
        {
            if( m_effectCondition == null ) {
                Transform tf = gameObject.transform.Find( "EffectCondition" );
                GameObject ef = tf == null ? setEffectCondition() : tf.gameObject;
                m_effectCondition = ef;
            }
            return m_effectCondition;
        }
    }

    private GameObject m_effectCondition = null;

    /// <summary>
    /// side is tested against 1, and so is sc. Each test becomes a boolean flag in every
    /// PlayAnimation call on this square.
    /// </summary>
    public int	    side;
    public int      sc;

    GameObject setCharaEffects()
    {   
        // Depth grows with the row. For posY 0, z is 5 and the child's local z is 6; for posY 3, z
        // is 20 and local z is 21.
        float z = (posY + 1) * 5;
        GameObject row = this.gameObject;
        GameObject prefab = (GameObject)Resources.Load("Prefabs/CharaEffects");
        GameObject go = (GameObject)Instantiate( prefab,new Vector3(0,0,0), Quaternion.identity );
        // The name must match the Find in charaEffectsClass; otherwise each new Square instance
        // would spawn another copy instead of reusing this child.
        go.name = "CharaEffects";
        go.transform.parent	= row.transform;
        go.transform.localPosition = new Vector3( 0f, 20f, z + 1f );
        go.transform.localScale = new Vector3(1f,1f,1f);
        return go;
    }

    GameObject setEffectCondition()
    {   
        // Uses a steeper step than CharaEffects. For posY 2, z is 60 and the local z is 61.
        float z = (posY + 1) * 20;
        GameObject row = this.gameObject;
        GameObject prefab = (GameObject)Resources.Load("Prefabs/EffectCondition");
        GameObject go = (GameObject)Instantiate(prefab,new Vector3(0,0,0), Quaternion.identity);
        go.name = "EffectCondition";
        go.transform.parent	= row.transform;
        go.transform.localPosition = new Vector3( -20.75294f, 0f, z + 1f );
        go.transform.localScale = new Vector3(1f,1f,1f);
        return go;
    }

    public void setSide(int side)
    {
        this.side = side;
    }

    // キャラの大中小
    public void setScale(int sc)
    {
        this.sc = sc;
    }

    //---------------------------------
    // Chara クラスを引っ張る
    //---------------------------------
  	public static Square getComponentFromChara (Chara chara)
    {
        // Square objects must be named "square{posY}{posX}", Y first; if none is found,
        // GetComponent throws on the null result.
        return GameObject.Find("square" + chara.posY + "" + chara.posX).GetComponent<Square>();
 	}

    //---------------------------------
    // posX と posY からComponent取得
    //---------------------------------
    public static Square getComponentFromXY (int posX, int posY)
    {
        // Y comes before X in the name, so posX 2 with posY 1 looks up "square12".
        return GameObject.Find("square" + posY + "" + posX).GetComponent<Square>();
 	}

    //-----------------------------------------
    // 攻撃エフェクトを設定
    //-----------------------------------------
    public void setEffectAttack(int type)
    {
        // The type is appended to the clip name, so type 2 plays "Attack2".
        charaEffectsClass.PlayAnimation("Attack" + type, posY, side == 1, sc != 1 );
    }

    //-----------------------------------------
    // 防御エフェクトを設定
    //-----------------------------------------
    public void setEffectDefense(int type)
    {
        // Same scheme as attacks: type 3 plays "Damage3".
        charaEffectsClass.PlayAnimation("Damage" + type, posY, side == 1, sc != 1);
    }

    //-----------------------------------------
    // スキル発動エフェクトを設定
    //-----------------------------------------
    public float setEffectSkillInvoke(Chara fromChara, List<Chara> toCharas)
    {

        // チャージ系
        charaEffectsClass.PlayAnimation("Charge", posY, side == 1, sc != 1);

        // 全体カメラ動作の時間
        float result = 0f;

        // The filter overlay's world Z is the reference depth. Charas are moved to that Z minus 1
        // so they draw in front of the overlay while it is faded in.
        Filter filter    = GameObject.Find("FilterLayer/Filter").GetComponent<Filter>();

        // 全体カメラ対象Zの取得
        Vector3 filterPos = filter.gameObject.transform.position;
        float filterPosZ = filterPos.z;

        Dictionary<string, Vector3> charaStillPos   = new Dictionary<string, Vector3>();     // hitStop復帰用
        Dictionary<string, Vector3> charaDefLocalPos = new Dictionary<string, Vector3>();    // ローカルポジション復帰用

        Vector3 t;
        Vector3 charaStillPosition;
        Vector3 charaStillLocalPosition;

        #region camera control
        // 発動キャラを一番近くに移動させて黒で表示する。
        iTween.Stop(fromChara.charaStill);
        // The iTween.Stop just above halts running tweens on the still, so they cannot overwrite
        // the position and color set here.
        fromChara.charaStill.renderer.material.color = new Color(0, 0, 0, 1f);
        t = fromChara.charaStill.transform.position;
        charaStillPos[fromChara.id] = t;
        charaStillPosition = t;
        charaStillPosition.z = filterPosZ - 1;
        fromChara.charaStill.transform.position = charaStillPosition;

        // Local x and y snap back to the chara's defPos, while the local z produced by the world
        // move is kept. The chara stands at its home spot but stays in front of the filter.
        t = fromChara.defPos;
        charaDefLocalPos[fromChara.id] = t;
        charaStillLocalPosition = t;
        t = fromChara.charaStill.transform.localPosition;
        charaStillLocalPosition.z = t.z;
        fromChara.charaStill.transform.localPosition = charaStillLocalPosition;

        int cnt = toCharas.Count;
        for (int _i = 0; _i < cnt; _i++)
        {

            Chara chara = toCharas[_i];
            // The invoker was already moved above. Skipping it here keeps its saved defPos entry
            // from being processed twice.
            if (chara.id == fromChara.id)
            {
                continue;
            }

            iTween.Stop(chara.charaStill);
            // 回転保存
            chara.charaStill.transform.localRotation = chara.qt;
            // 黒で表示＆ZINDEXを最上位に表示
            chara.charaStill.renderer.material.color = new Color(0, 0, 0, 1f);

            t = chara.charaStill.transform.position;
            charaStillPos[chara.id] = t;
            charaStillPosition = t;
            charaStillPosition.z = filterPosZ - 1;
            chara.charaStill.transform.position = charaStillPosition;

            t = chara.defPos;
            charaDefLocalPos[chara.id] = t;
            charaStillLocalPosition = t;
            t = chara.charaStill.transform.localPosition;
            charaStillLocalPosition.z = t.z;
            chara.charaStill.transform.localPosition = charaStillLocalPosition;
        }

        // Timeline: at 0 the invoker turns grey and the filter fades to translucent white. At 1.4
        // the filter fades out, the invoker turns black again and shows its shadow effect. At 1.5
        // local positions are restored.
        Singleton<AppCommon>.GetInstance().SetTimeout(() =>
        {
            fromChara.charaStill.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, 1f);
            filter.FadeTo(0.2f, new Color(1f, 1f, 1f, 0.8f));
        }, 0);

        // result accumulates the delays: 0.2 fade plus 1.2 hold gives 1.4 for the fade-out, and
        // 0.1 more gives 1.5, the value returned.
        result += 0.2f;

        // 一瞬暗く
        result += 1.2f;


        Singleton<AppCommon>.GetInstance().SetTimeout(() =>
        {
            filter.FadeTo(0.1f, new Color(1f, 1f, 1f, 0f));
            fromChara.charaStill.renderer.material.color = new Color(0f, 0f, 0f, 1f);
            fromChara.showShadowEffect();
        }, result);

        result += 0.1f;


        Singleton<AppCommon>.GetInstance().SetTimeout(() =>
        {
            // Restores the full defPos, including z, so every moved chara returns behind the
            // filter depth.
            fromChara.charaStill.transform.localPosition = charaDefLocalPos[fromChara.id];
            cnt = toCharas.Count;
            for (int _i = 0; _i < cnt; _i++)
            {
                Chara chara = toCharas[_i];
                if (chara.id == fromChara.id)
                {
                    continue;
                }
                chara.charaStill.transform.localPosition = charaDefLocalPos[chara.id];
            }
        }, result);
        #endregion

        return result;
    }

    //------------------------------------------
    // スキル発動を設定
    //------------------------------------------
    public void setEffectSkill(int skillId, float waitTime)
    {
        // Skill ids group by hundreds: 1203 gives kind 12. Only kind 12 has an effect here; other
        // kinds do nothing.
        int skillKind = skillId / 100;
        switch (skillKind)
        {
			case 12:    // ビーム
			    SystemCommon.Sound.StopSE("BEAM");
				SystemCommon.Sound.PlaySE("BEAM");
				Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
					charaEffectsClass.PlayAnimation("SkillBeam", posY, side == 1, sc != 1);
				},0.3f);
				// After 0.8, ten shakes are scheduled at relative delays 0, 0.2 … 1.8. blinkTime
				// is passed by value at each call, so each shake keeps its own delay.
				Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
					float blinkTime = 0f;
					float intervalTime = 0.2f;
                    for (var i = 0; i < 10; i++ ) {
					Singleton<AppCommon>.GetInstance().SetTimeout(() => {
						charaEffectsClass.SkillShake(20, 0.2f);	
					}, blinkTime);
						blinkTime += intervalTime;
					}
				},0.8f);
                break;
		}
    }

    //-----------------------------------------
    // スキルの効果を設定（ダメージなど）
    //-----------------------------------------
    public void ReceiveSkill(int skillId, string at, int amount, string amountString, int turn, Chara fromChara,  Chara targetChara, Action callback = null)
    {
        // 効果表示する？
        bool dispCondition = false;

        string anim = string.Empty;

        // Kinds 1 to 8 play stat animations and show the condition display. Kinds 10, 13 and 14
        // are single attacks, 11 is flare, and 12 is handled by setEffectSkill.
        int skillKind = skillId / 100;
        switch (skillKind)
        {
            case 1:
                anim = "SkillHp";
                dispCondition = true;
                break;

            case 2:
				anim = "SkillHp";
                dispCondition = true;
                break;

            case 3:
				anim = "SkillUp";
                dispCondition = true;
                break;

            case 4:
				anim = "SkillDown";
                dispCondition = true;
                break;

            case 5:
				anim = "SkillUp";
                dispCondition = true;
                break;

            case 6:
				anim = "SkillDown";
                dispCondition = true;
                break;

            case 7:
				anim = "SkillUp";
                dispCondition = true;
                break;

            case 8:
				anim = "SkillDown";
                dispCondition = true;
                break;

            case 10: // 浮遊属性
				anim = "SkillSingleAttack3";
                break;
            case 11:   // フレア
				anim = "SkillPillarOfFire";

				// Five pillars start at cumulative random gaps between 0.4 and 0.7, and each
				// shakes 0.4 after it starts. For example, gaps 0.5 then 0.6 start pillars at 0,
				// 0.5 and 1.1.
				float time = 0;
				SystemCommon.Sound.StopSE("BOM4");
				SystemCommon.Sound.PlaySE("BOM4");

				for(var i = 0; i < 5; i ++) {
					float intervalTime = Singleton<AppCommon>.I().getRandomNumber(0.4f, 0.7f);
                    Singleton<AppCommon>.GetInstance().SetTimeout(() =>
                    {
                        charaEffectsClass.PlayAnimation("SkillPillarOfFire", posY, side == 1, sc != 1);
                        Singleton<AppCommon>.GetInstance().SetTimeout(() => {
                            charaEffectsClass.SkillShake(20, 0.2f);	
                        }, 0.4f);
                    }, time);
                	time += intervalTime;

				}
                break;

			case 12:    // ビーム
                break;
			case 13:    // オーロラ

				// Aurora plays SkillAttack2 now and again at 0.4, on top of the SkillSingleAttack2
				// animation played after the switch.
				anim = "SkillSingleAttack2";
				charaEffectsClass.PlayAnimation("SkillAttack2", posY, side == 1, sc != 1);
				Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
					charaEffectsClass.PlayAnimation("SkillAttack2", posY, side == 1, sc != 1);
				},0.4f);
				Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
					SystemCommon.Sound.StopSE("ATTACK4");
					SystemCommon.Sound.PlaySE("ATTACK4");
					charaEffectsClass.SkillShake(40, 0.1f);
				},0f);
				// tween(j) for j = 1 to 4 schedules ATTACK4 with a shake at 0.1, 0.3, 0.5 and 0.7,
				// and ATTACK5 at 0.2, 0.4, 0.6 and 0.8. Passing i + 1 as a parameter fixes each
				// delay.
				for (var i = 0; i < 4; i++) {
					System.Action<int> tween = (_j) => {
						Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
							SystemCommon.Sound.StopSE("ATTACK4");
							SystemCommon.Sound.PlaySE("ATTACK4");
							charaEffectsClass.SkillShake(40, 0.1f);
						}, 0.2f * _j - 0.1f);
						Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
							SystemCommon.Sound.StopSE("ATTACK5");
							SystemCommon.Sound.PlaySE("ATTACK5");
						}, 0.2f * _j);
					};
					tween(i + 1);
				}
                break;
            case 14:    // スライスアンドダイス
				anim = "SkillSingleAttack1";
                break;

		}

		// Flare (kind 11) plays its pillars in the loop above and beam (kind 12) through
		// setEffectSkill, so neither plays a single animation here.
		if( !( skillId / 100 == 11 || skillId / 100 == 12))
		{
			charaEffectsClass.PlayAnimation(anim, posY, side == 1, sc != 1);	
		}

		// Decides when the callback runs. The display branch and the damage branches below
		// overwrite it, and the last assignment wins.
		float waitTime = 0f;


        // The condition object is activated at once and its text appears after 1. That delay is
        // fixed at 1 before any at branch changes waitTime.
        if (dispCondition)
        {
			waitTime = 1f;
			// True for kinds 1, 2, 3, 5 and 7, false for the Down kinds 4, 6 and 8.
			bool isUp = (anim == "SkillUp" || anim == "SkillHp");
            effectCondition.SetActive(true);
            Singleton<AppCommon>.GetInstance().SetTimeout(() =>
            {
				effectCondition.GetComponent<EffectCondition>().disp(at, isUp, amountString);
            }, waitTime);

        }

        if(targetChara != null)
        {
            // 反映処理
            List<Chara.Buf> bufList = null;
            int damage = amount;
            // "h" adds amount to HP immediately. "a", "d" and "s" select a buff list. The attack
            // codes compute damage and subtract it in timed hits, and any other code changes
            // nothing.
            switch (at)
            {

                // 攻撃加算
                case "h":
                    targetChara.addHp(amount);
                    break;

                case "a":
					bufList = targetChara.aBuf;
                    break;

                // 防御増減
                case "d":
					bufList = targetChara.dBuf;
                    break;

                // 速度増減
                case "s":
					bufList = targetChara.sBuf;
                    break;
                case "singleAttack3":
					waitTime = 0.7f;
					// A single hit lands at 0.5; the callback waits 0.7, so it runs after the HP
					// change.
					damage = calcSkillAttackValue(fromChara, targetChara, amount);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage);
					},0.5f);
                	break;
                case "fireDamage":
					waitTime = 2.5f;

					// Four quarter hits land at 0.5, 1.0, 1.5 and 2.0, with the callback at 2.5.
					// For example, damage 100 gives four hits of 25. Only the last hit omits the
					// true argument.
					damage = calcSkillAttackValue(fromChara, targetChara, amount);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4, true);
					},0.5f);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4, true);
					},1.0f);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4, true);
					},1.5f);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4);
					},2.0f);
                	break;
                case "beamDamage":
					waitTime = 1.9f;

					// Same four-hit split as fire, timed at 0.2, 0.7, 1.2 and 1.7, with the
					// callback at 1.9.
					damage = calcSkillAttackValue(fromChara, targetChara, amount);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4, true);
					},0.2f);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4, true);
					},0.7f);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4, true);
					},1.2f);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage / 4);
					},1.7f);
                	break;
                case "singleAttack2":
					waitTime = 0.7f;

					damage = calcSkillAttackValue(fromChara, targetChara, amount);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage);
					},0.5f);
                	break;
                case "singleAttack1":
					waitTime = 0.7f;
					damage = calcSkillAttackValue(fromChara, targetChara, amount);
                    // The target is tinted light grey immediately, before the delayed hit.
                    targetChara.charaStill.renderer.material.color = new Color(0.9f, 0.9f, 0.9f, 1);
					Singleton<AppCommon>.GetInstance().SetTimeout(() =>{
						targetChara.addHp(-damage);
					},0.5f);
                	break;
            }

            if (bufList != null) {
            	// バフ増減
                // バフ値が+ならば　バフ増加
                // バフ値が-ならば バフ減少
                Chara.UpdateBufByActiveSkill(bufList, amount, turn);
            }

		}
		// Scheduled even when targetChara is null. For kinds with no display and no damage branch,
		// the delay stays 0.
		Singleton<AppCommon>.GetInstance().SetTimeout(() =>
        {
            if(callback != null)
            {
                callback();
            }
        }, waitTime);

    }

	/// <summary>
	/// スキル使用時のダメージ計算を行います
	/// </summary>
	/// <returns>The skill attack value.</returns>
	/// <param name="fromChara">From chara.</param>
	/// <param name="targetChara">Target chara.</param>
	/// <param name="amount">Amount.</param>
	private int calcSkillAttackValue(Chara fromChara, Chara targetChara, int amount)
	{
		// Example: amount 100 with attack correction 20 gives 100 + (int)(2000 / 100f) = 120. A
		// damage correction of 10 then adds 1200 / 100 = 12, for 132 in total. The second step
		// uses integer division.
		int result = amount;

		// 与えるダメージと受けるダメージから増加を取得
		result += (int)(result * fromChara.calcCurrentAttackCorrection() / 100f);
		result += result * targetChara.calcCurrentDamageCorrection() / 100;

		return result;
	}

    //-----------------------------------------
    // クリティカルエフェクトを設定
    //-----------------------------------------
    public void setEffectCritical()
    {
        // Critical hits reuse the SkillUp animation.
        charaEffectsClass.PlayAnimation("SkillUp", posY, side == 1, sc != 1);
    }
}
