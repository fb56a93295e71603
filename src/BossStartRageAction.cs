/*
 * Relays each TriggerAction call to every BossRageStarted subscriber.
 */
using System;
using UnityEngine;

public class BossStartRageAction : MonoBehaviour
{
    public Action BossRageStarted;

    public void TriggerAction()
    {
        BossRageStarted?.Invoke();
    }
}
