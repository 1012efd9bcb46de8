/*
 * Builds and runs one level's pipe grid. Init sizes the cells from the map, fills a col-by-raw
 * array of ItemNew cells, optionally scrambles them with Shuffle, then calls Compute. Compute
 * walks the connected pipes depth-first from the entry cell in the top row. It collects the
 * reached cells in TongedItem and groups the newly reached ones by step in AnimDic. A coroutine
 * then lights those groups one after another and reports a win once every type 5 cell is lit. Cell
 * actions in the other files call Compute again after they change the grid.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.Events;

public class ItemCompute : MonoBehaviour
{
    public int col = 8;
    public int raw = 10;
    public ItemNew[,] Items;

    //进油口
    private int enterColIndex;

    /// <summary>
    /// Records the last step of a shuffled piece, so ItemRandomMove does not step straight back.
    /// </summary>
    private enum Direction
    {
        none,
        left,
        right,
        up,
        down
    }

    private class ShuffleMoveData
    {
        public ItemNew item;
        public Direction lastMoveDir;
    }

    //打通的管道
    private List<ItemNew> TongedItem;

    //要播放动画的列表
    //索引为流动方向动画，每个索引为一个方向动画
    private Dictionary<int, List<ItemNew>> AnimDic;

    //动画协程
    private Coroutine TongAnim;

    /// <summary>
    /// Destroys every cell GameObject. Items keeps the size from the last Init, so col and raw
    /// still match the array here.
    /// </summary>
    public void Close()
    {
        if (Items != null)
        {
            for (var r = 0; r < raw; r++)
            {
                for (var c = 0; c < col; c++)
                {
                    Destroy(Items[c, r].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// The order matters. Cells start empty, map pieces are written over them, the grid may be
    /// shuffled, and only then does Compute run, so the first lit state reflects the final layout.
    /// </summary>
    public void Init(int level)
    {
        var data = AllMapData.It.GetMap(level);

        col = data.width;
        raw = data.height;
        GamePanel.It.LevelTitleT.text = "LV" + level;

        //根据行列数，计算创建的管道大小
        var maxH = 1040;
        var maxV = 1260;
        // Integer division, and the smaller quotient gives square cells that fit both limits. For
        // example, col 8 and raw 10 give h 130 and v 126, so the cells are 126 by 126.
        var h = maxH / col;
        var v = maxV / raw;
        var smaller = Mathf.Min(h, v);
        var cellSize = new Vector2(smaller, smaller);
        GamePanel.It.Content.GetComponent<UnityEngine.UI.GridLayoutGroup>().cellSize = cellSize;
        ((RectTransform)GamePanel.It.DragTipsItem.transform).sizeDelta = cellSize;
        ((RectTransform)GamePanel.It.DragCurrentPosTipsItem.transform).sizeDelta = cellSize;
        ((RectTransform)GamePanel.It.MoveAnimTarget.transform).sizeDelta = cellSize;

        // For example, col 7 gives 3, and col 8 also gives 3.
        enterColIndex = (col - 1) / 2;
        GamePanel.It.EnterItem.gameObject.SetActive(true);
        GamePanel.It.EnterItem.sizeDelta = new Vector2(cellSize.x, GamePanel.It.EnterItem.sizeDelta.y);
        // With an odd col the middle column is centred, so the entry sits at x 0. With an even col
        // the entry shifts left by half a cell (smaller / 2, integer) to sit over enterColIndex;
        // for example, 126-pixel cells give -63.
        if (col % 2 == 1)
        {
            GamePanel.It.EnterItem.anchoredPosition = new Vector2(0, GamePanel.It.EnterItem.anchoredPosition.y);
        }
        else
        {
            GamePanel.It.EnterItem.anchoredPosition = new Vector2(-smaller / 2, GamePanel.It.EnterItem.anchoredPosition.y);
        }

        //创建管道
        Items = new ItemNew[col, raw];
        // Cells are instantiated row by row, so their sibling order runs along rows, while the
        // array is indexed [col, raw].
        for (var r = 0; r < raw; r++)
        {
            for (var c = 0; c < col; c++)
            {
                var item = Instantiate(GamePanel.It.ItemNewPrefab, GamePanel.It.Content);
                item.name = "col=" + c + "，raw=" + r;
                Items[c, r] = item;
                Items[c, r].Init(c, r);

                //先设置为空格
                Items[c, r].SetItem(new AllMapData.ItemData());
            }
        }

        //填充定义管道
        for (var i = 0; i < data.ItemDatas.Length; i++)
        {
            // Pieces are placed by x (column) and y (row). The angle is in degrees and becomes
            // quarter turns; for example, 270 gives 3.
            Items[data.ItemDatas[i].x, data.ItemDatas[i].y].SetItem(data.ItemDatas[i]);
            Items[data.ItemDatas[i].x, data.ItemDatas[i].y].InitRotateCount(data.ItemDatas[i].angle / 90);
            Items[data.ItemDatas[i].x, data.ItemDatas[i].y].IsTong = false;
        }

        //打乱管道
        if (!data.shuffle)
        {
            Shuffle();
        }

        Compute();

        //引导
        if (level == 1)
        {
            IEHelp.It.DelayRunAction(0.5f, GamePanel.It.GuideManager.Show);
        }
    }

    /// <summary>
    /// 打乱
    /// </summary>
    private void Shuffle()
    {
        // Scrambles in three stages. Each rotatable piece gets 1 to 3 extra quarter turns (the int
        // Random.Range excludes 4), movable pieces step into empty cells, and draggable pieces
        // swap their contents.
        var ShuffleMoveDatas = new List<ShuffleMoveData>();
        var dragItems = new List<ItemNew>();
        for (var c = 0; c < col; c++)
        {
            for (var r = 0; r < raw; r++)
            {
                if (Items[c, r].CanRotate)
                {
                    var rotateCount = Random.Range(1, 4);
                    Items[c, r].AddRotateCount(rotateCount, false);
                }

                if (Items[c, r].CanMove)
                {
                    ShuffleMoveDatas.Add(new ShuffleMoveData()
                        {
                            item = Items[c, r]
                        }
                    );
                }

                if (Items[c, r].CanDrag)
                {
                    dragItems.Add(Items[c, r]);
                }
            }
        }

        // The outer loop only repeats the pass, so each movable entry gets Count × 3 calls. For
        // example, 4 movable pieces make 48 attempts, 12 per piece. An attempt with no valid empty
        // neighbour changes nothing.
        for (var i = 0; i < ShuffleMoveDatas.Count; i++)
        {
            for (var j = 0; j < ShuffleMoveDatas.Count; j++)
            {
                for (var k = 0; k < 3; k++)
                {
                    ItemRandomMove(ShuffleMoveDatas[j]);
                }
            }
        }

        // Each draggable cell at i swaps with a random later cell in i+1..Count-1. With fewer than
        // two draggable cells, the loop does not run.
        for (var i = 0; i < dragItems.Count - 1; i++)
        {
            var randomIndex = Random.Range(i + 1, dragItems.Count);
            dragItems[i].ChangeWith(dragItems[randomIndex]);
        }
    }

    /// <summary>
    /// 随机方向移动motion
    /// </summary>
    /// <returns></returns>
    private bool ItemRandomMove(ShuffleMoveData shuffItem)
    {
        // A coin flip picks either the up/left pair or the down/right pair. Both checks in the
        // pair run, so one call can make two steps, such as up then left. A step needs an
        // in-bounds neighbour of type 0 and must not reverse lastMoveDir.
        var upOrLeft = Random.Range(0f, 2f) > 1f;
        var item = shuffItem.item;
        var result = false;
        if (upOrLeft)
        {
            if (shuffItem.lastMoveDir != Direction.down && item.raw > 0 && Items[item.col, item.raw - 1].type == 0)
            {
                // ChangeWith exchanges cell data, while the ItemNew objects keep their grid
                // positions.
                item.ChangeWith(Items[item.col, item.raw - 1]);
                result = true;
                shuffItem.lastMoveDir = Direction.up;
            }

            if (shuffItem.lastMoveDir != Direction.right && item.col > 0 && Items[item.col - 1, item.raw].type == 0)
            {
                item.ChangeWith(Items[item.col - 1, item.raw]);
                result = true;
                shuffItem.lastMoveDir = Direction.left;
            }
        }
        else
        {
            if (shuffItem.lastMoveDir != Direction.up && item.raw < raw - 1 && Items[item.col, item.raw + 1].type == 0)
            {
                item.ChangeWith(Items[item.col, item.raw + 1]);
                result = true;
                shuffItem.lastMoveDir = Direction.down;
            }

            if (shuffItem.lastMoveDir != Direction.left && item.col < col - 1 && Items[item.col + 1, item.raw].type == 0)
            {
                item.ChangeWith(Items[item.col + 1, item.raw]);
                result = true;
                shuffItem.lastMoveDir = Direction.right;
            }
        }

        return result;
    }

    public void Compute()
    {
        // Both collections are rebuilt on every call. AnimDic holds only the cells that were not
        // already lit, keyed by animation step.
        TongedItem = new List<ItemNew>();
        AnimDic = new Dictionary<int, List<ItemNew>>();
        // Flow enters from above, so the entry cell must be open upward, and its enter side is 0.
        // If it is closed, no cell is reached and the loop below darkens them all.
        if (Items[enterColIndex, 0].Up)
        {
            ItemTong(Items[enterColIndex, 0], 0, 0);
        }

        for (var c = 0; c < col; c++)
        {
            for (var r = 0; r < raw; r++)
            {
                // Cells no longer reached go dark at once. Newly reached cells stay dark until the
                // coroutine lights them.
                if (!TongedItem.Contains(Items[c, r]))
                {
                    Items[c, r].IsTong = false;
                }
            }
        }

        // Stopping the old coroutine keeps it from lighting groups or declaring a win for an older
        // layout.
        if (TongAnim != null)
        {
            StopCoroutine(TongAnim);
        }

        TongAnim = StartCoroutine(TongAnimIE());
    }

    /// <summary>
    /// 计算管道打通
    /// </summary>
    private void ItemTong(ItemNew target, int enter, int index)
    {
        // The enter side (0 up, 1 right, 2 down, 3 left) is skipped as an outlet. The index grows
        // by one through each unlit cell and resets to 0 when the walk passes a lit cell, so a new
        // branch off a lit pipe animates from step 1.
        TongedItem.Add(target);
        if (!target.IsTong)
        {
            if (!AnimDic.ContainsKey(index))
            {
                AnimDic[index] = new List<ItemNew>();
            }

            AnimDic[index].Add(target);
        }

        // A neighbour counts only if it is in bounds, open on the facing side and not yet visited.
        // nextEnter is that facing side; for example, leaving right (1) enters the neighbour from
        // the left (3).
        for (var i = 0; i < 4; i++)
        {
            if (i != enter)
            {
                if (target.values[i])
                {
                    ItemNew other = null;
                    var nextEnter = 0;
                    switch (i)
                    {
                        case 0:
                            if (target.raw > 0 && Items[target.col, target.raw - 1].Down &&
                                !TongedItem.Contains(Items[target.col, target.raw - 1]))
                            {
                                other = Items[target.col, target.raw - 1];
                                nextEnter = 2;
                            }

                            break;
                        case 1:
                            if (target.col < col - 1 && Items[target.col + 1, target.raw].Left &&
                                !TongedItem.Contains(Items[target.col + 1, target.raw]))
                            {
                                other = Items[target.col + 1, target.raw];
                                nextEnter = 3;
                            }

                            break;
                        case 2:
                            if (target.raw < raw - 1 && Items[target.col, target.raw + 1].Up &&
                                !TongedItem.Contains(Items[target.col, target.raw + 1]))
                            {
                                other = Items[target.col, target.raw + 1];
                                nextEnter = 0;
                            }

                            break;
                        case 3:
                            if (target.col > 0 && Items[target.col - 1, target.raw].Right &&
                                !TongedItem.Contains(Items[target.col - 1, target.raw]))
                            {
                                other = Items[target.col - 1, target.raw];
                                nextEnter = 1;
                            }

                            break;
                    }

                    // Each call adds its cell to TongedItem first, so a cell reachable by two
                    // routes is walked once, by the first route to arrive.
                    if (other)
                    {
                        if (other.IsTong)
                        {
                            ItemTong(other, nextEnter, 0);
                        }
                        else
                        {
                            ItemTong(other, nextEnter, index + 1);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 管道动画
    /// </summary>
    /// <returns></returns>
    IEnumerator TongAnimIE()
    {
        //延迟实现流动动画
        yield return new WaitForSeconds(0.07f);
        // Groups light in key order, 0.07 s apart. The index == 0 test lets the loop pass a
        // missing group 0, which happens when the walk starts in a lit cell. ItemTong makes keys
        // consecutive from 1, so the first missing key ends the loop.
        var index = 0;
        while (index == 0 || AnimDic.ContainsKey(index))
        {
            if (AnimDic.ContainsKey(index))
            {
                for (var i = 0; i < AnimDic[index].Count; i++)
                {
                    AnimDic[index][i].IsTong = true;
                }

                yield return new WaitForSeconds(0.07f);
            }

            index++;
        }

        //判断成功
        if (Seccess())
        {
            GamePanel.It.GameOver(true);
        }
    }

    /// <summary>
    /// 判断是否成功
    /// （计算后所有水都被打通）
    /// </summary>
    /// <returns></returns>
    private bool Seccess()
    {
        // A grid with no type 5 cell also returns true.
        for (var c = 0; c < col; c++)
        {
            for (var r = 0; r < raw; r++)
            {
                if (Items[c, r].type == 5)
                {
                    if (!Items[c, r].IsTong)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }
}
