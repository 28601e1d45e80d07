/*
 * Three data-only components, each allowed once per GameObject, hold public lists of objects,
 * renderers or mesh filters alongside lists of saved flags or meshes. They contain no logic, and
 * nothing here keeps paired lists the same length.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0942lStreetState : MonoBehaviour
{
    public List<GameObject> previouslyActive = new List<GameObject>();
    public List<bool> wasActive = new List<bool>();
}

[DisallowMultipleComponent]
public sealed class KosanAdamV0942mFlagState : MonoBehaviour
{
    public List<Renderer> renderers = new List<Renderer>();
    public List<bool> rendererWasEnabled = new List<bool>();
    public List<GameObject> objects = new List<GameObject>();
    public List<bool> objectWasActive = new List<bool>();
}

[DisallowMultipleComponent]
public sealed class KosanAdamV0942nMeshRestoreState : MonoBehaviour
{
    public List<MeshFilter> filters = new List<MeshFilter>();
    public List<Mesh> originalMeshes = new List<Mesh>();
}
