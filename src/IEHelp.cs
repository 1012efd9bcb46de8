/*
 * Runs an action after a delay by starting a coroutine on its own hidden GameObject, so the caller
 * need not be a MonoBehaviour. It is created on first use and kept across scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class IEHelp : MonoBehaviour
{
    static IEHelp _it;
    public static IEHelp It
    {
        get
        {
            if (_it == null)
            {
                GameObject go = new GameObject("IEHelp");
                _it = go.AddComponent<IEHelp>();
            }

            return _it;
        }
    }

    /// <summary>
    /// timer is the delay in seconds, on scaled time.
    /// </summary>
    public void DelayRunAction(float timer, UnityAction act)
    {
        StartCoroutine(DelayRunActionIE(timer, act));
    }

    IEnumerator DelayRunActionIE(float timer, UnityAction act)
    {
        yield return new WaitForSeconds(timer);
        act();
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
