/*
 * Provides one level button in the select list. The label shows the level number, clicks open the
 * level only while it is unlocked, and SetTimeT shows the best-time text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectItem : MonoBehaviour
{
    public Image img;
    public Image lockImg;
    public Button btn;
    public Text text;
    public Text TimeT;
    private int level;
    private bool IsUnlock;

    public void Init(int _level)
    {
        level = _level;
        text.text = level.ToString();
        btn.onClick.AddListener(OnBtnClick);
        gameObject.SetActive(true);
    }

    public void SetUnlock(bool isUnlock)
    {
        IsUnlock = isUnlock;
        lockImg.gameObject.SetActive(!IsUnlock);
    }

    public void SetTimeT(string time)
    {
        TimeT.gameObject.SetActive(true);
        TimeT.text = time;
    }

    void OnBtnClick()
    {
        // A locked button ignores clicks, with no sound.
        if (IsUnlock)
        {
            LevelSelectPanel.It.OpenGamePanel(level);
            GlobalAudioPlayer.PlaySFX("btn_click");
        }
    }
}
