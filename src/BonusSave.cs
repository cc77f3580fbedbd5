/*
 * A serializable stat and percent pair, like StatBonus but without its 0 to 1 Range attribute.
 */
using UnityEngine;
using System;

[Serializable]
public struct BonusSave
{
    public StatType stat;
    public float percent;
}
