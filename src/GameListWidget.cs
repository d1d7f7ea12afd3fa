using UnityEngine;

/// <summary>
/// A MonoBehaviour class that displays a list of friend games.
/// </summary>
public class GameListWidget : MonoBehaviour
{
    /// <summary>
    /// Friend game entry prefab.
    /// This will be used to instantiate items at runtime.
    /// </summary>
    [Header("Used to instantiate items at runtime")]
    public FriendGameEntry GameEntryPrefab;

    /// <summary>
    /// These are the transforms that contain the actual game entries.
    /// </summary>
    [Header("Contains the actual game entries")]
    public RectTransform GameEntryContainer;

    /// <summary>
    /// Panel to display if the list doesn't contain any entries.
    /// </summary>
    [Header("Used for the empty game list state")]
    public GameObject EmptyListPanel;
}
