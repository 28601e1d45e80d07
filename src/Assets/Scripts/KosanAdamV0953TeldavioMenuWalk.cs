/*
 * Plays the Animator's "Walk" state on a character while the menu's play button is showing and the
 * game is not running. Setup waits two frames after each enable before finding the Animator and
 * GameManager; Update then retries the walk on each return to the menu.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent,DefaultExecutionOrder(1800)]
public sealed class KosanAdamV0953TeldavioMenuWalk : MonoBehaviour
{
    GameManager game;Animator animator;bool playingMenuWalk;Coroutine bootstrap;
    void OnEnable(){playingMenuWalk=false;if(bootstrap!=null)StopCoroutine(bootstrap);bootstrap=StartCoroutine(InitializeAfterOriginalDriver());}
    IEnumerator InitializeAfterOriginalDriver()
    {
        // The two yields put the Animator and GameManager lookups two frames after enabling; until
        // then Update returns early because both are null.
        yield return null;
        yield return null;
        animator=GetComponentInChildren<Animator>(true);game=FindFirstObjectByType<GameManager>();bootstrap=null;TryWalk();
    }
    /// <summary>
    /// Clearing the flag whenever the menu is not ready makes the next return to the menu start the
    /// walk again.
    /// </summary>
    void Update(){if(!game||!animator)return;bool ready=!game.IsRunning&&game.playButton&&game.playButton.activeInHierarchy;if(ready&&!playingMenuWalk)TryWalk();else if(!ready)playingMenuWalk=false;}
    /// <summary>
    /// The state is checked by its full-path hash on layer 0. Root motion is turned off so the walk
    /// cycle plays in place, then it cross-fades over 0.15 seconds from the clip's start.
    /// </summary>
    void TryWalk(){if(!animator||!game||game.IsRunning||!game.playButton||!game.playButton.activeInHierarchy)return;int walk=Animator.StringToHash("Base Layer.Walk");if(!animator.HasState(0,walk)){Debug.LogWarning("[KA0953] Teldavio Animator Walk state missing",this);return;}animator.applyRootMotion=false;animator.CrossFadeInFixedTime("Walk",.15f,0,0f);playingMenuWalk=true;}
    void OnDisable(){playingMenuWalk=false;if(bootstrap!=null){StopCoroutine(bootstrap);bootstrap=null;}}
}
