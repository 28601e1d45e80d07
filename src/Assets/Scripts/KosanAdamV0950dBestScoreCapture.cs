/*
 * Snapshots the saved best score (clamped to at least 0) in Awake, ahead of other scripts because
 * of the very early execution order, then flags it ready.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

[DefaultExecutionOrder(-30000), DisallowMultipleComponent]
public sealed class KosanAdamV0950dBestScoreCapture : MonoBehaviour
{
    const string BestScoreKey="KosanAdam_BestScore_V084";
    public int RecordAtStart{get;private set;}
    public bool IsReady{get;private set;}
    void Awake(){RecordAtStart=Mathf.Max(0,PlayerPrefs.GetInt(BestScoreKey,0));IsReady=true;Debug.Log("[V0950D] RUN-START RECORD snapshot="+RecordAtStart,this);
    }
}
