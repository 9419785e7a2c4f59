/*
 * Holds parameter key strings as public static fields. Each value equals its field name, except
 * the two memorb keys, which use MEM_DMG and MEM_DMG_TOTAL.
 */
using UnityEngine;

public static class LocParamKeys
{
    public static string THORN_INTENSITY = "THORN_INTENSITY";
    public static string THORN_DAMAGE = "THORN_DAMAGE";
    
    public static string BUFF_AMOUNT = "BUFF_AMOUNT";

    public static string MULTIBALL_LEVEL = "MULTIBALL_LEVEL";
    
    public static string MEMORB_DAMAGE = "MEM_DMG";

    public static string MEMORB_DAMAGE_TOTAL = "MEM_DMG_TOTAL";

    public static string MULTIHIT_LEVEL = "MULTIHIT_LEVEL";

    public static string SHUFFLE_HITS = "SHUFFLE_HITS";

}
