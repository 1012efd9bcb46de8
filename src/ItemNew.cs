/*
 * Holds one cell of the pipe grid: its map data, a type, four open-side flags in values (up,
 * right, down, left) and a quarter-turn count. Its sprite changes when the lit flag IsTong
 * changes. Turning a cell rotates values and the icon together. ChangeWith swaps the data and turn
 * counts of two cells, while each object keeps its grid position. Player input lands here: a click
 * rotates, a drag swaps with another draggable cell, and MoveDir steps into an empty neighbour.
 */
using System.Collections.Generic;
using DG.Tweening;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.U2D;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class ItemNew : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private Image icon;

    public CanvasGroup CG;
    public GameObject CanRotateGo;
    public GameObject CanDragGo;
    public GameObject CanMoveGo;

    /// <summary>
    /// Set by Init to index ItemCompute.Items as [col, raw]. Swaps do not change them.
    /// </summary>
    public int raw;
    public int col;

    public bool CanRotate;
    public bool CanDrag;
    public bool CanMove;

    [SerializeField]
    private bool _istong;

    private SpriteAtlas atlas;
    private Tween currentTween;
    /// <summary>
    /// Grows without wrapping; only its value mod 4 affects the shape. ChangeWith replays it onto
    /// the other cell.
    /// </summary>
    [SerializeField]
    private int rotateCount;
    /// <summary>
    /// 管道的上下左右值
    /// </summary>
    public bool[] values = new bool[4] {false, false, false, false};

    private ItemNew DragChangeTarget;
    private Vector3 DragOffset;
    /// <summary>
    /// Seconds left during which clicks are ignored after MoveDir starts a move; Update counts it
    /// down.
    /// </summary>
    private float moveTimer;

    public Quaternion ItemRotation
    {
        get => icon.transform.rotation;
        set => icon.transform.rotation = value;
    }

    public bool Up => values[0];
    public bool Right => values[1];
    public bool Down => values[2];
    public bool Left => values[3];

    public int type { get; private set; }
    public AllMapData.ItemData initItemData { get; private set; }

    /// <summary>
    /// The sprite changes only when the value changes: the -sheet1 frame when lit, -sheet0 when
    /// not. The atlas loads on first use.
    /// </summary>
    public bool IsTong
    {
        get => _istong;
        set
        {
            if (atlas == null)
            {
                atlas = Resources.Load<SpriteAtlas>("UIAtlas");
            }

            if (_istong != value)
            {
                if (value)
                {
                    icon.sprite = atlas.GetSprite("pipe_" + type + "-sheet1");
                }
                else
                {
                    icon.sprite = atlas.GetSprite("pipe_" + type + "-sheet0");
                }
            }

            _istong = value;
        }
    }

    private void Start()
    {
        //让游戏手势穿透
        DigitalRubyShared.FingersScript.Instance.PassThroughObjects.Add(this.gameObject);
    }

    public void Init(int _col, int _raw)
    {
        col = _col;
        raw = _raw;
    }

    /// <summary>
    /// Rebuilds everything derived from the data, but not the rotation, so callers reapply turns
    /// afterwards. Types outside 0 to 5 keep the previous values array.
    /// </summary>
    public void SetItem(AllMapData.ItemData _itemdata)
    {
        initItemData = _itemdata;

        type = _itemdata.type;
        CanRotate = _itemdata.canRotate;
        CanDrag = _itemdata.canDrag;
        CanMove = _itemdata.canMove;

        CanRotateGo.SetActive(CanRotate);
        CanDragGo.SetActive(CanDrag);
        CanMoveGo.SetActive(CanMove);

        // Alpha is restored first because type 0 hides the cell below.
        CG.alpha = 1;

        switch (type)
        {
            case 0:
                CG.alpha = 0;
                values = new bool[4] {false, false, false, false};
                break;
            case 1:
                // These are the base shapes before rotation: 1 is a straight left-right, 2 an
                // up-right corner, 3 a junction closed at the bottom, 4 open on all sides, and 5
                // open only to the right.
                values = new bool[4] {false, true, false, true};
                break;
            case 2:
                values = new bool[4] {true, true, false, false};
                break;
            case 3:
                values = new bool[4] {true, true, false, true};
                break;
            case 4:
                values = new bool[4] {true, true, true, true};
                break;
            //进水口
            case 5:
                values = new bool[4] {false, true, false, false};
                break;
        }

        if (atlas == null)
        {
            atlas = Resources.Load<SpriteAtlas>("UIAtlas");
        }

        // The sprite follows the cell's existing lit state, not the new data, until IsTong is next
        // set.
        if (_istong)
        {
            icon.sprite = atlas.GetSprite("pipe_" + type + "-sheet1");
        }
        else
        {
            icon.sprite = atlas.GetSprite("pipe_" + type + "-sheet0");
        }
    }

    /// <summary>
    /// 初始化RotationCount
    /// </summary>
    public void InitRotateCount(int _RotateCount)
    {
        // Stops a running turn first, so that it can't end on top of the reset angle; then resets
        // to the base orientation before applying the count, so values and the icon agree.
        if (currentTween != null)
        {
            currentTween.Kill();
        }
        ItemRotation = Quaternion.identity;
        rotateCount = 0;
        AddRotateCount(_RotateCount, false);
    }

    /// <summary>
    /// Values rotate first, then the icon. Killing a running tween with completion snaps the icon
    /// to that tween's end angle, so the new target is measured from there and quick repeated
    /// clicks do not lose a turn. Each count turns the icon 90° clockwise on screen.
    /// </summary>
    public void AddRotateCount(int _RotateCount, bool hasAnim)
    {
        for (var i = 0; i < _RotateCount; i++)
        {
            RotateOnce();
        }

        if (currentTween != null)
        {
            currentTween.Kill(true);
        }

        //产生动画
        if (hasAnim)
        {
            var targetRotation = icon.transform.rotation.eulerAngles;
            targetRotation -= new Vector3(0, 0, _RotateCount * 90);
            currentTween = icon.transform.DORotate(targetRotation, 0.3f);
        }
        else
        {
            icon.transform.Rotate(-icon.transform.forward, _RotateCount * 90);
        }
    }

    /// <summary>
    /// Shifts the open sides one clockwise quarter turn. For example, type 2 [T, T, F, F] becomes
    /// [F, T, T, F], so the up-right corner becomes right-down.
    /// </summary>
    private void RotateOnce()
    {
        rotateCount++;
        var leftValue = values[0];
        values[0] = values[3];
        values[3] = values[2];
        values[2] = values[1];
        values[1] = leftValue;
    }

    /// <summary>
    /// Empty data sets values all false and alpha 0. The turn count and icon angle are cleared
    /// directly.
    /// </summary>
    public void Reset()
    {
        SetItem(new AllMapData.ItemData());
        rotateCount = 0;
        icon.transform.rotation = Quaternion.identity;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (CanDrag)
        {
            // A new drag starts with no target, so the one from the last drag is not swapped again.
            DragChangeTarget = null;
            CG.alpha = 0.5f;
            GamePanel.It.SetDragItemTarget(this);
            Vector3 globalMousePos;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform, eventData.position,
                eventData.enterEventCamera, out globalMousePos);
            // The offset keeps the dragged marker at the same grab point during OnDrag.
            DragOffset = transform.position - globalMousePos;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (CanDrag)
        {
            Vector3 globalMousePos;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(transform as RectTransform, eventData.position,
                eventData.enterEventCamera, out globalMousePos);
            GamePanel.It.DragItemUpdate(globalMousePos + DragOffset);
            //检测拖拽到的对象
            var raycastResults = new List<RaycastResult>();
            // Only the topmost hit is checked. A hit cell resets the target and is kept only if it
            // is another draggable cell. A hit that is not a cell, or no hit at all, leaves the
            // previous target.
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, raycastResults);
            if (raycastResults.Count > 0)
            {
                if (raycastResults[0].gameObject.GetComponent<ItemNew>() != null)
                {
                    var item = raycastResults[0].gameObject.GetComponent<ItemNew>();
                    DragChangeTarget = null;
                    if (item != null)
                    {
                        if (item != this)
                        {
                            if (item.CanDrag)
                            {
                                DragChangeTarget = item;
                            }
                        }
                    }
                }
            }

            if (DragChangeTarget != null)
            {
                GamePanel.It.ShowDragCurrentPointItem(DragChangeTarget);
            }
            else
            {
                GamePanel.It.HideDragCurrentPointItem();
            }

        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (CanDrag)
        {
            CG.alpha = 1;
            GamePanel.It.HideDragItem();
            GamePanel.It.HideDragCurrentPointItem();
            // Without a target, the drag ends with no swap and no recompute.
            if (DragChangeTarget != null)
            {
                GlobalAudioPlayer.PlaySFX("pipe_change");
                ChangeWith(DragChangeTarget);
                
                //引导
                if (GamePanel.It.currentLevel == 1 && GamePanel.It.GuideManager.CurrentGuideStep == 3)
                {
                    GamePanel.It.GuideManager.RunNextStep(0.1f);
                }

                GamePanel.It.ItemCompute.Compute();
            }
        }
    }

    /// <summary>
    /// 与另一个交换
    /// </summary>
    public void ChangeWith(ItemNew target)
    {
        // This cell's data is saved before it is overwritten. InitRotateCount then rebuilds values
        // from the base shape, so they match the swapped count. The lit state stays with the grid
        // position.
        var AInitData = initItemData;
        var ARotateCount = rotateCount;

        SetItem(target.initItemData);
        InitRotateCount(target.rotateCount);

        target.SetItem(AInitData);
        target.InitRotateCount(ARotateCount);
    }

    /// <summary>
    /// 手指点击旋转
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Empty cells never rotate, and clicks are ignored for 0.4 s after a move starts.
        if (type > 0 && moveTimer <= 0)
        {
            if (CanRotate)
            {
                AddRotateCount(1, true);
                GamePanel.It.ItemCompute.Compute();

                GlobalAudioPlayer.PlaySFX("pipe_rotate");
                
                //引导
                if (GamePanel.It.currentLevel == 1 && GamePanel.It.GuideManager.CurrentGuideStep == 1)
                {
                    GamePanel.It.GuideManager.RunNextStep(0.5f);
                }
            }
        }
    }

    /// <summary>
    /// 滑动移动
    /// </summary>
    public void MoveDir(SwipeGestureRecognizerDirection dir)
    {
        // A step needs an in-bounds type 0 neighbour in the swipe direction; otherwise nothing
        // happens.
        if (!CanMove)
        {
            return;
        }

        ItemNew another = null;
        switch (dir)
        {
            case SwipeGestureRecognizerDirection.Down:
                //下边
                if (raw < GamePanel.It.ItemCompute.raw - 1 && GamePanel.It.ItemCompute.Items[col, raw + 1].type == 0)
                {
                    another = GamePanel.It.ItemCompute.Items[col, raw + 1];
                }

                break;
            case SwipeGestureRecognizerDirection.Up:
                //上边
                if (raw > 0 && GamePanel.It.ItemCompute.Items[col, raw - 1].type == 0)
                {
                    another = GamePanel.It.ItemCompute.Items[col, raw - 1];
                }

                break;
            case SwipeGestureRecognizerDirection.Left:
                //左边
                if (col > 0 && GamePanel.It.ItemCompute.Items[col - 1, raw].type == 0)
                {
                    another = GamePanel.It.ItemCompute.Items[col - 1, raw];
                }

                break;
            case SwipeGestureRecognizerDirection.Right:
                //右边
                if (col < GamePanel.It.ItemCompute.col - 1 &&
                    GamePanel.It.ItemCompute.Items[col + 1, raw].type == 0)
                {
                    another = GamePanel.It.ItemCompute.Items[col + 1, raw];
                }

                break;
        }


        if (another != null)
        {
            // The move is handed to GamePanel.ItemMoveAnim, and clicks on this cell are blocked
            // for 0.4 s.
            GamePanel.It.ItemMoveAnim(this, another);
            moveTimer = 0.4f;
            GlobalAudioPlayer.PlaySFX("pipe_move");
            
            //引导
            if (GamePanel.It.currentLevel == 1 && GamePanel.It.GuideManager.CurrentGuideStep == 2)
            {
                GamePanel.It.GuideManager.RunNextStep(0.1f);
            }
        }
    }

    private void Update()
    {
        if (moveTimer > 0)
        {
            moveTimer -= Time.deltaTime;
        }
    }
}
