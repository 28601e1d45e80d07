/*
 * A ScriptableObject asset holding a list of animation clip entries, with lookups by id, by clip
 * or by fingerprint. Each lookup returns the first match in list order, skipping null entries, or
 * null when nothing matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Kosan Adam/V0957 Animasyon Katalogu", fileName = "KA0957_AnimationCatalog")]
public sealed class KosanAdamV0957AnimationCatalog : ScriptableObject
{
    [Serializable]
    public sealed class Entry
    {
        public string id;
        public string displayName;
        public string category;
        public AnimationClip clip;
        public string fingerprint;
        public string sourceAssetGuid;
        public long sourceLocalId;
        public string sourcePathAtImport;
        public bool extracted;
    }

    public List<Entry> entries = new List<Entry>();

    public Entry FindById(string id)
    {
        // A null id matches entries whose id is also null.
        return entries.Find(e => e != null && e.id == id);
    }

    public Entry FindByClip(AnimationClip clip)
    {
        return entries.Find(e => e != null && e.clip == clip);
    }

    public Entry FindByFingerprint(string fingerprint)
    {
        // A null or empty fingerprint returns null at once, unlike FindById.
        if (string.IsNullOrEmpty(fingerprint)) return null;
        return entries.Find(e => e != null && e.fingerprint == fingerprint);
    }
}
