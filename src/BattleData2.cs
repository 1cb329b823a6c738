/*
 * Plain data holder for one battle's settings and outcome, made only of public fields, with its
 * point data kept as a list of PointData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class BattleData2{

	public String domain;
	public String imgDomain;
	public String userAgent;
	public String env;
	public String version;
	public int winnerSide;
	public String debugLog;
	public String detail;
	public String enemyHp;

	public List<PointData> point_d;

	public int debug;
	public int battleType;
	public string fieldBg;
}
