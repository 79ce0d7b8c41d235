using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Spine;

/// <summary>
/// Sits on the player beside its Ninja: turns the input axes and the HUD's buttons into moves,
/// throws and dashes, and keeps the HUD (rage bar, axe slots, texts) up to date.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;

    public Ninja playerNinja;

    public Vector2 lastDirection = Vector2.up;
    public Vector2 velocity;

    public float ragePoint;
    public float targetRagePoint;
    public int previousLevel;
    public bool isStartingFromLastLevel;

    public Camera gameCamera;
    public Button shootButton;
    public Image shootButtonImage;
    public Button dashButton;
    public Image dashCooldownImage;
    public Image rageBarFillerSprite;
    public Image rageBarDudeHead;
    public Image rageBarDudeShadow;
    public Slot rageBarFlame;
    public Slot rageBarFlameShadow;
    public Image levelProgressBar;
    public Text levelText;
    public Text deadText;
    public Text infoText;
    public Image[] axeSlots;
    public Color lowAlphaWhite;

    private Rigidbody2D rgbd;
    private Coroutine infoTextRoutine;

    private void Awake()
    {
        Instance = this;
        playerNinja = GetComponent<Ninja>();
        rgbd = GetComponent<Rigidbody2D>();

        shootButton.onClick.AddListener(playerNinja.throwAxe);
        dashButton.onClick.AddListener(playerNinja.dash);
    }

    private void OnEnable()
    {
        updateAxeSlots();
    }

    private void Update()
    {
        // The last heading is kept when the input stops, so the player still throws that way.
        Vector2 direction = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
        direction.Normalize();

        if (direction != Vector2.zero)
        {
            lastDirection = direction;
        }

        velocity = direction * playerNinja.movementSpeed;

        if (!playerNinja.isDashing && !playerNinja.isDead)
        {
            rgbd.velocity = velocity;
        }

        rageBarFillerSprite.fillAmount = ragePoint / targetRagePoint;
    }

    public void getRagePoint(float point)
    {
        if (!playerNinja.isRaging)
        {
            ragePoint += point;

            if (ragePoint >= targetRagePoint)
            {
                ragePoint = targetRagePoint;
                playerNinja.rage();
            }
        }
    }

    public void stopRage()
    {
        ragePoint = 0;
    }

    public void disableDashButton()
    {
        dashButton.enabled = false;
        dashCooldownImage.fillAmount = 0;
    }

    public void activateDash()
    {
        dashButton.enabled = true;
        dashCooldownImage.fillAmount = 1;
    }

    /// <summary>
    /// Shows one slot per axe the player can carry, the held ones full.
    /// </summary>
    public void updateAxeSlots()
    {
        for (int i = 0; i < axeSlots.Length; i++)
        {
            axeSlots[i].gameObject.SetActive(i < playerNinja.slotCount);
            axeSlots[i].color = i < playerNinja.ownedAxes.Count ? Color.white : lowAlphaWhite;
        }
    }

    public void getInfoText(string text)
    {
        if (infoTextRoutine != null)
        {
            StopCoroutine(infoTextRoutine);
        }
        infoTextRoutine = StartCoroutine(infoTexter(text));
    }

    private IEnumerator infoTexter(string text)
    {
        infoText.text = text;
        infoText.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.7f);
        infoText.gameObject.SetActive(false);
    }
}
