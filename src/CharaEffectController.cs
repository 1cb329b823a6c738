/*
 * Plays a character's visual effects: PlayAnimation turns an effect name into one or more prefabs
 * loaded from Prefabs/Skill, sometimes with sound, delays through AppCommon's SetTimeout, and
 * camera shake. playParticle creates each effect under this object, mirrors and scales it, and
 * schedules its destruction. CreateInstanceIndexing is a separate static recursive walk that pairs
 * an original transform hierarchy with an instance hierarchy. SkillShake looks up the scene's
 * CameraManager on each call.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharaEffectController : MonoBehaviour {
  /// <summary>
  /// Sign multipliers: the normal vectors keep every axis, and the reverse vectors negate x to
  /// mirror an effect horizontally.
  /// </summary>
  Vector2 normalVector = new Vector2( 1.0f, 1.0f );
  Vector2 reverseVector = new Vector2( -1.0f, 1.0f );
  Vector3 normalVector3 = new Vector3( 1.0f, 1.0f, 1.0f );
  Vector3 reverseVector3 = new Vector3( -1.0f, 1.0f, 1.0f );

	void Start () {
	}
	
	void Update () {
	
	}
  /// <summary>
  /// bigFlag sets scale to 2 instead of 1 for every case except SkillPillarOfFire, which passes 1
  /// directly. The third playParticle argument is how many seconds the effect lives before Destroy.
  /// An unrecognised name reaches default and plays nothing.
  /// </summary>
  public void PlayAnimation( string animName, int posY, bool reverseFlag, bool bigFlag = false) {
    float scale = 1.0f;
    if( bigFlag ){
      scale = 2.0f;
    }
    switch( animName ) {
    case "Attack1":
      // Attack1 and the Damage effects take the opposite of reverseFlag, while Attack2, Attack3 and
      // SkillBeam take it as passed.
      playParticle( "Attack1a", scale, 1f, !reverseFlag);
      break;
    case "Attack2":
      playParticle( "Attack2a", scale, 1f, reverseFlag);
      break;
    case "Attack3":
      playParticle( "Attack3a", scale, 1f, reverseFlag);
      break;
    case "Damage1":
      // Damage1 lives for 0.3 s, which is shorter than the other hit effects.
      playParticle( "Attack1b", scale, 0.3f, !reverseFlag);
      break;
    case "Damage2":
      playParticle( "Attack2b", scale, 1f, !reverseFlag);
      break;
    case "Damage3":
      playParticle( "Attack3b", scale, 1f, !reverseFlag);
      break;
    case "SkillHp":
      // Each enchant case waits 0.2 s, then calls StopSE and PlaySE on the same sound before
      // showing its particle.
      Singleton<AppCommon>.GetInstance().SetTimeout( () => {
        SystemCommon.Sound.StopSE( "ENCHANT1"
          , 0.0f
        );
        SystemCommon.Sound.PlaySE( "ENCHANT1"
          , -1.0f
          , 0.0f
          , false
        );
        playParticle( "Recover", scale, 1f, false);
      }, 0.2f );
      break;
    case "SkillDown":
      Singleton<AppCommon>.GetInstance().SetTimeout( () => {
        SystemCommon.Sound.StopSE( "ENCHANT2"
          , 0.0f
        );
        SystemCommon.Sound.PlaySE( "ENCHANT2"
          , -1.0f
          , 0.0f
          , false
        );
        playParticle( "Down", scale, 1f, false);
      }, 0.2f );
      break;
    case "SkillUp":
      Singleton<AppCommon>.GetInstance().SetTimeout( () => {
        SystemCommon.Sound.StopSE( "ENCHANT1"
          , 0.0f
        );
        SystemCommon.Sound.PlaySE( "ENCHANT1"
          , -1.0f
          , 0.0f
          , false
        );
        playParticle( "UP", scale, 1f, false);
      }, 0.2f );
      break;
    case "Charge":
      Singleton<AppCommon>.GetInstance().SetTimeout( () => {
        playParticle( "SkillCharge", scale, 1.6f, false);
      } , 0.2f );
      break;
    case "SkillSingleAttack3":
      // y is also the loop counter in SkillSingleAttack1 below, because all switch sections share
      // one scope. That loop assigns it before using it.
      int y = 0;
      float delay = 0.2f;
      SystemCommon.Sound.StopSE( "BOM5"
        , 0.0f
      );
      SystemCommon.Sound.PlaySE( "BOM5"
        , 5.0f
        , 0.0f
        , false
      );
      GameObject singleAttack3 = (GameObject)Resources.Load( "Prefabs/Skill/SkillAttack3");
      // This produces five strikes at 0.2, 0.4, 0.6, 0.8 and 1.0 s. Each strike shakes the camera
      // with strength 100 for 0.1 s.
      for ( y = 0; y < 5; y++ )
      {
        // Each loop pass has its own interval, while delay goes up after the timeout has been
        // set, so the first strike keeps 0.2.
        float interval = 0.2f;
        Singleton<AppCommon>.GetInstance().SetTimeout( () => {
          // Moves the children of this strike's own copy, so the loaded prefab asset keeps its
          // layout.
          GameObject strike = playParticle( singleAttack3, scale, 1f, false);
          int childCount = strike.transform.GetChildCount();
          float spread = 0.3f;
          // One random offset in the range -0.3 to 0.3 is drawn per strike, and every child shares
          // it. The children's x and y are replaced rather than shifted, while their z is kept.
          float offsetX = Singleton<AppCommon>.I().getRandomNumber( -spread , spread );
          float offsetY = Singleton<AppCommon>.I().getRandomNumber( -spread , spread );
          for (int i = 0; i < childCount; i++) {
            Transform child = strike.transform.GetChild(i);
            float childZ = child.localPosition.z;
            child.localPosition = new Vector3( offsetX , offsetY , childZ );
          }
          SkillShake( 100, 0.1f );
        }, delay );
        delay += interval;
      }
      break;
    case "SkillPillarOfFire":
      playParticle( "SkillPillarOfFire", 1f, 1f, !reverseFlag);
      break;
    case "SkillBeam":
      playParticle( "SkillBeam", scale, 10f, reverseFlag);
      break;
    case "SkillSingleAttack2":
      playParticle( "SkillAttack2", scale, 1f, false);
      break;
    case "SkillSingleAttack1":
      float nextDelay = 0f;
      SystemCommon.Sound.StopSE( "BOM4"
        , 0.0f
      );
      SystemCommon.Sound.PlaySE( "BOM4"
        , 0.7f
        , 0.0f
        , false
      );
      GameObject singleAttack1 = (GameObject)Resources.Load( "Prefabs/Skill/SkillAttack1");
      // This produces five strikes at 0, 0.3, 0.6, 0.9 and 1.2 s. Each strike moves all its
      // children to one random x in the range -50 to 50, keeps their y and z, and shakes the
      // camera 0.2 s later.
      for ( y = 0; y < 5; y++){
        float interval = 0.3f;
        Singleton<AppCommon>.GetInstance().SetTimeout( () => {
          GameObject strike = playParticle( singleAttack1, scale, 1f , false );
          int childCount = strike.transform.GetChildCount();
          float spread = 50f;
          float offsetX = Singleton<AppCommon>.I().getRandomNumber( -spread , spread );
          for (int i = 0; i < childCount; i++) {
            Transform child = strike.transform.GetChild(i);
            float childY = child.localPosition.y;
            float childZ = child.localPosition.z;
            child.localPosition = new Vector3( offsetX , childY , childZ );
          }
          Singleton<AppCommon>.GetInstance().SetTimeout(() => {
            SkillShake( 50, 0.2f );
          }, 0.2f);
        }, nextDelay );
        nextDelay += interval;
      }
      break;
    case "Disappear":
      playParticle( "Disappear", scale, 2f, false);
      break;
    case "Disappear2":
      playParticle( "Disappear2", scale, 2f, false);
      break;
    default:
      break;
    }
  }
  /// <summary>
  /// This overload resolves the name under Prefabs/Skill/ and discards the created object, so only
  /// the string-based cases in PlayAnimation use it.
  /// </summary>
  void playParticle( string name, float scale = 1.0f , float time = 1f , bool reverseFlag = false ) {
    GameObject particle = (GameObject)Resources.Load( "Prefabs/Skill/" + name );
    playParticle( particle , scale , time , reverseFlag );
  }
  /// <summary>
  /// The object is instantiated, parented under this object, and its position is reset to the local
  /// origin. It is returned so callers can rearrange its children before the timer passed as time
  /// destroys it.
  /// </summary>
  GameObject playParticle( GameObject particle, float scale = 1.0f , float time = 1f , bool reverseFlag = false ) {
    GameObject effect = (GameObject)Instantiate(particle, new Vector3(1f, 1f, 1f), Quaternion.identity);
    effect.transform.parent = gameObject.transform;
    effect.transform.localPosition = new Vector3(0f, 0f, 0f);
    Vector3 befScale = effect.transform.localScale;
    if ( reverseFlag ) {
      // Negates x and then multiplies by scale. For example, a prefab scale of (1,1,1) with scale
      // 2 becomes (-2,2,2).
      effect.transform.localScale = scale *  (Vector3.Scale( befScale, reverseVector3 ));
      int ccount = effect.transform.childCount;
      for( int i = 0; i < ccount; i++ )
      {
        // Children that have a ParticleEmitter also get their own x negated, but without the scale
        // factor.
        GameObject cObj = (effect.transform.GetChild(i) as Transform).gameObject;
        ParticleEmitter emitter = cObj.GetComponent<ParticleEmitter>();
        if ( emitter != null ) {
          Vector3 childBefScale = cObj.transform.localScale;
          cObj.transform.localScale = (Vector3.Scale( childBefScale, reverseVector3 ));
        }
      }
    } 
    else {
      // normalVector3 is all ones, so this branch only multiplies by scale.
      effect.transform.localScale = scale *  Vector3.Scale( befScale, normalVector3 );
    }
    effect.SetActive(true);
    Singleton<AppCommon>.GetInstance().SetTimeout(() => {
      Destroy(effect);
      }, time);
    return effect;
  }

  static Dictionary<string, int> oz;

  /// <summary>
  /// Returns at once for a null instance. If the instance carries an NcDuplicator with a clone, the
  /// walk continues into that clone with bRuntimeCreatedObj set to false.
  /// </summary>
  public static void CreateInstanceIndexing
  (
    Transform oriTrans,
    Transform insTrans,
    bool bSameValueRecursively,
    bool bRuntimeCreatedObj
  )
  {
    if ( insTrans == null )
    {
      return;
    }

    NcDuplicator nc_ins = insTrans.gameObject.GetComponent<NcDuplicator>();
    if ( nc_ins != null )
    {
      GameObject clone_obj = nc_ins.GetCloneObject();
      if ( clone_obj != null )
      {
        CreateInstanceIndexing( oriTrans, clone_obj.transform, bSameValueRecursively, false );
      }
    }

    if ( bSameValueRecursively )
    {
      // In this mode, every instance child is walked against the same original transform, not
      // against a matching original child.
      for( int i = 0; i < insTrans.GetChildCount(); ++i )
      {
        CreateInstanceIndexing( oriTrans, insTrans.GetChild(i), bSameValueRecursively, true );
      }
    }
    else
    {
      for( int c = 0; c < oriTrans.GetChildCount(); ++c )
      {
        // Children are paired by index. Original children past the instance's child count are
        // skipped, and extra instance children are not visited in this branch.
        if ( c >= insTrans.GetChildCount() )
        {
          continue;
        }
        CreateInstanceIndexing( oriTrans.GetChild(c), insTrans.GetChild(c), bSameValueRecursively, bRuntimeCreatedObj );
      }
    }
  }

  /// <summary>
  /// Sets the sprite scale to (-scale, scale) when reversed, or to (scale, scale) otherwise. For
  /// example, 1.5 reversed gives (-1.5, 1.5).
  /// </summary>
  void reverseScale( exSprite target, float scale, bool reverseFlag) {
    if ( reverseFlag ){
      target.scale = scale * reverseVector;
    }
    else{
      target.scale = scale * normalVector;
    }
  }
  
  /// <summary>
  /// v is passed as both of Shake's first two arguments, and t is passed as the third.
  /// </summary>
  public void SkillShake(int v, float t){
    CameraManager cameraMgr = GameObject.Find("CameraManager").GetComponent<CameraManager>();
    cameraMgr.Shake(v, v, t);
  }
}
