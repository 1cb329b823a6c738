/*
 * Centers a layer on a camera and toggles a child popup that shows a text message. Init reads the
 * camera's orthographic extents and moves the layer to the camera's x and y, keeping its own z.
 * initPopupLayer hides the popup and sets its position and border scale before openPopup and
 * closePopup toggle it.
 */
using UnityEngine;

public class PopupLayer : MonoBehaviour
{
	public GameObject Popup;
	public GameObject Message;
	public Camera _camera;

	private float _screenX;
	private float _screenY;
	private exSpriteBorder _spriteBorder;

	void Start()
	{

	}
	void Update()
	{

	}

	public PopupLayer Init()
	{
		_screenY = _camera.orthographicSize;
		// Half-width is half-height times aspect ratio, e.g. size 5 at 1280×720 gives 5×1280/720 ≈
		// 8.89.
		_screenX = _screenY * _camera.pixelWidth / _camera.pixelHeight; 
		transform.position = new Vector3(_camera.transform.position.x,
		                                       _camera.transform.position.y,
		                                       transform.position.z);
		return this;
	}


	public void initPopupLayer()
	{
		this.Popup.SetActive(false);
		this.Popup.transform.localPosition = new Vector3(0, 0, -180);
		this._spriteBorder = this.Popup.GetComponent<exSpriteBorder>();
		this._spriteBorder.scale = new Vector2(6, 4);
	}

	public void openPopup(string message)
	{
		// A null message keeps whatever text was shown last.
		if (message != null)
		{
			this.Message.GetComponent<TextMesh>().text = message;
		}
		this.Popup.SetActive (true);
	}

	public void closePopup()
	{
		this.Popup.SetActive (false);
	}
}
