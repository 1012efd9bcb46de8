/*
 * Shows a pop-up over a chosen cell with a rotate button and four direction buttons. Show enables
 * a direction only toward an in-bounds empty neighbour and shows the panel only if at least one
 * such direction exists. Rotate turns the cell and recomputes at once. A direction button animates
 * a copy of the piece into the neighbour and swaps the data when the tween ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MoveItemControlPanel : MonoBehaviour
{
    public Transform Center;
    public Button closeBtn;
    public Button rotateBtn;
    public Button upBtn;
    public Button rightBtn;
    public Button downBtn;
    public Button leftBtn;
    public ItemNew MoveAnimTarget;
    private ItemNew target;
    private ItemCompute itemCompute;
    private Tweener currentTween;

    // Start is called before the first frame update
    void Start()
    {
        itemCompute = GamePanel.It.ItemCompute;
        rotateBtn.onClick.AddListener(() =>
        {
            target.AddRotateCount(1,true);
            itemCompute.Compute();
            Close();
        });

        // No bounds checks here; each button is active only when Show found an in-bounds empty
        // neighbour in that direction.
        upBtn.onClick.AddListener(() => { ItemMoveAnim(target, itemCompute.Items[target.col, target.raw-1]); });
        rightBtn.onClick.AddListener(() => { ItemMoveAnim(target, itemCompute.Items[target.col+1, target.raw]); });
        downBtn.onClick.AddListener(() => { ItemMoveAnim(target, itemCompute.Items[target.col, target.raw+1]); });
        leftBtn.onClick.AddListener(() => { ItemMoveAnim(target, itemCompute.Items[target.col-1, target.raw]); });
        closeBtn.onClick.AddListener(Close);
    }

    /// <summary>
    /// Kill(true) completes the tween and runs its OnComplete, so closing mid-move still finishes
    /// the swap.
    /// </summary>
    private void Close()
    {
        if (currentTween != null)
        {
            currentTween.Kill(true);
        }
        gameObject.SetActive(false);
    }

    public bool Show(ItemNew _target)
    {
        target = _target;
        itemCompute = GamePanel.It.ItemCompute;
        Center.gameObject.SetActive(true);
        rotateBtn.gameObject.SetActive(target.CanRotate);


        if (target.col > 0 && itemCompute.Items[target.col-1, target.raw].type == 0)
        {
            leftBtn.gameObject.SetActive(true);
        }
        else
        {
            leftBtn.gameObject.SetActive(false);
        }

        if (target.raw > 0 && itemCompute.Items[target.col, target.raw-1].type == 0)
        {
            upBtn.gameObject.SetActive(true);
        }
        else
        {
            upBtn.gameObject.SetActive(false);
        }

        if (target.col < itemCompute.col-1 && itemCompute.Items[target.col+1, target.raw].type == 0)
        {
            rightBtn.gameObject.SetActive(true);
        }
        else
        {
            rightBtn.gameObject.SetActive(false);
        }

        if (target.raw < itemCompute.raw-1 && itemCompute.Items[target.col, target.raw+1].type == 0)
        {
            downBtn.gameObject.SetActive(true);
        }
        else
        {
            downBtn.gameObject.SetActive(false);
        }
		
		// Reports whether any move exists; a cell that can only rotate leaves the panel hidden.
		var CanMove = upBtn.gameObject.activeSelf || rightBtn.gameObject.activeSelf || leftBtn.gameObject.activeSelf || downBtn.gameObject.activeSelf;

        Center.position = target.transform.position;
        gameObject.SetActive(CanMove);
		return CanMove;
    }

    public void ItemMoveAnim(ItemNew target, ItemNew dest)
    {
        Center.gameObject.SetActive(false);
        // The real cell is hidden while MoveAnimTarget, an unlit copy with the same data and
        // angle, travels to dest over 0.3 s.
        target.CG.alpha = 0;
        MoveAnimTarget.gameObject.SetActive(true);
        MoveAnimTarget.SetItem(target.initItemData);
        MoveAnimTarget.IsTong = false;
        MoveAnimTarget.ItemRotation = target.ItemRotation;
        MoveAnimTarget.transform.position = target.transform.position;
        currentTween = MoveAnimTarget.transform.DOMove(dest.transform.position, 0.3f);
        currentTween.OnComplete((() =>
        {
            MoveAnimTarget.gameObject.SetActive(false);
            target.ChangeWith(dest);
            GamePanel.It.ItemCompute.Compute();
            // Cleared before Close, so Close does not kill this finished tween again.
            currentTween = null;
            Close();
        }));
    }
}
