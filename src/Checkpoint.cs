/*
 * Marks a checkpoint as passed the first time a collider with the player tag enters its trigger:
 * it tints an optional flag sprite, hands its ID to SaveSystem and logs the position. Awake falls
 * back to the GameObject name for the ID, so the ID is filled before any trigger call.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Уникальный ID чекпоинта (используется в SaveData)")]
    [SerializeField] private string checkpointId;

    [Tooltip("Tag игрока")]
    [SerializeField] private string playerTag = "Player";

    [Header("Visual Feedback (опционально)")]
    [SerializeField] private SpriteRenderer flagRenderer;
    [SerializeField] private Color activeColor = Color.green;

    private bool activated;

    public string CheckpointId => checkpointId;

    private void Awake()
    {
        // Если ID не задан в Inspector, используем имя GameObject
        if (string.IsNullOrEmpty(checkpointId))
        {
            checkpointId = gameObject.name;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // The flag is per instance and nothing here resets it, so entering the trigger again does
        // not save again.
        if (activated) return;
        if (!other.CompareTag(playerTag)) return;

        activated = true;

        // Визуальная индикация
        if (flagRenderer != null)
        {
            flagRenderer.color = activeColor;
        }

        // Without a SaveSystem instance the checkpoint still counts as activated, and only the
        // tint and log happen.
        if (SaveSystem.Instance != null)
        {
            SaveSystem.Instance.SaveCheckpoint(checkpointId);
        }

        GameLogger.Level($"Чекпоинт пройден: {checkpointId}, позиция: {transform.position}");
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = activated ? Color.green : Color.yellow;
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            Gizmos.DrawWireCube(transform.position + box.center, box.size);
        }
    }
}
