/*
 * Defines track data assets and a binder that writes a track's stored values into components of
 * the binder's own scene through reflection. KA10TrackCatalog looks up tracks by trackId. A
 * KA10TrackDefinition carries menu data, vendor definitions and KA10TrackSetting entries, each
 * naming a component type, a field and a value. KA10TrackBinder runs Apply in Awake and again one
 * frame later in Start, so components that appear or initialise during the first frame also get
 * the values. Parse converts each entry to the target field's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;


/// <summary>Oyunun serileştirilebilir scriptlerindeki sayısal/boolean değerleri parkura bağlar.</summary>
[Serializable]
public sealed class KA10TrackSetting
{
    /// <summary>
    /// componentType is compared with the runtime type's short Name, without namespace.
    /// </summary>
    public string componentType, fieldName, group;
    /// <summary>
    /// Parse chooses by the target field's type, not by this value.
    /// </summary>
    public KA10SettingType type;
    /// <summary>
    /// Holds the value for float, int, bool, string and enum fields; numbers are read with the
    /// invariant culture.
    /// </summary>
    public string textValue;
    public Vector3 vectorValue;
    public Color colorValue;
    /// <summary>
    /// Disabled entries are skipped by Apply.
    /// </summary>
    public bool enabled = true;
}

[Serializable]
public sealed class KA10VendorDefinition
{
    [Header("Genisletilebilir satici kimligi")]
    public string id = "simitci";
    public string displayName = "SIMITCI", question = "Simit ister misin?";
    public GameObject visualPrefab;
    public bool enabled = true;
    public KA10VendorReward reward = KA10VendorReward.FillEnergy;
    [Min(1f)] public float durationMultiplier = 2f;
    public bool autoStartTurboAfterEnergy = true;
    [Header("Nadir gorunme kurali")]
    [Min(10f)] public float firstAppearanceAfterSeconds = 45f;
    [Min(10f)] public float minimumIntervalSeconds = 60f, maximumIntervalSeconds = 100f;
    [Range(0f,1f)] public float appearanceChance = 1f;
    [Min(3f)] public float appearAheadMeters = 18f;
    [Min(2f)] public float roadsideDistanceMeters = 4.8f;
    [Min(.1f)] public float rewardAnimationSeconds = .8f;
    public static KA10VendorDefinition Simit() { return new KA10VendorDefinition{id="simitci",displayName="SIMITCI",question="Simit ister misin?",reward=KA10VendorReward.FillEnergy,firstAppearanceAfterSeconds=45,minimumIntervalSeconds=60,maximumIntervalSeconds=100,enabled=true}; }
    /// <summary>
    /// Unlike Simit, this vendor is disabled by default and overrides durationMultiplier.
    /// </summary>
    public static KA10VendorDefinition Kestane() { return new KA10VendorDefinition{id="kestaneci",displayName="KESTANECI",question="Kestane ister misin?",reward=KA10VendorReward.OneBoostDurationMultiplier,durationMultiplier=2f,firstAppearanceAfterSeconds=75,minimumIntervalSeconds=100,maximumIntervalSeconds=150,enabled=false}; }
}

[CreateAssetMenu(fileName="Track_New", menuName="Kosan Adam 1.0/Parkur Tanim")]
public sealed class KA10TrackDefinition : ScriptableObject
{
    /// <summary>
    /// TrackId checks elsewhere compare this exact string, as does KA10TrackCatalog.Find.
    /// </summary>
    [Header("Kalici kimlik - yayindan sonra degistirmeyin")]
    public string trackId = "new_track";
    public string displayName = "Yeni Parkur", city = "";
    [Tooltip("Oyun menu kartini gosterir; parkuru silmez veya devre disi birakmaz.")] public bool showInMenu = true;
    public bool playable, unlockedByDefault;
    [TextArea(2,4)] public string description;
    public string scenePath = "";
    [Tooltip("Yalnizca metadata. Yeni parkur tek tikla oynanabilir sayilmaz.")] public string artRoot = "";
    public Sprite menuImage;
    public AudioClip musicOverride;
    [Header("Aktif sahneden yakalanan gercek sayisal/boolean ayarlar")]
    public List<KA10TrackSetting> settings = new();
    /// <summary>
    /// When enableRuntimeSettings is false, Apply returns at once and the music override is also
    /// skipped.
    /// </summary>
    public bool enableVendors, enableRuntimeSettings = true;
    [Header("Etkilesimli saticilar, parkur bazli")]
    public List<KA10VendorDefinition> vendors = new();
}

[CreateAssetMenu(fileName="KA10_TrackCatalog", menuName="Kosan Adam 1.0/Parkur Katalog")]
public sealed class KA10TrackCatalog : ScriptableObject
{
    public string initialTrackId = "istanbul_istiklal"; public List<KA10TrackDefinition> tracks = new();
    /// <summary>
    /// A linear scan that skips null entries; with duplicate ids the first one wins, and a null
    /// list or no match returns null.
    /// </summary>
    public KA10TrackDefinition Find(string id) { if(tracks==null) return null; for(int i=0;i<tracks.Count;i++) if(tracks[i]!=null && tracks[i].trackId==id) return tracks[i]; return null; }
}

[DefaultExecutionOrder(-950), DisallowMultipleComponent]
public sealed class KA10TrackBinder : MonoBehaviour
{
    public KA10TrackDefinition activeTrack; public bool showWarnings=true;
    void Awake() { Apply(); }
    IEnumerator Start() { yield return null; Apply(); }
    public void Apply()
    {
        if(activeTrack==null || !activeTrack.enableRuntimeSettings) return;
        var mbs=FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include,FindObjectsSortMode.None);
        foreach(var s in activeTrack.settings)
        {
            if(s==null || !s.enabled) continue; bool applied=false;
            foreach(var c in mbs)
            {
                if(c==null || c.gameObject.scene!=gameObject.scene || c.GetType().Name!=s.componentType) continue;
                // Components on inactive objects are skipped, except PlayerController, which is
                // written even while inactive.
                if(!c.gameObject.activeInHierarchy && !(c is PlayerController)) continue;
                // The lookup finds private fields only when they are declared on the component's
                // own type, not on its base classes.
                var f=c.GetType().GetField(s.fieldName,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
                // Static, readonly and const fields are never written.
                if(f==null || f.IsStatic || f.IsInitOnly || f.IsLiteral) continue;
                // Every matching component receives the value; a parse or set failure is logged
                // for that component only.
                try { f.SetValue(c,Parse(f.FieldType,s)); applied=true; }
                catch(Exception e){ if(showWarnings) Debug.LogWarning("[KA10 Panel] Uygulanamadi: "+s.componentType+"."+s.fieldName+" / "+e.Message,this); }
            }
            if(!applied && showWarnings) Debug.LogWarning("[KA10 Panel] Hedef script/alan bulunamadi: "+s.componentType+"."+s.fieldName,this);
        }
        // Only the first KosanAdamV090Music found gets the clip.
        if(activeTrack.musicOverride!=null)
        { var m=FindFirstObjectByType<KosanAdamV090Music>(); if(m!=null) m.songClip=activeTrack.musicOverride; }
    }
    /// <summary>
    /// Example: "1.5" always gives 1.5f whatever the locale. bool.Parse ignores case, Enum.Parse
    /// matches names case-sensitively, a null textValue becomes an empty string only for string
    /// fields, and unsupported types throw.
    /// </summary>
    public static object Parse(Type t,KA10TrackSetting v)
    {
        if(t==typeof(float)) return float.Parse(v.textValue,CultureInfo.InvariantCulture);
        if(t==typeof(int)) return int.Parse(v.textValue,CultureInfo.InvariantCulture);
        if(t==typeof(bool)) return bool.Parse(v.textValue);
        if(t==typeof(string)) return v.textValue??"";
        if(t.IsEnum) return Enum.Parse(t,v.textValue);
        if(t==typeof(Vector3)) return v.vectorValue;
        if(t==typeof(Color)) return v.colorValue;
        throw new NotSupportedException(t.FullName);
    }
}
