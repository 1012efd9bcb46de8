/*
 * Static helpers that load scenes by name and slide UI panels along local Y with DOTween.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using DG.Tweening;

public class GameSceneManager
{
    public static void OpenEditorLevelScene()
    {
        SceneManager.LoadScene("LevelEditor");
    }

    public static void OpenGameScene()
    {
        SceneManager.LoadScene("GameScene");
    }

    public static void OpenMenuScene()
    {
        SceneManager.LoadScene("StartScene");
    }

    public static void ClosePanelAnim(Transform target, TweenCallback callBack, float time = 0.5f)
    {
        // Closing snaps the panel to local Y 0 and tweens it up to 2220 over time seconds; opening
        // starts at 2220 and drops to 0 with a bounce.
        target.localPosition = Vector3.zero;
        Tweener ts = target.DOLocalMoveY(2220, time);
        ts.OnComplete(callBack);
    }

    public static void OpenPanelAnim(Transform target, TweenCallback callBack, float time = 1f)
    {
        target.localPosition = new Vector3(0, 2220, 0);
        Tweener ts = target.DOLocalMoveY(0, time).SetEase(Ease.OutBounce);
        ts.OnComplete(callBack);
    }
}
