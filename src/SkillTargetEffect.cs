/*
 * Holds one skill effect's target and values. The target is given either by ucId or by posX and
 * posY, and each constructor sets one of these before storing at, am, ams, tn and t.
 */
using UnityEngine;

public class SkillTargetEffect {
  public string ucId;
  public int posX;
  public int posY;
  public string at;
  public int am;
  public string ams;
  public int tn;
  public float t;

  public SkillTargetEffect( string ucId, string at, int am, string ams , int tn, float t = 0.0f)
  {
    setUcId(ucId);
    setEffect(at, am, ams, tn, t);
  }

  /// <summary>
  /// Fields of the target form that is not chosen keep their defaults: ucId stays null, or posX and
  /// posY stay 0.
  /// </summary>
  public SkillTargetEffect( int posX, int posY, string at, int am, string ams, int tn, float t = 0.0f )
  {
    setPosition(posX, posY);
    setEffect(at, am, ams, tn, t);
  }

  void setUcId(string ucId)
  {
    this.ucId = ucId;
  }

  void setPosition(int posX, int posY)
  {
    this.posX = posX;
    this.posY = posY;
  }

  void setEffect(string at, int am, string ams, int tn, float t)
  {
    this.at = at;
    this.am = am;
    this.ams = ams;
    this.tn = tn;
    this.t = t;
  }
}
