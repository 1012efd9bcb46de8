using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// One cell of the editor's grid; tapping it opens the cell panel.
/// </summary>
public class EditoringItem : MonoBehaviour, IPointerClickHandler
{
    public Image icon;
    public GameObject CanRotateGo;
    public GameObject CanDragGo;
    public GameObject CanMoveGo;
    public AllMapData.ItemData itemData;

    /// <summary>
    /// The cell starts empty (type 0) at its place in the grid.
    /// </summary>
    public void Init(int x, int y)
    {
        AllMapData.ItemData data = new AllMapData.ItemData();
        data.x = x;
        data.y = y;
        SetItem(data);
    }

    /// <summary>
    /// Shows the pipe turned clockwise by its angle, and the marks of its flags; type 0 shows nothing.
    /// </summary>
    public void SetItem(AllMapData.ItemData data)
    {
        itemData = data;
        bool hasPipe = data.type > 0;
        icon.gameObject.SetActive(hasPipe);
        icon.sprite = Resources.Load<SpriteAtlas>("UIAtlas").GetSprite("pipe_" + data.type + "-sheet0");
        icon.transform.rotation = Quaternion.Euler(0, 0, -data.angle);
        CanRotateGo.SetActive(hasPipe && data.canRotate);
        CanDragGo.SetActive(hasPipe && data.canDrag);
        CanMoveGo.SetActive(hasPipe && data.canMove);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        EditorItemScene.It.EditorItemPanel.Open(this);
    }
}
