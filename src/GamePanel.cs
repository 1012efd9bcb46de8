/*
 * The in-game screen. It sets the static It in Awake and otherwise stays hidden until OpenLevel.
 * OpenLevel resets the timer and flags and passes the level to ItemCompute.Init. Update then
 * advances and shows the timer unless the game is paused or over. The panel also owns the pause
 * menu, the drag preview copies, the swap animation and a swipe gesture that forwards its
 * direction to the ItemNew under the swipe's start. GameOver shows GameOverPanel and unlocks the
 * next level, except while the guide is on step 4.
 */
using System.Collections.Generic;
using DG.Tweening;
using DigitalRubyShared;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static AllMapData;

public class GamePanel : MonoBehaviour
{
    public Transform ShowPanel;
    public Transform Content;
    public Text TimeT;
    public Text LevelTitleT;
    public ItemNew ItemNewPrefab;
    public GameOverPanel GameOverPanel;
    /// <summary>
    /// Set in Awake, so other scripts can use it only after this object has awoken; the last
    /// instance to wake wins.
    /// </summary>
    public static GamePanel It;
    public ItemCompute ItemCompute;
    public RectTransform EnterItem;
    public ItemNew DragTipsItem;
    public ItemNew DragCurrentPosTipsItem;
    public ItemNew MoveAnimTarget;
    public GuideManager GuideManager;
    public int currentLevel { get; private set; }
    bool isGameover;
    bool isPause;
    public float timer;
    public Button pauseBtn;
    public Transform pauseBtnsPanel;
    public Button backSelectLevelBtn;
    public Button rePlayBtn;
    public Button continueBtn;
    /// <summary>
    /// Static, so the value chosen in MainMenuScene before the scene switch is still here when the
    /// game scene loads.
    /// </summary>
    public static GameType gameType = GameType.Normal;
    public enum GameType
    {
        Normal,
        Custom,
        Time
    }
    /// <summary>
    /// Holds the running swap tween; the tween's completion sets it back to null.
    /// </summary>
    Tweener currentMoveItemTween;
    SwipeGestureRecognizer swipe;
    private void Awake()
    {
        It = this;
    }

    private void OnDestroy()
    {
        FingersScript.Instance.RemoveGesture(swipe);
    }

    private void Start()
    {
        pauseBtn.onClick.AddListener(OnPauseBtnClick) ;
        backSelectLevelBtn.onClick.AddListener(OnBackSelectLevelClick);
        rePlayBtn.onClick.AddListener(OnRePlayClick);
        continueBtn.onClick.AddListener(OnContinueBtnClick);
        // Starts hidden, with the pause menu closed instantly (duration 0) and the music started.
        Close();
        GameSceneManager.ClosePanelAnim(pauseBtnsPanel,null, 0);
        GlobalAudioPlayer.PlayMusic("music_ingame");
        DragTipsItem.gameObject.SetActive(false);
        // A swipe slides the movable pipe under its start point.
        swipe = new SwipeGestureRecognizer();
        swipe.StateUpdated += OnSwipe;
        FingersScript.Instance.AddGesture(swipe);
    }

    /// <summary>
    /// Acts only when the swipe has ended. It raycasts from the swipe's start point rather than its
    /// end, so the piece where the finger began moves. Only the topmost hit counts: if that object
    /// has no ItemNew, nothing moves.
    /// </summary>
    void OnSwipe(GestureRecognizer gesture)
    {
        if (gesture.State == GestureRecognizerState.Ended)
        {
            var eventData = new PointerEventData(EventSystem.current);
            eventData.position = new Vector2(swipe.StartFocusX, swipe.StartFocusY);
            var raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, raycastResults);
            if (raycastResults.Count > 0 && raycastResults[0].gameObject.GetComponent<ItemNew>() != null)
            {
                raycastResults[0].gameObject.GetComponent<ItemNew>().MoveDir(swipe.EndDirection);
            }
        }
    }

    public void Close()
    {
        ItemCompute.Close();
        ShowPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does not clear the previous board itself; every caller shown calls Close first.
    /// </summary>
    public void OpenLevel(int level)
    {
        ShowPanel.gameObject.SetActive(true);
        currentLevel = level;
        ItemCompute.Init(level);
        timer = 0;
        isGameover = false;
        isPause = false;
    }

    /// <summary>
    /// Pause and game over both freeze the timer; the label keeps the last value written.
    /// </summary>
    private void Update()
    {
        if (isPause)
        {
            return;
        }
        if (isGameover) {
            return;
        }
        timer += Time.deltaTime;
        TimeT.text = IntToTime((int)timer);
    }

    /// <summary>
    /// Under an hour it shows minutes and seconds, otherwise hours and minutes. For example, 125
    /// gives 2 minutes and 5 seconds, so "2m 5s". 3725 gives hour 1 with 125 left, so "1h 2m", and
    /// the 5 seconds are not shown.
    /// </summary>
    public static string IntToTime(int time)
    {
        int hour = time / 3600;
        time -= hour * 3600;
        int minutes = time / 60;
        int secondes = time % 60;
        string timeStr = string.Empty;
        if (hour > 0)
        {
            timeStr = hour + "h " + minutes + "m";
        }
        else
        {
            timeStr = minutes + "m " + secondes + "s";
        }
        return timeStr;
    }
    /// <summary>
    /// At guide step 4 it returns early, with no sound, popup or unlock. Step 5 of the guide calls
    /// this again once the step counter has moved on.
    /// </summary>
    public void GameOver(bool seccess)
    {
        if (GuideManager.CurrentGuideStep == 4)
        {
            return;
        }
        GlobalAudioPlayer.PlaySFX("victory_sound");
        GameOverPanel.GameOver(seccess);
        isGameover = true;
        LevelSelectPanel.It.LevelUnlock(currentLevel + 1);
    }


    /// <summary>
    /// DragTipsItem is the copy that follows the finger during a drag; IsTong is forced off on it.
    /// GuideManager watches whether it is active during step 3.
    /// </summary>
    public void SetDragItemTarget(ItemNew target)
    {
        DragTipsItem.gameObject.SetActive(true);
        DragTipsItem.SetItem(target.initItemData);
        DragTipsItem.IsTong = false;
        DragTipsItem.ItemRotation = target.ItemRotation;
        DragTipsItem.transform.position = target.transform.position;
    }

    public void HideDragItem()
    {
        DragTipsItem.gameObject.SetActive(false);
    }
    public void DragItemUpdate(Vector3 pos)
    {
        DragTipsItem.transform.position = pos;
    }

    /// <summary>
    /// A second copy that keeps the target's IsTong and stays on the target's position.
    /// </summary>
    public void ShowDragCurrentPointItem(ItemNew target)
    {
        DragCurrentPosTipsItem.gameObject.SetActive(true);
        DragCurrentPosTipsItem.SetItem(target.initItemData);
        DragCurrentPosTipsItem.IsTong = target.IsTong;
        DragCurrentPosTipsItem.ItemRotation = target.ItemRotation;
        DragCurrentPosTipsItem.transform.position = target.transform.position;
    }

    public void HideDragCurrentPointItem()
    {
        DragCurrentPosTipsItem.gameObject.SetActive(false);
    }

    void OnPauseBtnClick()
    {
        GameSceneManager.OpenPanelAnim(pauseBtnsPanel, null, 1f);
        isPause = true;
        GlobalAudioPlayer.PlaySFX("btn_click");
    }


    void OnBackSelectLevelClick()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        // The return to the level list waits for the 0.5 s close animation, while the "video" ad
        // is requested at once; no ad result is awaited here.
        GameSceneManager.ClosePanelAnim(pauseBtnsPanel, () =>
        {
            Close();
            LevelSelectPanel.It.Open();
        }, 0.5f);
        string placementId = "video";
        if (UnityAdsHelper.IsReady(placementId))
        {
            UnityAdsHelper.ShowAd(placementId);
        }
    }

    void OnContinueBtnClick()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        // The timer resumes as soon as the button is pressed, while the menu is still animating
        // out.
        isPause = false;
        GameSceneManager.ClosePanelAnim(pauseBtnsPanel, null, 0.5f);
    }

    void OnRePlayClick()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        GameSceneManager.ClosePanelAnim(pauseBtnsPanel, () =>
        {
            Close();
            OpenLevel(currentLevel);
        }, 0.5f);
    }

    /// <summary>
    /// Sets target.CG.alpha to 0 and flies a copy of the target to dest over 0.3 s. When the tween
    /// completes, it hides the copy, calls target.ChangeWith(dest) and reruns ItemCompute.Compute
    /// on the new layout. target's CG.alpha is not set back here.
    /// </summary>
    public void ItemMoveAnim(ItemNew target, ItemNew dest)
    {
        target.CG.alpha = 0;
        MoveAnimTarget.gameObject.SetActive(true);
        MoveAnimTarget.SetItem(target.initItemData);
        MoveAnimTarget.IsTong = target.IsTong;
        MoveAnimTarget.ItemRotation = target.ItemRotation;
        MoveAnimTarget.transform.position = target.transform.position;
        currentMoveItemTween = MoveAnimTarget.transform.DOMove(dest.transform.position, 0.3f);
        currentMoveItemTween.OnComplete(() =>
        {
            MoveAnimTarget.gameObject.SetActive(false);
            target.ChangeWith(dest);
            It.ItemCompute.Compute();
            currentMoveItemTween = null;
        });

    }
}
