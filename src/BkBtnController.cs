/*
 * Reads the first touch, or the left mouse button when no touch exists, each frame and sorts it
 * into begin, hold and end phases. A press raycasts through GUICamera on GUILayerMask and
 * remembers the hit object and its name. Each held frame passes the elapsed time to OnMove, which
 * sends one native long-press notice per press. A release counts as a click only if the object
 * under the pointer has the same name as the pressed one.
 */
using UnityEngine;

public class BkBtnController : MonoBehaviour
{
	public Camera GUICamera;
	public LayerMask GUILayerMask;

	protected Vector3 mBeginInputPosition;
	protected float mBeginInputTime;
	
	protected Vector3 mPrevInputPosition;
	
	protected string mBeginInputButton;
	protected GameObject mPressedButton;
	
	private static Vector3 mPressedScale = new Vector3(1.1f, 1.1f, 1f);
	/// <summary>
	/// Guards the long-press notice: it is set once a hold passes 1.5 seconds and cleared by the
	/// first frame of a later button press still under that time.
	/// </summary>
	private bool isCalled = false;

	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		CheckTouch();
	}

	// UIがドラッグされたときに呼び出される
	protected void OnMove(GameObject target, float inputTime)
	{
		if (target == null)
		{
			return;
		}
		
		// 長押しされたらネイティブ側に一度だけ通知する
		Debug.Log(inputTime);
		if (inputTime > 1.5f)
		{
			Debug.Log("unityViewLongClicked:" + isCalled);
			if (!isCalled)
			{
				Native.unityViewLongClicked();
				isCalled = true;
			}
		} else {
			isCalled = false;
		}
	}
	
	// UIがタッチされたときに呼び出される
	protected void OnTouch(GameObject target)
	{
	}

	// ボタンがクリックされたときに呼び出される
	protected void OnClick(GameObject target)
	{
	}

	// ユーザー入力を判定する
	protected void CheckTouch()
	{
		// タッチしているフレームか取得する
		Vector3 inputPosition;
		// With no input at all the phase stays Stationary, so the hold branch runs every frame;
		// OnMove returns at once while mPressedButton is null.
		TouchPhase phase = TouchPhase.Stationary;
		if (Input.touchCount > 0)
		{
			inputPosition = Input.GetTouch(0).position;
			phase = Input.GetTouch(0).phase;
		} else {
			if (Input.GetMouseButtonDown(0))
			{
				phase = TouchPhase.Began;
				mPrevInputPosition = Input.mousePosition;
				mBeginInputTime = Time.realtimeSinceStartup;
			}
			
			if (mPrevInputPosition != Input.mousePosition)
			{
				phase = TouchPhase.Moved;
			}
			
			if (Input.GetMouseButtonUp(0))
			{
				phase = TouchPhase.Ended;
			}
			
			inputPosition = Input.mousePosition;
		}
		
		// タッチ開始
		if (phase == TouchPhase.Began)
		{
			mBeginInputPosition = inputPosition;
			mBeginInputButton = string.Empty;
			Ray ray = GUICamera.ScreenPointToRay(inputPosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 1000f, GUILayerMask.value))
			{
				mBeginInputTime = Time.realtimeSinceStartup;
				mPressedButton = hit.collider.gameObject;
				mBeginInputButton = mPressedButton.name;
				OnTouch(mPressedButton);
			}
		}
		// ドラッグ中
		else if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
		{
			mPrevInputPosition = inputPosition;
			// Example: a press at 10.0 s read at 11.6 s gives 1.6, over the 1.5 s threshold.
			float inputTime = Time.realtimeSinceStartup - mBeginInputTime;
			OnMove(mPressedButton, inputTime);
		}
		// タッチ終了
		else if (phase == TouchPhase.Ended)
		{
			Ray ray = GUICamera.ScreenPointToRay(inputPosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 1000f, GUILayerMask.value))
			{
				// ドラッグ中に押したボタンから外れてしまったら、ボタンを押したことにしない
				if (hit.collider.gameObject.name == mBeginInputButton)
				{
					OnClick(hit.collider.gameObject);
				}
			}
			
			mPressedButton = null;
		}
	}
}
