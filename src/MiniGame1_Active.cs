/*
 * Spawns figures while ACTIVE. Each pass picks a skull or fairy prefab and parents it to the game
 * layer. It runs Init before StartAnim with a fresh genParam, registers the figure with the owner
 * and then waits Duration ms.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MiniGame1_Active : State<MiniGame1Main>
{
    public override void OnEnter ()
    {
        // The coroutine is started by name so OnExit can stop it by the same name.
        StartCoroutine ("FairyAnim");
    }

    public override void OnExit ()
    {
        StopCoroutine ("FairyAnim");
    }
	
    IEnumerator FairyAnim ()
    {
        while (true) {
            int rand = Random.Range (0, 100);
            GameObject fairyObj;
            // The roll is 0..99, so a DontHitRate of 15 makes a skull on rolls 0 to 14.
            if (rand < Owner.DontHitRate) {
                fairyObj = (GameObject)Object.Instantiate (Owner.m_Skall_Prefab, Vector3.zero, Quaternion.identity);
            } else {
                fairyObj = (GameObject)Object.Instantiate (Owner.m_Fairy_Prefab, Vector3.zero, Quaternion.identity);
            }
            fairyObj.transform.parent = Owner.GameLayer.transform;
            fairyObj.transform.localScale = Vector3.one;

            FairyBase fairy = fairyObj.GetComponent<FairyBase> ();
            fairy.Init ();
            fairy.StartAnim (Owner.genParam ());

            Owner.addFairy (fairy);

            yield return new WaitForSeconds (Owner.Duration / 1000f);
        }
    }
}
