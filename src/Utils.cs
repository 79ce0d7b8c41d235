using UnityEngine;

/// <summary>
/// Singleton that counts the game's sessions in PlayerPrefs. A session starts at launch, once
/// every Awake and OnEnable has run, and OnSessionCountChanged tells the ad and cross-promotion
/// handlers.
/// </summary>
public class Utils : MonoBehaviour
{
    public static Utils instance;

    public delegate void SessionCountChangedAction();
    public static event SessionCountChangedAction OnSessionCountChanged;

    public int SessionCount
    {
        get
        {
            return PlayerPrefs.GetInt("SessionCount", 0);
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        PlayerPrefs.SetInt("SessionCount", SessionCount + 1);

        if (OnSessionCountChanged != null)
        {
            OnSessionCountChanged();
        }
    }
}
