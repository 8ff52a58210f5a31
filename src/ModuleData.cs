/*
 * Asset data for one arm or leg module: its slot, the species it counts toward, its visuals,
 * attack numbers and a passive speed bonus. PlayerBody equips it, SaveSystem finds it by
 * moduleName, and OctopusArmAttack reads attackDamage.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewModule", menuName = "Game/Module Data")]
public class ModuleData : ScriptableObject
{
    [Header("Info")]
    public string moduleName;
    public ModuleSlot slot;
    public string species = "mannequin"; // один из FamiliarityData.AllSpecies
    public Sprite icon;

    [Header("Visual")]
    public GameObject visualPrefab;
    public Vector3 visualOffset;
    public Vector3 visualRotation;
    public Vector3 visualScale = Vector3.one;
    public RuntimeAnimatorController armController;
    public RuntimeAnimatorController legController;

    [Header("Attack")]
    public PlayerAttackBehaviour attackBehaviourPrefab;
    public float attackDamage = 10f;
    public float attackRange = 1.5f;
    public float attackCooldown = 0.5f;

    [Header("Passive")]
    public float passiveSpeedBonus;
}
