/*
 * Places a GameObject in world space relative to the visible area of an orthographic camera, and
 * stretches any attached exSprite to the computed size. Refresh runs at Start and on every
 * OnRenderObject, and with ExecuteInEditMode it also runs in the editor, so inspector edits apply
 * at once. Sizes use a unit, rem, equal to one hundredth of the visible width. That unit and the
 * half screen extents are cached the first time they read non-zero, so later camera or resolution
 * changes are not picked up.
 */
using UnityEngine;
 
// オブジェクトの位置をワールド座標指定
// 中央からの相対位置を指定 ※X,Yがローカル座標の基準
[ExecuteInEditMode]
public class OrthographicTransform : MonoBehaviour {
	public enum OriginX{
		Left,
		Right,
		Center,
	}
	public enum OriginY{
		Top,
		Bottom,
		Vertical,
	}
    public Camera m_camera;
    public float posX;
    public float posY;
    public float poxZ;
    public float width = 10;
    public float height = 10;
    public OriginX originX = OriginX.Center;
    public OriginY originY = OriginY.Vertical;
    public Rect m_rect = new Rect(0,0,0,0);
    Vector3 m_pos;
    float m_rem;
    float m_screenX2;
    float m_screenY2;
    public Rect rect
    {
        get 
        {
            return m_rect;
        }
    }

    void Start()
    {
        Refresh();
    }

    //カメラの影響を受けているかをオンチェックしていても、これをしとけばカメラの影響を受けてしまう。
    void OnRenderObject()
    {	
        Refresh();
    }
 
    /// <summary>
    /// With orthographicSize 5 at 1920x1080, screenX2 is 5*1920/1080 ≈ 8.89 and rem is 8.89*2/100 ≈
    /// 0.178, so width 10 gives a rect about 1.78 units wide.
    /// </summary>
    public float rem
    {
        get
        {
            if (m_rem == 0)
            {
                m_rem = screenX2 * 2 / 100;
            }
            return m_rem;
        }
    }
    float screenX2
    {
        get
        {
            if (m_screenX2 == 0)
            {
                m_screenX2 = screenY2 * m_camera.pixelWidth / m_camera.pixelHeight;
            }
            return m_screenX2;
        }
    }
    float screenY2
    {
        get
        {
            if (m_screenY2 == 0)
            {
                m_screenY2 = m_camera.orthographicSize;
            }
            return m_screenY2;
        }
    }
    public void Refresh() {
        m_rect.width = rem* width;
        m_rect.height = rem* height;
        switch (originX)
        {
            case OriginX.Left:
                // Left measures posX in rem from the left screen edge to the rect's left side;
                // with the numbers above and posX 0, x ≈ -8.89 + 0.89 = -8.0 plus the camera x.
                m_rect.x = rem * posX - screenX2  + m_rect.width / 2 + m_camera.transform.position.x;
                break;
            case OriginX.Right:
                m_rect.x = rem * -posX + screenX2 - m_rect.width / 2 + m_camera.transform.position.x;
                break;
            case OriginX.Center:
                // Center uses posX directly as a world-unit offset from the camera, without rem
                // scaling; Vertical does the same for posY.
                m_rect.x = posX + m_camera.transform.position.x;
                break;
        }
        switch (originY)
        {
            case OriginY.Top:
                m_rect.y = rem * -posY + screenY2 - m_rect.height / 2 + m_camera.transform.position.y;
                break;
            case OriginY.Bottom:
                m_rect.y = rem * posY - screenY2 + m_rect.height / 2 + m_camera.transform.position.y;
                break;
            case OriginY.Vertical:
                m_rect.y = posY + m_camera.transform.position.y; ;
                break;
        }

        m_pos.x = m_rect.x;
        m_pos.y = m_rect.y;
        m_pos.z = poxZ;
        transform.position = m_pos;
        exSprite sprite = GetComponent<exSprite>(); 
        if (sprite != null)
        {
            sprite.scale = new Vector2(m_rect.width / sprite.width, m_rect.height / sprite.height);
        }
    }

}
