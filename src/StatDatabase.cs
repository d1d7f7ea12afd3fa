/*
 * Asset created from the Databases menu that holds Stat entries through its generic ObjectDatabase
 * base. It also exposes individual stats as named public fields, which are serialized and set on
 * the asset in the editor.
 */
using Roost;
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/StatDatabase")]
public class StatDatabase : ObjectDatabase<Stat>
{
    /// <summary>
    /// Each field is an asset reference that stays null until assigned. Stat.Database returns this
    /// asset, so callers reach a stat as Stat.Database.Stat_Enemy_Kills_Total.
    /// </summary>
    public Stat Stat_Enemy_Kills_Total;
    public Stat Stat_Enemy_Assists_Total;
    public Stat Stat_MaxLevel_Total;
    public Stat Stat_Level5_Total;
    public Stat Stat_Special_Kills_Total;
    public Stat Stat_Special_Uses_Total;
    public Stat Stat_Revives_Total;
    public Stat Stat_Stuns_Total;
    public Stat Stat_Heavy_Kills_Total;
    public Stat Stat_Counter_Hits_Total;
    public Stat Stat_Ranged_Hits_Total;
    public Stat Stat_Refunded_Points;
    public Stat Stat_Game_Complete_Offline;
    public Stat Stat_Full_Team_Matches;
    public Stat Stat_One_Hundred_Combos;
    public Stat Stat_Seventy_Five_Combos;
    public Stat Stat_Fifty_Combos;
    public Stat Stat_Total_Team_Attacks;
    public Stat Stat_Total_Team_Attack_Setups;
    public Stat Stat_Revived_With_Medic;
    public Stat Stat_Total_Sister_Team_Attacks;
    public Stat Stat_Total_Undamaged_Levels;
    public Stat Stat_Total_Four_Player_Top_Scores;
    public Stat Stat_Total_Mutant_Beowolf_Assists;
    public Stat Stat_Total_Depleted_Aura_Mutant_Beowolf_Kills;
    public Stat Stat_Artifacts_Total;
    public Stat Stat_Collected_Ten_Artifacts;
    public Stat Stat_Five_Time_Flawless_Waves;
    public Stat Stat_Five_Time_MVP;
    public Stat Stat_All_Players_Delivered_Fuel;
    public Stat Stat_ButterAndButter;
    public Stat Stat_RangedOnly;
    public Stat Stat_Payload_Timer;
    public Stat Stat_Ultimate_Achievement;
    public Stat Stat_Max_Rank;
    public Stat Stat_Total_Props_Destroyed;

    public Stat Stat_Total_Mastery_Challenges;
}
