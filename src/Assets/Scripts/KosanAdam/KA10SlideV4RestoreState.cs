using UnityEngine;
/// <summary>Stores the exact player-slide tuning component state selected by the V4 repair.</summary>
[DisallowMultipleComponent]
public sealed class KA10SlideV4RestoreState : MonoBehaviour
{
    /// <summary>
    /// These are flags only. This class does nothing with them itself.
    /// </summary>
    public bool wasLegacyFront;
    public bool hadV3;
    public bool wasV3Enabled;
}
