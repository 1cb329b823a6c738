/*
 * Numbers each battle kind with explicit codes whose tens digit separates enemy, PvP, event and
 * opening battles.
 */
using UnityEngine;

public enum BattleType{
	ENEMY 					= 11,
	ENEMY_COMPOITEM 		= 12,
	ENEMY_EVOLITEM 			= 13,
	ENEMY_QUESTBOSS 		= 14,
	ENEMY_TREASURE 			= 15,
	ENEMY_HALFBOSS 			= 16,
	ENEMY_FINALBOSS 		= 17,
	ENEMY_AREABOSS 			= 18,
	// PvP
	PVP_NORMAL 		= 21,
	PVP_TREASURE 	= 22,
	// Event
	EVENT_RAID 		= 31,
	EVENT_TOWER 	= 41,
	// OPENING
	OPENING	=51,
	// replay
	REPLAY_NORMAL 		= 121,
	REPLAY_TREASURE 	= 122,
}
