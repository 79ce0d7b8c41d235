using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;

/// <summary>
/// Singleton that holds the arena and the game's settings, creates the AI ninjas and runs the
/// rounds: Play starts one, and the player's death ends it.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    public delegate void GameAction();
    public static event GameAction OnGameStart;
    public static event GameAction OnGameEnd;

    public Transform idleAxesParent;
    public float min_x_position;
    public float max_x_position;
    public float min_y_position;
    public float max_y_position;

    public List<Color> colorList;
    public List<Color> ColorListShadow;
    public List<Color> skinColorList;
    public List<Color> skinColorListShadow;

    public int maxLevel;
    public List<float> levelTargetProgresses;
    public float initialRageCooldown;
    public float initialMoveSpeed;

    public GameObject ninjaPrefab;
    public List<string> aiNames;
    public string playerNickname;
    public float aiRespawnDelay;

    public GameObject player;
    public List<GameObject> ninjas;
    public float playerDieTime;
    public int playerKillCount;
    public int playerScore;

    private bool isPlaying;
    private List<GameObject> respawningNinjas = new List<GameObject>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Every ninja gets a unique name and a place in AIManager's parallel lists. Each AI is
    /// enabled once and put away, so that its next enable spawns it.
    /// </summary>
    private void Start()
    {
        player.GetComponent<Ninja>().SetName(playerNickname);
        registerNinja(player);

        for (int i = 0; i < aiNames.Count; i++)
        {
            GameObject ai = Instantiate(ninjaPrefab);
            ai.GetComponent<Ninja>().SetName(aiNames[i]);
            ai.SetActive(true);
            ai.SetActive(false);
            registerNinja(ai);
        }
    }

    private void registerNinja(GameObject ninja)
    {
        ninjas.Add(ninja);
        AIManager.Instance.ninjas.Add(ninja.transform);
        AIManager.Instance.locations.Add(ninja.transform.position);
    }

    public void Play()
    {
        playerDieTime = 0;
        playerKillCount = 0;
        playerScore = 0;
        isPlaying = true;

        for (int i = 0; i < ninjas.Count; i++)
        {
            if (ninjas[i] != player)
            {
                ninjas[i].SetActive(true);
            }
        }
        player.SetActive(true);

        if (OnGameStart != null)
        {
            OnGameStart();
        }
    }

    private void Update()
    {
        if (isPlaying)
        {
            playerDieTime += Time.deltaTime;

            // AIs that died or were cleared from the player's spawn come back after a delay.
            for (int i = 0; i < ninjas.Count; i++)
            {
                if (ninjas[i] != player && !ninjas[i].activeSelf && !respawningNinjas.Contains(ninjas[i]))
                {
                    StartCoroutine(respawnCourutine(ninjas[i]));
                }
            }
        }
    }

    private IEnumerator respawnCourutine(GameObject ninja)
    {
        respawningNinjas.Add(ninja);
        yield return new WaitForSeconds(aiRespawnDelay);
        respawningNinjas.Remove(ninja);

        if (isPlaying)
        {
            ninja.SetActive(true);
        }
    }

    /// <summary>
    /// Game over, run on the dying player: the round ends, and an interstitial is shown when the
    /// ad manager allows one for a round of this length.
    /// </summary>
    public IEnumerator getDeadSceneCourutine()
    {
        isPlaying = false;

        if (OnGameEnd != null)
        {
            OnGameEnd();
        }

        if (AdManager.Instance.CanShowInterstitialAd(playerDieTime))
        {
            AdManager.Instance.ShowInterstitialAd();
        }

        player.SetActive(false);
        yield break;
    }

    public Color getSelectedNinjaColor(int colorId)
    {
        return colorList[colorId];
    }

    public Color getSelectedNinjaShadowColor(int colorId)
    {
        return ColorListShadow[colorId];
    }

    public void SendAnalyticEvent(string eventName)
    {
        GameAnalytics.NewDesignEvent(eventName);
    }
}
