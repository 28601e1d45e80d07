/*
 * Stores parallel lists of sign renderers with a matching enabled flag for each, and has no logic
 * of its own.
 */
using System.Collections.Generic; using UnityEngine;
[DisallowMultipleComponent]
public sealed class KA10VisualRepairStateV3 : MonoBehaviour
{
    public List<Renderer> signRenderers=new List<Renderer>();
    public List<bool> signWasEnabled=new List<bool>();
}
