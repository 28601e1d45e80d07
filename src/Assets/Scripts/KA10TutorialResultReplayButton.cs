using UnityEngine;
using UnityEngine.UI;

/// <summary>Runtime component attached by KA10FirstRunTutorial to replay from Results.</summary>
[DisallowMultipleComponent]
public sealed class KA10TutorialResultReplayButton : MonoBehaviour
{
    [System.NonSerialized] public KA10FirstRunTutorial owner;

    public static void RestartWithTutorial()
    {
        // Looked up at call time; without a GameManager the call does nothing.
        var gm = Object.FindFirstObjectByType<GameManager>();
        if (gm != null) gm.Rc4ReloadResult(true, true);
    }
}
