/*
 * Edits the type, angle and flags of one editor cell. Open takes the cell and its itemData and
 * fills the toggles and the preview from them. The type and rotate buttons change that data and
 * redraw the preview, and OK writes the toggles into it and hands it to the cell's SetItem. Open
 * has to run before any button, since the listeners use the cell and data it sets.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edits one cell: its pipe type, angle and flags. OK puts them on the cell; cancel leaves it.
/// </summary>
public class EditorItemPanel : MonoBehaviour
{
    public Button[] TypeBtns;
    public Button RotateBtn;
    public Toggle RotateTog;
    public Toggle DragTog;
    public Toggle MoveTog;
    public EditoringItem Preview;
    public Button OkBtn;
    public Button CancelBtn;
    EditoringItem cell;
    AllMapData.ItemData data;

    void Awake()
    {
        for (int i = 0; i < TypeBtns.Length; i++)
        {
            // Each button gets its own copy of i; otherwise every listener would read the shared
            // loop variable, which ends at TypeBtns.Length.
            int type = i;
            TypeBtns[i].onClick.AddListener(() => { SetType(type); });
        }
        RotateBtn.onClick.AddListener(() =>
        {
            // Quarter turns wrap, so 270 becomes 0.
            data.angle = (data.angle + 90) % 360;
            Preview.SetItem(data);
        });
        OkBtn.onClick.AddListener(() =>
        {
            data.canRotate = RotateTog.isOn;
            data.canDrag = DragTog.isOn;
            data.canMove = MoveTog.isOn;
            cell.SetItem(data);
            Close();
        });
        CancelBtn.onClick.AddListener(Close);
    }

    public void Open(EditoringItem _cell)
    {
        gameObject.SetActive(true);
        cell = _cell;
        data = cell.itemData;
        RotateTog.isOn = data.canRotate;
        DragTog.isOn = data.canDrag;
        MoveTog.isOn = data.canMove;
        Preview.SetItem(data);
    }

    /// <summary>
    /// While "use default" is on, a picked type takes the default flags.
    /// </summary>
    void SetType(int type)
    {
        data.type = type;
        if (EditorItemScene.It.UseDefaultTog.isOn)
        {
            RotateTog.isOn = EditorItemScene.It.DefaultRotateTog.isOn;
            DragTog.isOn = EditorItemScene.It.DefaultDragTog.isOn;
            MoveTog.isOn = EditorItemScene.It.DefaultMoveTog.isOn;
        }
        Preview.SetItem(data);
    }

    void Close()
    {
        gameObject.SetActive(false);
    }
}
