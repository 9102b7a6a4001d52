/*
 * Keeps two pools of TextMeshPro texts under a canvas, one built from a Gravitas prefab and one
 * from a boost prefab, filled to their configured sizes at Start. A Get call activates and returns
 * the first inactive entry in list order. When every entry is in use, it instantiates, adds and
 * activates a new one instead, so pools only grow. Callers hand texts back through ReturnText. The
 * active state of each GameObject is the only record of whether an entry is taken.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MessagePoolManager : MonoBehaviour {
    [SerializeField] private GameObject gravitasTextPrefab;
    [SerializeField] private GameObject boostTextPrefab;
    [SerializeField] private Canvas canvas;
    /// <summary>
    /// Initial count only; zero or a negative value leaves the pool empty, and the first Get builds
    /// entries on demand.
    /// </summary>
    [SerializeField] private int gravitasPoolSize = 5; // Adjustable in Inspector
    [SerializeField] private int boostPoolSize = 5; // Adjustable in Inspector

    private List<TMP_Text> gravitasPool = new List<TMP_Text>();
    private List<TMP_Text> boostPool = new List<TMP_Text>();

    private void Start() {
        if (canvas == null) {
            // Resolved before the fill loops because CreatePooledText parents every new text to
            // this canvas.
            canvas = FindFirstObjectByType<Canvas>();
        }
        if (canvas == null) {
            Debug.LogError("No Canvas found for MessagePoolManager!");
        }

        // Pre-populate pools
        for (int i = 0; i < gravitasPoolSize; i++) {
            TMP_Text text = CreatePooledText(gravitasTextPrefab);
            gravitasPool.Add(text);
        }
        for (int i = 0; i < boostPoolSize; i++) {
            TMP_Text text = CreatePooledText(boostTextPrefab);
            boostPool.Add(text);
        }
    }

    private TMP_Text CreatePooledText(GameObject prefab) {
        GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity, canvas.transform);
        TMP_Text text = obj.GetComponent<TMP_Text>();
        // Deactivated at once so that a new entry counts as free to the Get methods.
        text.gameObject.SetActive(false);
        return text;
    }

    public TMP_Text GetGravitasText() {
        foreach (var text in gravitasPool) {
            // activeSelf is checked, not activeInHierarchy, so an entry counts as taken only by
            // its own flag.
            if (!text.gameObject.activeSelf) {
                text.gameObject.SetActive(true);
                return text;
            }
        }
        // Pool exhausted, create new (shouldn’t happen with small pool)
        TMP_Text newText = CreatePooledText(gravitasTextPrefab);
        gravitasPool.Add(newText);
        newText.gameObject.SetActive(true);
        Debug.LogWarning($"Gravitas pool expanded to {gravitasPool.Count}");
        return newText;
    }

    public TMP_Text GetBoostText() {
        foreach (var text in boostPool) {
            if (!text.gameObject.activeSelf) {
                text.gameObject.SetActive(true);
                return text;
            }
        }
        TMP_Text newText = CreatePooledText(boostTextPrefab);
        boostPool.Add(newText);
        newText.gameObject.SetActive(true);
        Debug.LogWarning($"Boost pool expanded to {boostPool.Count}");
        return newText;
    }

    public void ReturnText(TMP_Text text) {
        // Works for texts from either pool because it touches only the object itself. A text from
        // outside these pools is deactivated the same way but is never handed out.
        text.gameObject.SetActive(false);
        // Alpha is restored so that the next caller starts from a fully opaque text.
        text.alpha = 1f; // Reset alpha for next use
    }

    // Debugging methods
    public int GetActiveBoostCount() {
        int count = 0;
        foreach (var text in boostPool) {
            if (text.gameObject.activeSelf) count++;
        }
        return count;
    }

    public List<TMP_Text> GetGravitasPool() {
        // Returns the live list, so callers see, and can change, the pool itself.
        return gravitasPool;
    }
}
