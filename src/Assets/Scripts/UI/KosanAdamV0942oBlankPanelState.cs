/*
 * Holds a target renderer and two boolean flags, with no behaviour.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0942oBlankPanelState : MonoBehaviour
{
    public Renderer targetRenderer;
    public bool originalEnabled;
    public bool found;
}
