/*
 * Wires the main menu. The play buttons set GamePanel.gameType before leaving, and the editor
 * button leaves without setting it. Each button plays a click, then switches scene in the close
 * animation's callback after 0.5 s. Start also animates the menu in and makes sure the ads helper
 * and the audio player exist.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class MainMenuScene : MonoBehaviour
{
    public Transform CloseAnimTarget;
    public Button StartGameBtn;
    public Button StartCustomGameBtn;
    public Button EditorLevelBtn;
    public AudioPlayer AudioPlayerPrefab;

    private void Start()
    {
        StartGameBtn.onClick.AddListener(() =>
        {
            GamePanel.gameType = GamePanel.GameType.Normal;
            GameSceneManager.ClosePanelAnim(CloseAnimTarget, GameSceneManager.OpenGameScene, 0.5f);
            GlobalAudioPlayer.PlaySFX("btn_click");
        });

        EditorLevelBtn.onClick.AddListener(() =>
        {
            GameSceneManager.ClosePanelAnim(CloseAnimTarget, GameSceneManager.OpenEditorLevelScene, 0.5f);
            GlobalAudioPlayer.PlaySFX("btn_click");
        });
        StartCustomGameBtn.onClick.AddListener(() =>
        {
            GamePanel.gameType = GamePanel.GameType.Custom;
            GameSceneManager.ClosePanelAnim(CloseAnimTarget, GameSceneManager.OpenGameScene, 0.5f);
            GlobalAudioPlayer.PlaySFX("btn_click");
        });
        GameSceneManager.OpenPanelAnim(CloseAnimTarget, null,1f);
        DontDestroyConponentAdd();
    }

    /// <summary>
    /// Reading UnityAdsHelper.It makes sure the helper exists. The audio player is instantiated
    /// only while GlobalAudioPlayer.audioPlayer is null, so reopening the menu does not add a
    /// second one.
    /// </summary>
    private void DontDestroyConponentAdd()
    {
        UnityAdsHelper adsHelper = UnityAdsHelper.It;
        if (GlobalAudioPlayer.audioPlayer == null)
        {
            var pre = Instantiate(AudioPlayerPrefab);
            GlobalAudioPlayer.audioPlayer = pre;
        }
    }
}
