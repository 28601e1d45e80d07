/*
 * Two enumerations: setting value kinds and vendor reward kinds.
 */
using UnityEngine;

public enum KA10SettingType
{
    Float,
    Integer,
    Boolean,
    String,
    Enum,
    Vector3,
    Color
}

public enum KA10VendorReward
{
    FillEnergy,
    OneBoostDurationMultiplier
}
