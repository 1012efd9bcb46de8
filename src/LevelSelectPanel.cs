/*
 * Drives the level select screen. Awake loads the maps for the current game type and sets the
 * highest unlocked level. Start plays the opening animation, then builds one button per map, one
 * per frame. Later calls unlock levels and keep best times in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Sequence = DG.Tweening.Sequence;

public class LevelSelectPanel : MonoBehaviour
{
    public static LevelSelectPanel It;
    public Transform CloseAnimTarget;
    public LevelSelectItem LevelSelectItemPrefab;
    public Transform Content;
    public Button BackStartSceneBtn;
    public Button SettingBtn;
    public GameObject SettingPanel;

    public int CurrentUnLockMaxLevel = 100;
    private List<LevelSelectItem> AllItems;

    private void Awake()
    {
        It = this;
        AllMapData.It.Init(GamePanel.gameType);
        // Time mode unlocks every map; otherwise the saved value is used, defaulting to 1.
        if (GamePanel.gameType == GamePanel.GameType.Time)
        {
            CurrentUnLockMaxLevel = AllMapData.It.MapCount();
        }
        else
        {
            CurrentUnLockMaxLevel = PlayerPrefs.GetInt("CurrentUnLockMaxLevel", 1);
        }
    }

    public void LevelUnlock(int level)
    {
        if (level > CurrentUnLockMaxLevel)
        {
            // Only the newly unlocked buttons change. For example, going from a maximum of 3 to
            // level 5 unlocks list entries 3 and 4. Levels beyond the map count are skipped, but
            // the stored maximum still becomes level.
            for (var i = CurrentUnLockMaxLevel + 1; i <= level && i <= AllMapData.It.MapCount(); i++)
            {
                AllItems[i - 1].SetUnlock(true);
            }

            CurrentUnLockMaxLevel = level;
            PlayerPrefs.SetInt("CurrentUnLockMaxLevel", CurrentUnLockMaxLevel);
        }
    }

    private IEnumerator Start()
    {
        Open();
        yield return new WaitForSeconds(0.4f);
        AllItems = new List<LevelSelectItem>();
        for (var i = 1; i < AllMapData.It.MapCount() + 1; i++)
        {
            var item = Instantiate(LevelSelectItemPrefab, Content);
            item.Init(i);
            item.SetUnlock(i <= CurrentUnLockMaxLevel);
            var key = "Level" + i + "Time";
            if (PlayerPrefs.HasKey(key))
            {
                var time = PlayerPrefs.GetInt(key, 999999);
                item.SetTimeT(GamePanel.IntToTime(time));
            }
            AllItems.Add(item);
            yield return null;
        }

        BackStartSceneBtn.onClick.AddListener(BackMainMenuScene);
        SettingBtn.onClick.AddListener(() =>
        {
            SettingPanel.SetActive(true);
            GlobalAudioPlayer.PlaySFX("btn_click");
        });
    }

    /// <summary>
    /// 更新某一关最好成绩
    /// </summary>
    /// <param name="level"></param>
    /// <param name="time"></param>
    public void LevelSeccessTimeChange(int level, int time)
    {
        var key = "Level" + level + "Time";
        var last = PlayerPrefs.GetInt(key, 999999);
        // Lower is better, and an unsaved level reads as 999999. For example, a first time of 85
        // is stored, a later 90 is ignored, and a later 70 replaces it.
        if (time < last)
        {
            PlayerPrefs.SetInt(key, time);
            AllItems[level - 1].SetTimeT(GamePanel.IntToTime(time));
        }
    }

    public void Open()
    {
        GameSceneManager.OpenPanelAnim(CloseAnimTarget, null, 1f);
    }

    public void OpenGamePanel(int level)
    {
        GameSceneManager.ClosePanelAnim(CloseAnimTarget, () => { GamePanel.It.OpenLevel(level); }, 0.5f);
    }

    private void BackMainMenuScene()
    {
        GlobalAudioPlayer.PlaySFX("btn_click");
        GameSceneManager.ClosePanelAnim(CloseAnimTarget, GameSceneManager.OpenMenuScene, 0.5f);
    }
}
