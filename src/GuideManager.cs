/*
 * Runs a tutorial as a fixed sequence of steps over the board that GamePanel has open. Show starts
 * at step 1. Each RunNextStep ends the current step, which kills its looping hint tween and hides
 * the tip, then waits, increments the step and starts the next. Steps 1 to 3 put ItemPoint and an
 * animated ClickEffect on grid cells [2,0], [3,2] and [2,1], so the tutorial board must have those
 * cells. Step 4 shows closing text and waits for a tap in Update. Step 5 calls GameOver and hides
 * the guide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class GuideManager : MonoBehaviour
{
    public Image ItemPoint;
    public Text TipTs;
    public Image ClickEffect;
    /// <summary>
    /// One looping sequence per hint step; each one's onKill hides ClickEffect again.
    /// </summary>
    Sequence clickSeq;
    Sequence moveSeq;
    Sequence dragSeq;
    /// <summary>
    /// True once the drag preview has been seen active during step 3, so the pointer goes back to
    /// its cell only once after the drag ends.
    /// </summary>
    bool isDarging = false;
    //guid Index
    public int CurrentGuideStep { get; private set; }
    public void Show()
    {
        CurrentGuideStep = 1;
        gameObject.SetActive(true);
        StartGuideStep(CurrentGuideStep);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Step numbers other than 1 to 5 match no case and do nothing.
    /// </summary>
    void StartGuideStep(int index)
    {
        switch (index)
        {
            case 1:
                ShowTipsT("带有旋转标志的水管\r\n                " +
                    "\r\n点击可以旋转");
                SetPosition(GamePanel.It.ItemCompute.Items[2, 0]);
                ClickEffect.gameObject.SetActive(true);
                 ClickEffect.transform.position = ItemPoint.transform.position;
                clickSeq = DOTween.Sequence();
                clickSeq.Append(ClickEffect.transform.DOScale(0.8f, 0.1f));
                clickSeq.Append(ClickEffect.transform.DOScale(1f, 0.1f));
                clickSeq.Append(ClickEffect.transform.DOScale(1, 0.8f));
                // -1 loops forever, until EndGuideStep kills it.
                clickSeq.SetLoops(-1);
                clickSeq.onKill += () =>
                {
                    ClickEffect.transform.localScale = Vector3.one;
                    ClickEffect.gameObject.SetActive(false);
                };
                break;
            case 2:
                SetPosition(GamePanel.It.ItemCompute.Items[3,2]);
                ShowTipsT("带有滑动标志的水管\r\n                " +
                    "\r\n可以通过手势滑动");
                ClickEffect.gameObject.SetActive(true);
                ClickEffect.transform.position = ItemPoint.transform.position;
                moveSeq = DOTween.Sequence();
                // The first and last appends scale to the current scale, so they only pause (0.5 s
                // and 0.3 s) around the 150-unit move down.
                moveSeq.Append(ClickEffect.transform.DOScale(ClickEffect.transform.localScale, 0.5f));
                moveSeq.Append(ClickEffect.transform.DOMoveY(ClickEffect.transform.position.y-150f, 0.4f));
                moveSeq.Append(ClickEffect.transform.DOScale(ClickEffect.transform.localScale, 0.3f));
                moveSeq.SetLoops(-1);
                moveSeq.onKill += () =>
                {
                    ClickEffect.gameObject.SetActive(false);
                };
                break;
            case 3:
                SetPosition(GamePanel.It.ItemCompute.Items[2, 1]);
                ShowTipsT("带有交换标志的水管可以长按拖动到\r\n另一个带有交换标识的水管\r\n交换两个水管");
                ClickEffect.gameObject.SetActive(true);
                ClickEffect.transform.position = ItemPoint.transform.position;
                dragSeq = DOTween.Sequence();
                dragSeq.Append(ClickEffect.transform.DOScale(1, 0.5f));
                dragSeq.Append(ClickEffect.transform.DOScale(0.8f, 0.5f));
                // SetEase is called on what Append returns, which is the sequence, so Linear
                // applies to the whole sequence and not only to the move.
                dragSeq.Append(ClickEffect.transform.DOMove(ClickEffect.transform.position + new Vector3(-200, - 400, 0), 2f)).SetEase(Ease.Linear);
                dragSeq.Append(ClickEffect.transform.DOScale(0.8f, 0.5f));
                dragSeq.SetLoops(-1);
                dragSeq.onKill += () =>
                {
                    ClickEffect.transform.localScale = Vector3.one;
                    ClickEffect.gameObject.SetActive(false);
                };
                break;
            case 4:
                ShowTipsT("联通所有出水口到进水口\r\n" +
                    "则游戏胜利\r\n" +
                    "请点击屏幕继续！");
                // Shrinks ItemPoint to nothing for this step; EndGuideStep(4) restores it to 200
                // by 200 after 0.1 s.
                ItemPoint.transform.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
                
                break;
            case 5:
                // The GameOver guard on step 4 no longer applies, because the counter is now 5.
                GamePanel.It.GameOver(true);
                Close();
                break;
        }
    }

    void EndGuideStep(int index)
    {
        switch (index)
        {
            case 1:
                // Kill(true) completes the tween before killing it, so ClickEffect reaches its end
                // state before onKill resets it.
                clickSeq.Kill(true);
                CloseTipsT();
                break;
            case 2:
                moveSeq.Kill(true);
                CloseTipsT();
                break;
            case 3:
                dragSeq.Kill(true);
                CloseTipsT();
                break;
            case 4:
                IEHelp.It.DelayRunAction(0.1f, () =>
                  {
                      ItemPoint.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 200f);
                  });
                break;
        }

    }

    public void RunNextStep(float delayTime)
    {
        StartCoroutine(DelayToRunNextStepIE(delayTime));
    }
    /// <summary>
    /// The step ends at once but the counter changes only after the delay, so CurrentGuideStep
    /// keeps the old value while waiting. Each call advances by one, so two calls in a row skip a
    /// step.
    /// </summary>
    IEnumerator DelayToRunNextStepIE(float delayTime)
    {
        EndGuideStep(CurrentGuideStep);
        yield return new WaitForSeconds(delayTime);
        CurrentGuideStep++;
        StartGuideStep(CurrentGuideStep);
    }

    void SetPosition(ItemNew item)
    {
        ItemPoint.transform.position = item.transform.position;
    }

    void ShowTipsT(string str)
    {
        TipTs.gameObject.SetActive(true);
        TipTs.text = str;
    }
    void CloseTipsT()
    {
        TipTs.gameObject.SetActive(false);
    }

    /// <summary>
    /// In step 3 the pointer follows the drag preview while it is active, and returns to cell [2,1]
    /// 0.1 s after the drag ends.
    /// </summary>
    private void Update()
    {
        if (CurrentGuideStep == 3)
        {
            if (GamePanel.It.DragTipsItem.gameObject.activeSelf)
            {
                SetPosition(GamePanel.It.DragTipsItem);
                isDarging = true;
            }
            else if (isDarging)
            {
                isDarging = false;
                IEHelp.It.DelayRunAction(0.1f, () =>
                {
                    SetPosition(GamePanel.It.ItemCompute.Items[2, 1]);
                });
            }
        }
        // Step 4 ends on a new mouse press or on any touch present this frame.
        if (CurrentGuideStep == 4)
        {
            if (Input.GetMouseButtonDown(0))
            {
                RunNextStep(0f);
            }
            else if (Input.touchCount > 0)
            {
                RunNextStep(0f);
            }
        }
    }
}
