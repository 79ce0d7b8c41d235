/*
 * Runs one ninja character, either the human-controlled one, when a PlayerController sits on the
 * same object, or an AI one steered by a Brain component. OnEnable resets per-life state, picks
 * colours and skin, searches for a spawn point and hands out a first axe. Update then copies
 * movement from the controller or brain, keeps the Spine animation in step, re-pins held axes to
 * the lineup for their count, and ticks the dash cooldown and the glow fade. Held axes come from
 * PoolManager, sit under axesParent and are tracked in ownedAxes. Score gains feed level progress,
 * which AI ninjas apply at once and the player sees animated by coroutines. Kills and throws build
 * rage, which throws extra axes until rageTimer runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;
using GameAnalyticsSDK;
using DG.Tweening;

public class Ninja : MonoBehaviour {

	public PlayerController pController;

	public TrailRenderer dashTrail;
	public SpriteRenderer glowSprite;

	/// <summary>
	/// Exit flag for the player's spawn-search loop in OnEnable.
	/// </summary>
	private bool canSpawn;

	public Vector2 direction;
	public Vector2 velocity;
	public Vector2 throwPosition;
	public Vector3 throwRotation;

	public Transform body;
	public Transform nearestNinja;
	public Transform nearestAxe;

	public Transform axesParent;
	public GameObject rageAnimObject;

	private Transform closestNinjaToSpawn;

	/// <summary>
	/// For an AI ninja the first OnEnable only sets this flag, so setup runs from the second
	/// activation on; the player runs setup on every enable.
	/// </summary>
	private bool isFirstEnablePassed;

	public SkeletonAnimation bodyAnimation;
	public SkeletonAnimation rageAnimation;
	public BoxCollider2D bodyCollider;
	public TextMesh playerName;

	/// <summary>
	/// Attempts made by the player's spawn search; thresholds at 75 and 150 relax the distance
	/// rule.
	/// </summary>
	private int tryCount;

	public int score;
	public int slotCount;
	public int level;

	private int tempId;
	public float movementSpeed;
	public float targetLevelProgress;
	private float levelProgress;
	private float levelProgressGoal;
	public float dashCooldownTimer;
	public float rageTimer;

	/// <summary>
	/// AI-only rage meter: +1 per thrown axe, +4 per kill while not raging, decays by 0.5 per
	/// second, and rage starts on a kill that leaves it at 10 or more.
	/// </summary>
	public float aiRagePoint;

	public bool playerTargetter;
	public bool isDead;
	public bool isThrowing;
	public bool isDashing;
	public bool canDash;
	public bool isRaging;
	private bool isGlowing;
	public bool isSkinEquipped;

	public Color ninjaColor;
	public Color ninjaShadowColor;
	public Color nameColor;

	/// <summary>
	/// Local positions for N held axes; lineUpAxes indexes these by axe index, so each list needs
	/// at least as many entries as its axe count.
	/// </summary>
	public List<Vector2> oneAxedLineUp;
	public List<Vector2> twoAxedLineup;
	public List<Vector2> threeAxedLineup;
	public List<Vector2> fourAxedLineup;
	public List<Vector2> fiveAxedLineup;
	public List<Vector2> sixAxedLineup;
	/// <summary>
	/// Copy of the lineup for the current axe count, reapplied by Update every frame; empty when no
	/// lineup applies.
	/// </summary>
	public List<Vector2> tempLineUpList;

	public List<Vector3> oneAxedLineUpRotations;
	public List<Vector3> twoAxedLineupRotations;
	public List<Vector3> threeAxedLineupRotations;
	public List<Vector3> fourAxedLineupRotations;
	public List<Vector3> fiveAxedLineupRotations;
	public List<Vector3> sixAxedLineupRotations ;
	public List<Vector3> tempLineupRotationList;

	/// <summary>
	/// Axes currently held; index 0 is the one throwAxe releases.
	/// </summary>
	public List<Axe> ownedAxes;

	private Color tempGlowColor;
	private Color tempTrailColor;
	private Color tempDieColor;
	private Color tempNameColor;

	private Rigidbody2D rgbd;

	private Brain brain;
	private Vector2 newPosition;
	private Vector3 tempScale;

	private GameObject tempAxe;
	private GameObject tempRageAxe;

	/// <summary>
	/// Set for AI ninjas that start with 500 or more score; they get their axes from
	/// fullYourAxeSlots instead of getFirstAxe.
	/// </summary>
	private bool isBigAI;

	private Slot headSlot;
	private Slot headShadowSlot;
	private Slot handSlot;
	private Slot handShadowSlot;
	private Slot eyesSlot;
	private Slot strokeSlot;
	private Slot rageSlot;
	private Slot rageShadowSlot;
	public Slot crownSlot;

	private Vector2 axeDirection;
	/// <summary>
	/// While true, rager spawns no further rage axe; rageFlagger holds it for 0.25 seconds.
	/// </summary>
	private bool rageFlag;

	private Color tempDieEffectColor;
	private int numberOfPieces;
	private GameObject[] pieceList; 
	private float baseDegree;
	private float degree;
	private Vector3 dragPositionVector;
	private int randomSkinId;

	/// <summary>
	/// Nearest-ninja distance left by the latest findClosestNinja call, read by the spawn loop.
	/// </summary>
	private float dist = 0;

	/// <summary>
	/// Dash cooldown length in seconds; also the divisor for the player's cooldown fill.
	/// </summary>
	private float initialDashCooldown = 3f;

	private void Awake(){
		score = 0;
		// Places the name text on its own sorting layer so it draws apart from the sprites.
		playerName.GetComponent<MeshRenderer>().sortingLayerName = "PlayerName";
		brain = GetComponent<Brain>();
		pController = GetComponent<PlayerController>();
		rgbd = GetComponent<Rigidbody2D>();
		ownedAxes = new List<Axe>();
		tempLineUpList = new List<Vector2>();
		tempLineupRotationList = new List<Vector3>();
		dashTrail.sortingLayerName = "Default";
		dashTrail.sortingOrder = 1;

		crownSlot = bodyAnimation.Skeleton.FindSlot("crown");
		headSlot = bodyAnimation.Skeleton.FindSlot("guy_background");
		headShadowSlot = bodyAnimation.Skeleton.FindSlot("guy_shadow");
		handSlot = bodyAnimation.Skeleton.FindSlot("hand_background");
		handShadowSlot = bodyAnimation.Skeleton.FindSlot("hand_shadow");
		eyesSlot = bodyAnimation.Skeleton.FindSlot("eyes");
		strokeSlot = bodyAnimation.Skeleton.FindSlot("guy_stroke");
		rageSlot = rageAnimation.Skeleton.FindSlot("f0_layer1");
		rageShadowSlot = rageAnimation.Skeleton.FindSlot("f0_layer0");

		// Integer roll 0..99 bucketed into skins: 0–12 gives skin 0 with no skin equipped (13%),
		// 13–30 skin 1 (18%), 31–50 skin 2 (20%), 51–65 skin 3, 66–80 skin 4 (15% each), 81–90
		// skin 5 (10%), 91–99 skin 6 (9%).
		randomSkinId = Random.Range(0,100);
		if(randomSkinId <= 12){
			randomSkinId = 0;
			isSkinEquipped = false;
		}else if(randomSkinId > 12 && randomSkinId <= 30){
			randomSkinId = 1;
			isSkinEquipped = true;
		}else if(randomSkinId > 30 && randomSkinId <= 50){
			randomSkinId = 2;
			isSkinEquipped = true;
		}else if(randomSkinId > 50 && randomSkinId <= 65){
			randomSkinId = 3;
			isSkinEquipped = true;
		}else if(randomSkinId > 65 && randomSkinId <= 80){
			randomSkinId = 4;
			isSkinEquipped = true;
		}else if(randomSkinId > 80 && randomSkinId <= 90){
			randomSkinId = 5;
			isSkinEquipped = true;
		}else if(randomSkinId > 90){
			randomSkinId = 6;
			isSkinEquipped = true;
		}
	}

	public void OnEnable(){
		
		// AI ninjas skip setup on their very first activation; the player always passes because
		// pController is set in Awake.
		if(isFirstEnablePassed || pController != null){
			resetValues();

			if(pController == null){
				if(!isSkinEquipped){
					// The same index picks both colour and shadow, so colorList and
					// ColorListShadow must be the same length.
					tempId = Random.Range(0,GameManager.Instance.colorList.Count);
					ninjaColor = GameManager.Instance.colorList[tempId];
					ninjaShadowColor = GameManager.Instance.ColorListShadow[tempId];
				}else{
					ninjaColor = GameManager.Instance.skinColorList[randomSkinId];
					ninjaShadowColor = GameManager.Instance.skinColorListShadow[randomSkinId];
				}
				// The skin name is the numeric id; slots are reset to setup pose after the skin
				// change, and the slot colours set below overwrite that pose.
				bodyAnimation.Skeleton.SetSkin(randomSkinId.ToString());
				bodyAnimation.Skeleton.SetSlotsToSetupPose();

				// 40% chance (rolls 0..3 of 0..9) of a head start worth 4..19 levels of progress,
				// i.e. 200..950 score; reaching 500 (a gain of 10 or more) makes a big AI, whose
				// second gain with isFirstGain true fills its axe slots.
				if(Random.Range(0,10) <= 3){
					gainScore(Random.Range(4,20),false,false,false);
					if(score >= 500){
						isBigAI = true;
						gainScore(Random.Range(10f,20f),true,false,false);
					}
				}

				//get an random X/Y for the Ninja not in player viewport and spawn it there.
				if((GameManager.Instance.player.gameObject.activeSelf)){
					// Spawn points stay 10 units inside the arena bounds.
					newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f, GameManager.Instance.max_x_position - 10f);
					newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

					// Rerolls while the point lies within 15 units of the player on both axes,
					// i.e. inside a 30 by 30 square around the player.
					while(Mathf.Abs(GameManager.Instance.player.transform.position.x-newPosition.x) < 15f && Mathf.Abs(GameManager.Instance.player.transform.position.y-newPosition.y) < 15f){
						newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f, GameManager.Instance.max_x_position - 10f);
						newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);
					}
				}else{
					newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f, GameManager.Instance.max_x_position - 10f);
					newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);
				}

				transform.position = newPosition;
			}else{

				//Eğer EquippedSkinId degeri 0 ise oyuncu bir skin kullanmadigi icin
				//renk kodlarini buna gore duzenliyorum.
				if(PlayerPrefs.GetInt("EquippedSkinId",0) == 0){
					// With no skin, colours come from the saved colour id, which is also reported
					// as an analytics design event.
					ninjaColor = GameManager.Instance.getSelectedNinjaColor((PlayerPrefs.GetInt("PlayerColorId")));
					ninjaShadowColor = GameManager.Instance.getSelectedNinjaShadowColor((PlayerPrefs.GetInt("PlayerColorId")));
					GameAnalytics.NewDesignEvent("GD_Player_ColorID",PlayerPrefs.GetInt("PlayerColorId"));

					bodyAnimation.Skeleton.SetSkin("0");
					isSkinEquipped = false;
				}else{
					ninjaColor = GameManager.Instance.skinColorList[PlayerPrefs.GetInt("EquippedSkinId")];
					ninjaShadowColor = GameManager.Instance.skinColorListShadow[PlayerPrefs.GetInt("EquippedSkinId")];

					bodyAnimation.Skeleton.SetSkin(PlayerPrefs.GetInt("EquippedSkinId").ToString());
					isSkinEquipped = true;
				}
				bodyAnimation.Skeleton.SetSlotsToSetupPose();

				//get an random X/Y for the Player not in player viewport and spawn it there.
				newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f, GameManager.Instance.max_x_position - 10f);
				newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

				// Up to try 75 a point must be at least 12 units from the nearest ninja; from try
				// 76 a point at least 7 units away is accepted; after 150 tries any point is
				// taken. findClosestNinja measures against every entry of
				// GameManager.Instance.ninjas, and with an empty list dist keeps its last value.
				tryCount = 0;
				findClosestNinja(newPosition);
				canSpawn = false;

				while(!canSpawn){
					tryCount++;

					if(dist < 12f){
						newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f, GameManager.Instance.max_x_position - 10f);
						newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);

						findClosestNinja(newPosition);
					}else{
						canSpawn = true;
					}

					if(tryCount > 75){
						if(dist < 7f){
							newPosition.x = Random.Range(GameManager.Instance.min_x_position + 10f, GameManager.Instance.max_x_position - 10f);
							newPosition.y = Random.Range(GameManager.Instance.min_y_position + 10f, GameManager.Instance.max_y_position - 10f);
						
							findClosestNinja(newPosition);
						}else{
							canSpawn = true;
						}
					}

					if(tryCount > 150){
						canSpawn = true;
					}
				}

				transform.position = newPosition;


				// Despawns any other active ninja within 15 units of the chosen point.
				for(int a = 0; a < GameManager.Instance.ninjas.Count;a++){
					if(pController.gameObject != GameManager.Instance.ninjas[a] && GameManager.Instance.ninjas[a].activeSelf && Vector2.Distance(newPosition,GameManager.Instance.ninjas[a].transform.position) < 15f){
						PoolManager.Instance.Despawn(GameManager.Instance.ninjas[a]);
					}
				}
			}


			dashTrail.enabled = false;

			#region colors
			//Spawnlanan ninjaya random bir renk ve bu renge uygun shadow renk secilir.
			//Shadow renkler gozluk,bicak,kafa derisi icin gerekli.
			tempTrailColor = ninjaColor;
			// The dash trail fades in the ninja's colour from 0.7 alpha to fully transparent.
			tempTrailColor.a = 0.7f;
			dashTrail.startColor = tempTrailColor;
			tempTrailColor.a = 0f;
			dashTrail.endColor = tempTrailColor;

			// Skinned ninjas keep the skin's own head and hand colours; the rage animation is
			// tinted either way.
			if(!isSkinEquipped){
				headSlot.SetColor(ninjaColor);
				headShadowSlot.SetColor(ninjaShadowColor);
				handSlot.SetColor(ninjaColor);
				handShadowSlot.SetColor(ninjaShadowColor);
			}

			rageSlot.SetColor(ninjaColor);
			rageShadowSlot.SetColor(ninjaShadowColor);

			if(pController != null){
				pController.dashCooldownImage.color = ninjaColor;
				pController.rageBarFillerSprite.color = ninjaColor;

				pController.rageBarDudeHead.color = ninjaColor;
				pController.rageBarDudeShadow.color = ninjaShadowColor;
				pController.rageBarFlame.SetColor(ninjaColor);
				pController.rageBarFlameShadow.SetColor(ninjaShadowColor);
			}
			#endregion

			// Restores nameColor at once, undoing the fade-out from the last death.
			fadePlayerName(false, 0f);

			bodyAnimation.timeScale = 1;
			bodyAnimation.state.SetAnimation (0, "run_withAxe", true);
			
			// Big AI ninjas already got axes from gainScore; a player resuming from the last level
			// gets none here.
			if(!isBigAI){
			if(pController == null || (pController != null && !pController.isStartingFromLastLevel) ){
					getFirstAxe();
				}
			}

			// A random 0–2 second delay staggers the polling coroutines so ninjas don't all query
			// managers on the same frame.
			StartCoroutine(courutineStarter(Random.Range(0f,2f)));

			// Returns to the pool any axe left under axesParent that is not in ownedAxes.
			removeNonAttachedAxes();
		}
		isFirstEnablePassed = true;
	}


	private void Update(){
		if(!isDead){
			if(pController != null){
				direction = pController.lastDirection;
				velocity = pController.velocity;
			}else{
				direction = brain.lastDirection;
				velocity = brain.velocity;

				// Decays AI rage by 0.5 per second while not raging, e.g. 4 points drain in 8
				// seconds, clamped at 0.
				if(!isRaging){
					if(aiRagePoint > 0){
						aiRagePoint -= Time.deltaTime * 0.5f;
					}else if(aiRagePoint != 0){
						aiRagePoint = 0;
					}
				}
			}

			///Check animation and timeScale of Ninja at every frame.
			if(rgbd.velocity != Vector2.zero && !isDashing && !isRaging){
				if(bodyAnimation != null && bodyAnimation.timeScale != 1){
					bodyAnimation.timeScale = 1;
				}
			}else{
				if(!isThrowing && !isRaging && bodyAnimation != null && bodyAnimation.timeScale != 0){
					bodyAnimation.timeScale = 0;
				}
			}

			// Picks the run animation by whether any axe is held; when the ninja stops, clearing
			// AnimationName makes the name check fail so the run animation is set afresh once
			// velocity returns.
			if(!isThrowing && !isDashing && !isRaging){
				if
				(velocity != Vector2.zero){

					if(ownedAxes.Count > 0){
						if(bodyAnimation.AnimationName != "run_withAxe"){
							bodyAnimation.timeScale = 1;
							bodyAnimation.state.SetAnimation (0, "run_withAxe", true);
						}
					}else{
						if(bodyAnimation.AnimationName != "run_withoutAxe"){
							bodyAnimation.timeScale = 1;
							bodyAnimation.state.SetAnimation (0, "run_withoutAxe",true);
						}
					}
				}else{
					if(bodyAnimation.AnimationName == "run_withoutAxe" || bodyAnimation.AnimationName == "run_withAxe"){
						bodyAnimation.timeScale = 0;
						bodyAnimation.AnimationName = string.Empty;
					}
				}
			}		

			///Adjust Axe Position on Hand
			if(ownedAxes.Count > 0 && tempLineUpList.Count > 0){
				for(int a = 0; a < ownedAxes.Count;a++){
					if( ownedAxes[a].transform.localEulerAngles != tempLineupRotationList[a]){
						ownedAxes[a].transform.localEulerAngles = tempLineupRotationList[a];
					}

					if((Vector2)ownedAxes[a].transform.localPosition != tempLineUpList[a]){
						ownedAxes[a].transform.localPosition = tempLineUpList[a];
					}
				}
			}

			//Check if axe dropped but still on the ninja.
			if(ownedAxes.Count < axesParent.childCount){
				removeNonAttachedAxes();
			}

			///check if throwing animation ended for throwing flag
			if(isThrowing && bodyAnimation.state.GetCurrent(0).AnimationTime >= bodyAnimation.state.GetCurrent(0).AnimationEnd){
				isThrowing = false;
			}

			///check dash cooldown timer if cant dash
			if(!canDash){
				dashCooldownTimer -= Time.deltaTime;

				if(pController != null){
					// Fill runs 0 to 1 as the timer falls from 3 to 0, e.g. 1.5 seconds left gives
					// (3 - 1.5) / 3 = 0.5.
					pController.dashCooldownImage.fillAmount = (initialDashCooldown -dashCooldownTimer) / initialDashCooldown;
				}

				if(dashCooldownTimer <= 0){
					canDash = true;
					if(pController != null){
						pController.activateDash();
					}
					dashCooldownTimer = initialDashCooldown;
				}
			}

			//decreasing the alpha value of glowing sprite if last axe hitted someone
			if(isGlowing){
				if(tempGlowColor.a > 0){
					if(tempGlowColor.a > 0.75f){
						tempGlowColor.a -= Time.deltaTime * 0.35f;
					}else{
						tempGlowColor.a-= Time.deltaTime * 0.8f;
					}
				}

				glowSprite.color = tempGlowColor;

				if(tempGlowColor.a <= 0){
					isGlowing = false;
					glowSprite.gameObject.SetActive(false);
				}
			}
		}
	}




	#region New Code
	/// <summary>
	/// Leaves dist at the smallest distance to any listed ninja; closestNinjaToSpawn changes only
	/// when a later entry beats the first, or is null and falls back to the first entry.
	/// </summary>
	private void findClosestNinja(Vector2 tempPosition){
		if(GameManager.Instance.ninjas.Count > 0){
			dist = Vector2.Distance(GameManager.Instance.ninjas[0].transform.position,tempPosition);

			for(int a = 1; a < GameManager.Instance.ninjas.Count;a++){
				if(Vector2.Distance(GameManager.Instance.ninjas[a].transform.position,tempPosition) < dist){
					dist = Vector2.Distance(GameManager.Instance.ninjas[a].transform.position,tempPosition);
					closestNinjaToSpawn = GameManager.Instance.ninjas[a].transform;
				}
			}

			if(closestNinjaToSpawn == null){
				closestNinjaToSpawn = GameManager.Instance.ninjas[0].transform;
			}
		}
	}

	/// <summary>
	/// Starts the three polling loops 0.1 seconds apart.
	/// </summary>
	private IEnumerator courutineStarter(float time){
		yield return new WaitForSeconds(time);
		StartCoroutine(updatePositionRoutine());
		
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(getNearestNinja());
		
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(getNearestAxe());
	}

	/// <summary>
	/// Reports this ninja's transform to AIManager every 0.1 seconds for as long as the coroutine
	/// runs.
	/// </summary>
	private IEnumerator updatePositionRoutine(){
		while(true){
			yield return new WaitForSeconds(0.1f);
			AIManager.Instance.updatePosition(transform);
		}
	}


	///Set nearestNinja to use.
	private IEnumerator getNearestNinja(){
		while(true){
			yield return new WaitForSeconds(0.1f);

			// Only AI ninjas act here; for the player the loop idles. A live player within 15
			// units is always chosen as the target.
			if(pController == null){
				if((PlayerController.Instance != null && PlayerController.Instance.gameObject.activeSelf && !PlayerController.Instance.playerNinja.isDead && Vector2.Distance(PlayerController.Instance.transform.position,transform.position) <= 15)){
					nearestNinja = PlayerController.Instance.transform;

					if(ownedAxes.Count > 0){
						brain.state = Brain.AIState.Targetting;
					}else

					if(brain.state != Brain.AIState.Farming){
						brain.state = Brain.AIState.Idle;
					}
				}else{
					
					// playerTargetter makes the player the target at any distance; otherwise
					// AIManager supplies the closest ninja.
					if(playerTargetter && PlayerController.Instance != null && PlayerController.Instance.gameObject.activeSelf){
						nearestNinja = PlayerController.Instance.transform;
					}else{
						nearestNinja = AIManager.Instance.requestClosestNinja(this.gameObject);
					}

					if(nearestNinja != null){
						if( (nearestNinja.gameObject.activeSelf)){
							// Targetting needs both a target within 15 units and a held axe;
							// otherwise the brain goes Idle, though an ongoing Farming state is
							// left alone.
							if(Vector2.Distance(nearestNinja.position,transform.position) < 15f){
								if(ownedAxes.Count > 0){
									brain.state = Brain.AIState.Targetting;
								}else
								if(brain.state != Brain.AIState.Farming){
									brain.state = Brain.AIState.Idle;
								}
							}else{
								if(brain.state != Brain.AIState.Farming){
									brain.state = Brain.AIState.Idle;
								}
							}
						}else{
							if(brain.state != Brain.AIState.Farming){
								brain.state = Brain.AIState.Idle;
							}
						}
					}else{
						if(brain.state != Brain.AIState.Farming){
							brain.state = Brain.AIState.Idle;
						}
					}
				}
			}
		}
	}


	///Set nearestAxe to use.
	private IEnumerator getNearestAxe(){
		// The condition ends this loop straight away for the player.
		while(pController == null){
			yield return new WaitForSeconds(1.25f);

			// Every 1.25 seconds an AI with a free slot and no target asks for the closest axe and
			// farms it if within 20 units; with full slots it returns to Idle unless targetting.
			if(ownedAxes.Count < slotCount){
				if(brain.state != Brain.AIState.Targetting){
					nearestAxe = AIManager.Instance.requestClosestAxe(this.gameObject);

					if(nearestAxe != null){
						axeDirection = (Vector2)(nearestAxe.position - transform.position);

						if(Vector2.Distance(nearestAxe.position, transform.position) < 20f){
							brain.state = Brain.AIState.Farming;
							brain.RunToPieces(axeDirection);
						}else{
							if(brain.state != Brain.AIState.Targetting){
								brain.state = Brain.AIState.Idle;
							}
						}
					}
				}
				
			}else
			if(brain.state != Brain.AIState.Targetting){
				brain.state = Brain.AIState.Idle;
			}
		}
	}


	#endregion


	/// <summary>
	/// Sets both the GameObject name and the floating label.
	/// </summary>
	public void SetName (string jellyname) {
		base.name = jellyname;
		playerName.text = jellyname;
	}


	/// <summary>
	/// Restores per-life defaults: one slot, level 1, the first progress target and the base speed,
	/// rage cooldown and scale.
	/// </summary>
	private void resetValues(){
		score = 0;
		slotCount = 1;
		level = 1;
		levelProgress = 0;
		levelProgressGoal = 0;

		// rageTimer starts full; rage() sets it full again before counting down.
		rageTimer = GameManager.Instance.initialRageCooldown;
		targetLevelProgress = GameManager.Instance.levelTargetProgresses[0];

		isDead = false;
		canDash = true;
		isDashing = false;
		isRaging = false;
		isThrowing = false;
		isBigAI = false;

		rgbd.velocity = Vector2.zero;
		dashCooldownTimer = initialDashCooldown;

		movementSpeed = GameManager.Instance.initialMoveSpeed;

		transform.localScale = Vector3.one;

		bodyCollider.gameObject.SetActive(true);
		bodyCollider.enabled = true;

		rageAnimObject.SetActive(false);
		axesParent.gameObject.SetActive(true);
		
		// Head, shadow, eyes and stroke slots are made visible again in case the ninja died while
		// raging, which hides them.
		headSlot.A = 1f;
		headShadowSlot.A = 1f;
		eyesSlot.A = 1f;
		strokeSlot.A = 1f;

		isGlowing = false;
		glowSprite.gameObject.SetActive(false);

		ownedAxes.Clear();

		// Returning an axe to the pool unparents it, so the loop walks the children from the end.
		if(axesParent.childCount != 0){
			for(int a = axesParent.childCount - 1; a >= 0;a--){
				PoolManager.Instance.returnObjectToPool("Axe",axesParent.GetChild(a).gameObject);
			}
		}
	}


	/// <summary>
	/// Only when no axe is parented: spawns one pooled axe, places it at the one-axe pose and
	/// copies that lineup so Update keeps it pinned.
	/// </summary>
	private void getFirstAxe(){
		if(axesParent.childCount == 0){
			
			tempAxe = PoolManager.Instance.Spawn("Axe",Vector3.zero,Quaternion.identity);
			ownedAxes.Add(tempAxe.GetComponent<Axe>());
			ownedAxes[0].equipToNinja(this);

			// eulerAngles sets the world rotation here, while lineUpAxes and Update use local
			// rotations.
			tempAxe.transform.eulerAngles = oneAxedLineUpRotations[0];
			tempAxe.transform.localPosition = oneAxedLineUp[0];

			tempLineUpList.Clear();
			tempLineupRotationList.Clear();
			for(int a = 0; a < oneAxedLineUp.Count;a++){
				tempLineUpList.Add(oneAxedLineUp[a]);
				tempLineupRotationList.Add(oneAxedLineUpRotations[a]);
			}
		}
	}

	/// <summary>
	/// Spawns one new axe per slot; each goes through getAxeFromGround, so the lineup is rebuilt
	/// after every addition.
	/// </summary>
	public void fullYourAxeSlots(){
		for(int a = 0; a < slotCount;a++){
			tempAxe = PoolManager.Instance.Spawn("Axe",Vector3.zero,Quaternion.identity);
			tempAxe.GetComponent<Axe>().equipToNinja(this);
			getAxeFromGround(tempAxe.GetComponent<Axe>());
		}
	}

	/// <summary>
	/// Adds one pooled axe as if picked up, rebuilding the lineup and the player's slot display.
	/// </summary>
	private void getLevelUpAxe(){
		tempAxe = PoolManager.Instance.Spawn("Axe",Vector3.zero,Quaternion.identity);
		tempAxe.GetComponent<Axe>().equipToNinja(this);

		getAxeFromGround(tempAxe.GetComponent<Axe>());
	}

	/// <summary>
	/// Walks children from the end because returning an axe to the pool unparents it and shifts
	/// later indices.
	/// </summary>
	public void removeNonAttachedAxes(){
		for(int a = axesParent.childCount - 1; a >= 0;a--){
			if(!ownedAxes.Contains(axesParent.GetChild(a).GetComponent<Axe>())){
				PoolManager.Instance.returnObjectToPool("Axe",axesParent.GetChild(a).gameObject);
			}
		}
	}

	/// <summary>
	/// Gets the axe from ground.
	/// if ninja owns a pController(player) instance -> update axe slot images,
	/// and re-enable the shoot button if it was disabled.
	/// </summary>
	/// <param name="theAxe">Axe.</param>
	public void getAxeFromGround(Axe theAxe){
		ownedAxes.Add(theAxe);
		lineUpAxes();

		if(pController != null){
			pController.updateAxeSlots();

			if(!pController.shootButton.enabled){
				pController.shootButtonImage.color = Color.white;
				pController.shootButton.enabled = true;
			}
		}

	}


	/// <summary>
	/// Blocked while dashing, raging or dead, and with no axe held.
	/// </summary>
	public void throwAxe(){
		if(!isDashing && !isRaging && !isDead){
			if(ownedAxes.Count > 0){

				isThrowing = true;
				bodyAnimation.timeScale = 1;
				
				// With more than one axe the reload variant plays; the last axe uses the variant
				// without reload.
				if(ownedAxes.Count > 1){

					bodyAnimation.state.SetAnimation (0, "throw_withReload",false);
				}else{
					bodyAnimation.state.SetAnimation (0, "throw_withoutReload",false);
				}

				// The front axe leaves from throwPosition along the current direction; the rest
				// are re-lined for the smaller count.
				ownedAxes[0].transform.localEulerAngles = throwRotation;
				ownedAxes[0].throwAxe(throwPosition,direction);

				ownedAxes.Remove(ownedAxes[0]);
				lineUpAxes();

				// The player gets 0.9 rage per throw and loses the shoot button once empty; an AI
				// adds 1 to aiRagePoint.
				if(pController != null){
					pController.updateAxeSlots();
					pController.getRagePoint(0.9f);

					if(ownedAxes.Count == 0){
						pController.shootButtonImage.color = pController.lowAlphaWhite;
						pController.shootButton.enabled = false;
					}
				}
				else
				{	//ragepoint icin
					aiRagePoint+=1;
				}
			

				// The collider is switched off and on again here, as after every size change in
				// levelUp and playerLevelUp.
				bodyCollider.enabled = false;
				bodyCollider.enabled = true;
			}
		}
	}

	/// <summary>
	/// Starts the cooldown that Update counts down while canDash is false.
	/// </summary>
	public void dash () {
		if(!isDead && canDash){
			isDashing = true;
			canDash = false;
			dashCooldownTimer = initialDashCooldown;
			dashTrail.enabled = true;

			if(pController != null){
				pController.disableDashButton();
			}

			StartCoroutine(ninjaDasher());
		}
	}

	/// <summary>
	/// Pushes along direction with 2500 force for 0.1 seconds, then stops dead; the trail stays 0.3
	/// seconds longer.
	/// </summary>
	private IEnumerator ninjaDasher() {
		rgbd.AddForce(direction*2500);
		yield return new WaitForSeconds(0.1f);

		isDashing = false;
		rgbd.velocity = Vector2.zero;
		yield return new WaitForSeconds(0.3f);
		dashTrail.enabled = false;
	}


	/// <summary>
	/// Runs about once a frame until rageTimer runs out or the ninja dies.
	/// </summary>
	private IEnumerator rager(){
		rageFlag = false;

		while(isRaging && !isDead){
			rageTimer -= Time.deltaTime;

			if(pController != null){
				// The player's rage bar drains linearly, e.g. half the cooldown left gives half of
				// targetRagePoint.
				pController.ragePoint = rageTimer / GameManager.Instance.initialRageCooldown * pController.targetRagePoint;
			}

			yield return new WaitForSeconds(Time.deltaTime); //Fixing ms

			// The throw animation loops during rage; near the start of each loop (time 0.1 or
			// less) one rage axe is spawned and thrown, with rageFlag blocking repeats for 0.25
			// seconds.
			if(bodyAnimation.state.GetCurrent(0).AnimationTime <= 0.1f && !rageFlag){
				StartCoroutine(rageFlagger());

				tempRageAxe = PoolManager.Instance.Spawn("Axe",Vector3.zero,Quaternion.identity);
				tempRageAxe.GetComponent<Axe>().setAsRageAxe(this);

				tempRageAxe.transform.localEulerAngles = throwRotation;
				tempRageAxe.GetComponent<Axe>().throwAxe(throwPosition,direction);
			}

			if(rageTimer <= 0){
				isRaging = false;
				isThrowing = false;

				axesParent.gameObject.SetActive(true);
				rageAnimObject.SetActive(false);

				headSlot.A = 1f;
				headShadowSlot.A = 1f;
				eyesSlot.A = 1f;
				strokeSlot.A = 1f;

				bodyAnimation.timeScale = 1;
				// Multiplying by 0.8 undoes rage's 1.25 boost, since 1.25 × 0.8 = 1.
				movementSpeed *= 0.8f;
			


				if(pController != null){
					pController.stopRage();
				}
				// A ninja left empty-handed after rage gets one axe back.
				if(ownedAxes.Count == 0){
					getLevelUpAxe();
				}
				
			}
		}
	}

	private IEnumerator rageFlagger(){
		rageFlag = true;
		yield return new WaitForSeconds(0.25f);
		rageFlag = false;
	}

	/// <summary>
	/// For 1 to 6 axes, sets each axe's local pose from the matching tables and copies the whole
	/// table for Update; for 0 or more than 6 axes the copies stay empty.
	/// </summary>
	private void lineUpAxes(){
		tempLineUpList.Clear();
		tempLineupRotationList.Clear();
		
		// With one axe only index 0 is posed.
		if(ownedAxes.Count == 1){
			ownedAxes[0].transform.localEulerAngles = oneAxedLineUpRotations[0];
			ownedAxes[0].transform.localPosition = oneAxedLineUp[0];

			for(int a = 0; a < oneAxedLineUp.Count;a++){
				tempLineUpList.Add(oneAxedLineUp[a]);
				tempLineupRotationList.Add(oneAxedLineUpRotations[a]);
			}

		}else
		if(ownedAxes.Count == 2){

			for(int a = 0; a < ownedAxes.Count;a++){
				ownedAxes[a].transform.localEulerAngles = twoAxedLineupRotations[a];
				ownedAxes[a].transform.localPosition = twoAxedLineup[a];
			}

			for(int a = 0; a < twoAxedLineup.Count;a++){
				tempLineUpList.Add(twoAxedLineup[a]);
				tempLineupRotationList.Add(twoAxedLineupRotations[a]);
			}

		}else
		if(ownedAxes.Count == 3){

			for(int a = 0; a < ownedAxes.Count;a++){
				ownedAxes[a].transform.localEulerAngles = threeAxedLineupRotations[a];
				ownedAxes[a].transform.localPosition = threeAxedLineup[a];
			}

			for(int a = 0; a < threeAxedLineup.Count;a++){
				tempLineUpList.Add(threeAxedLineup[a]);
				tempLineupRotationList.Add(threeAxedLineupRotations[a]);
			}

		}else
		if(ownedAxes.Count == 4){

			for(int a = 0; a < ownedAxes.Count;a++){
				ownedAxes[a].transform.localEulerAngles = fourAxedLineupRotations[a];
				ownedAxes[a].transform.localPosition = fourAxedLineup[a];
			}

			for(int a = 0; a < fourAxedLineup.Count;a++){
				tempLineUpList.Add(fourAxedLineup[a]);
				tempLineupRotationList.Add(fourAxedLineupRotations[a]);
			}
		}else

		if(ownedAxes.Count == 5){

			for(int a = 0; a < ownedAxes.Count;a++){
				ownedAxes[a].transform.localEulerAngles = fiveAxedLineupRotations[a];
				ownedAxes[a].transform.localPosition = fiveAxedLineup[a];
			}

			for(int a = 0; a < fiveAxedLineup.Count;a++){
				tempLineUpList.Add(fiveAxedLineup[a]);
				tempLineupRotationList.Add(fiveAxedLineupRotations[a]);
			}

		}else
		if(ownedAxes.Count == 6){
			
			for(int a = 0; a < ownedAxes.Count;a++){
				ownedAxes[a].transform.localEulerAngles = sixAxedLineupRotations[a];
				ownedAxes[a].transform.localPosition = sixAxedLineup[a];
			}

			for(int a = 0; a < sixAxedLineup.Count;a++){
				tempLineUpList.Add(sixAxedLineup[a]);
				tempLineupRotationList.Add(sixAxedLineupRotations[a]);
			}
			
		}
	}

	public void gainScore(float enemyLevel, bool isFirstGain, bool killScore,bool isGainingLevelupAxe){
	
		// Score adds 50 per unit, truncated, e.g. 2.5 gives 125.
		score += (int)(enemyLevel * 50);

		// No progress is tracked once maxLevel is reached.
		if(level != GameManager.Instance.maxLevel){
			//gain the level -- directly instead of tween -->only for NPCs
			if(pController == null){

				// AI progress applies at once; e.g. target 5, progress 4, gain 3 calls levelUp
				// with a leftover of 2.
				levelProgress += enemyLevel;

				if(levelProgress >= targetLevelProgress){
					levelUp(levelProgress - targetLevelProgress,isGainingLevelupAxe);
					
					if(!isFirstGain){ 
						tempGlowColor = Color.white;
						isGlowing = true;
						glowSprite.gameObject.SetActive(true);
					}
				}
				// A first gain fills the axe slots whether or not a level was gained.
				if(isFirstGain){
					fullYourAxeSlots();
				}
			}else{
				// The player's progress is animated towards levelProgressGoal. A gain that comes
				// while a tween runs raises the goal, and that tween carries it on. Otherwise only
				// a gain that crosses the target starts the level-up tween.
				if(levelProgress < levelProgressGoal || levelProgressGoal >= targetLevelProgress){
					levelProgressGoal += enemyLevel;
				}else if(levelProgress + enemyLevel >= targetLevelProgress){
					levelProgressGoal = levelProgress + enemyLevel;
					playerLevelUp(levelProgress + enemyLevel);

					if(!isFirstGain){ 
						tempGlowColor = Color.white;
						isGlowing = true;
						glowSprite.gameObject.SetActive(true);
					}

				}else{
					levelProgressGoal = levelProgress + enemyLevel;
					StartCoroutine(playerLevelProgressTween(levelProgress + enemyLevel,false,0));
				}
			}
		
		}

		// Player kill rewards: 2.5 rage unless raging, an EXP line unless the glow from a level-up
		// is showing, and a stored kill count.
		if(pController != null){
			if(!isFirstGain && killScore){
				if(!isRaging){
					pController.getRagePoint(2.5f);
				}

				if(!glowSprite.gameObject.activeSelf){
					pController.getInfoText("+ "+enemyLevel * 10+" EXP");
					
				}
				//killed ninja count get -
				GameManager.Instance.playerKillCount++;
				PlayerPrefs.SetInt("KillProgressCount",PlayerPrefs.GetInt("KillProgressCount")+1);
			}

			GameManager.Instance.playerScore = score;
			
		}else if(!isFirstGain && killScore){
			//ninja rage - AI
			if(!isRaging){
				// AI kill rage: 4 points per kill while not raging, so two kills and two throws
				// reach 10.
				aiRagePoint+=4;
			}

			if(aiRagePoint >= 10){
				aiRagePoint = 0;
				rage();	
			}
		}
	}

	/// <summary>
	/// Each level grows the scale by 6.5% and cuts speed by 5%; slots rise only while below
	/// maxLevel.
	/// </summary>
	private void levelUp(float extraPoint, bool gainLevelUpAxe){
		tempScale = transform.localScale;
		tempScale.x = transform.localScale.x*1.065f;
		tempScale.y = transform.localScale.y*1.065f;

		transform.localScale = tempScale;
		movementSpeed = movementSpeed*0.95f;

		if(slotCount < GameManager.Instance.maxLevel){
			slotCount++;

			if(gainLevelUpAxe){
				getLevelUpAxe();
			}
		}

		bodyCollider.enabled = false;
		bodyCollider.enabled = true;

		if(pController == null){
			level++;

			// The target for level N is entry N-1 of levelTargetProgresses.
			targetLevelProgress = GameManager.Instance.levelTargetProgresses[level-1];

			if(level < GameManager.Instance.maxLevel){
				levelProgress = extraPoint;

				// Leftover that already beats the new target recurses, e.g. target 6 with 7
				// leftover levels up again with 1.
				if(levelProgress >= targetLevelProgress){
					levelUp(levelProgress - targetLevelProgress,gainLevelUpAxe);
				}

			}else{
				levelProgress = 0;
			}
		}
	}

	/// <summary>
	/// Stops movement and collisions, hides the glow and fades the name over one second before the
	/// death coroutine runs.
	/// </summary>
	public void die(string killerName){
		isDead = true;

		bodyAnimation.timeScale = 0;
		movementSpeed = 0;

		rgbd.velocity = Vector2.zero;

		bodyCollider.enabled = false;
		bodyCollider.gameObject.SetActive(false);

		

		
		isGlowing = false;
		glowSprite.gameObject.SetActive(false);


		StartCoroutine(dieEffectCourutine(killerName));
		fadePlayerName( true, 1f);



	}

	private IEnumerator dieEffectCourutine(string killer) {

		if(pController != null){
			// Killer names longer than 14 characters are cut to their first 14.
			if(killer.Length > 14){
				pController.deadText.text = "Killed by '"+killer.Substring(0,14)+".'";
			}else{
				pController.deadText.text = "Killed by '"+killer+"'";
			}
			pController.deadText.gameObject.SetActive(true);

			yield return new WaitForSeconds(1);
		}

		// Axes are returned to the pool after the player's one-second death text, or at once for
		// an AI.
		if(axesParent.childCount != 0){
			for(int a = axesParent.childCount - 1; a >= 0;a--){
				PoolManager.Instance.returnObjectToPool("Axe",axesParent.GetChild(a).gameObject);
			}
		}
		yield return new WaitForSeconds(0.3f);

		// The player hands its level on and loads the dead scene; an AI goes back to the pool.
		if(pController != null){
			pController.previousLevel = level;

			StartCoroutine(GameManager.Instance.getDeadSceneCourutine());
		}else{
					
			PoolManager.Instance.Despawn(this.gameObject);
		}
	}

	/// <summary>
	/// Fading in restores nameColor instantly; fading out runs a coroutine.
	/// </summary>
	private void fadePlayerName(bool fadeOut,float time){
		if(fadeOut){
			StartCoroutine(fadeOutCourutine(time));
		}else{
			playerName.color = nameColor;
		}
	}
	/// <summary>
	/// Starts from opaque white and lowers alpha by elapsed time, so a one-second fade ends near
	/// zero.
	/// </summary>
	private IEnumerator fadeOutCourutine(float time){
		tempNameColor = Color.white;
	
			while(time > 0f){
			time -= Time.deltaTime;
			tempNameColor.a -= Time.deltaTime;
			playerName.color = tempNameColor;
			yield return new WaitForSeconds(Time.deltaTime);
		}
	}

	/// <summary>
	/// Animates levelProgress toward levelProgressGoal, filling the bar as progress over target.
	/// E.g. target 5, progress 3, gain 4: goal 7, playerLevelUp(7) fills to 5, resets, goal becomes
	/// 2, level 2, then fills to 2.
	/// </summary>
	private IEnumerator playerLevelProgressTween(float targetProgress,bool isLevelingUp,float extraProgress){
		if(!isLevelingUp){
			// Plain gains fill at 2 units per second.
			while(levelProgress < levelProgressGoal){
				levelProgress += Time.deltaTime * 2f;
				yield return new WaitForSeconds(Time.deltaTime * 0.5f);
				pController.levelProgressBar.fillAmount = levelProgress / targetLevelProgress;
			}
			// Gains that came during the tween may have crossed the target.
			if(levelProgressGoal >= targetLevelProgress){
				playerLevelUp(levelProgressGoal);
			}
		}else{
			// Fills the bar to full, then resets and runs on with the leftover at the new level,
			// with any gain that came during the tween.
			while(levelProgress < targetLevelProgress){
				levelProgress += Time.deltaTime * 3.5f;
				yield return new WaitForSeconds(Time.deltaTime * 0.5f);
				pController.levelProgressBar.fillAmount  = levelProgress / targetLevelProgress;
			}
			
			// The level counter rises here, when the bar fills, rather than in playerLevelUp.
			levelProgress = 0;
			levelProgressGoal -= targetLevelProgress;
			level++;
			
			if(level < GameManager.Instance.maxLevel){
				pController.levelText.text = "Level  "+level;
				targetLevelProgress = GameManager.Instance.levelTargetProgresses[level-1];
				// levelProgress is 0 at this point, so the slower 3-per-second fill runs only when
				// extraProgress is negative; otherwise 5 per second.
				if(extraProgress < levelProgress){
					while(levelProgress < levelProgressGoal){
						levelProgress += Time.deltaTime * 3f;
						yield return new WaitForSeconds(Time.deltaTime * 0.5f);
						pController.levelProgressBar.fillAmount = levelProgress / targetLevelProgress;
					}
				}else{
					while(levelProgress < levelProgressGoal){
						levelProgress += Time.deltaTime * 5f;
						yield return new WaitForSeconds(Time.deltaTime * 0.4f);
						pController.levelProgressBar.fillAmount = levelProgress / targetLevelProgress;
					}
				}

				// Leftover that reaches the new target chains another level-up.
				if(levelProgress >= targetLevelProgress){
					playerLevelUp(levelProgress);
				}
			}else{
				// At max level the bar stays empty.
				pController.levelText.text = "MAX LEVEL";
				levelProgress = 0;
				pController.levelProgressBar.fillAmount = 0;
			}
		}
	}

	/// <summary>
	/// Shows two info texts 0.75 seconds apart.
	/// </summary>
	private IEnumerator playerLevelUpTexter(){
		pController.getInfoText("LEVEL UP");
		yield return new WaitForSeconds(0.75f);
		pController.getInfoText("+1 SLOT");
	}


	/// <summary>
	/// Hides the head, eyes, stroke and held axes, shows the rage animation, speeds up by 25% and
	/// loops the reload throw at 1.5× while rager runs.
	/// </summary>
	public void rage(){
		isRaging = true;
		rageTimer = GameManager.Instance.initialRageCooldown;

		headSlot.A = 0f;
		headShadowSlot.A = 0f;
		eyesSlot.A = 0f;
		strokeSlot.A = 0f;

		axesParent.gameObject.SetActive(false);
		rageAnimObject.SetActive(true);

		bodyAnimation.timeScale = 1.5f;
		movementSpeed*=1.25f;
		bodyAnimation.state.SetAnimation (0, "throw_withReload", true);

		StartCoroutine(rager());
	}
	

	/// <summary>
	/// Player level-up: tweens the scale up 6.5% over 1.25 seconds with a bounce, cuts speed by 5%,
	/// widens the camera by 5.5%, raises the rage target by 20%, adds a slot and an axe, then
	/// animates the bar with the leftover.
	/// </summary>
	private void playerLevelUp(float totalLevelProgress){
		transform.DOScale(transform.localScale.x*1.065f,1.25f).SetEase(Ease.OutBounce);
		movementSpeed = movementSpeed*0.95f;
		pController.gameCamera.orthographicSize = pController.gameCamera.orthographicSize*1.055f;
		slotCount++;
		pController.targetRagePoint*=1.2f;

		getLevelUpAxe();
		pController.updateAxeSlots();

		bodyCollider.enabled = false;
		bodyCollider.enabled = true;

		StartCoroutine(playerLevelUpTexter());
		StartCoroutine(playerLevelProgressTween(totalLevelProgress,true,totalLevelProgress - targetLevelProgress));
	}

	/// <summary>
	/// Spawns level+2 pieces in the ninja's colour and pushes them out around divideDirection.
	/// </summary>
	public void divideIntoPieces(Vector3 divideDirection){
		
		numberOfPieces = level+2;
		pieceList = null;
		pieceList = new GameObject[numberOfPieces];

		// Integer division: level 1 gives 3 pieces and 100/4 = 25 degrees; level 2 gives 4 pieces
		// and 20 degrees.
		baseDegree = 100/(numberOfPieces+1);

		for(int a = 0; a < numberOfPieces;a ++){
			pieceList[a] = PoolManager.Instance.Spawn("Piece",new Vector2(transform.position.x,transform.position.y),Quaternion.identity);

			degree = baseDegree*a;

			pieceList[a].transform.GetComponent<SpriteRenderer>().color = ninjaColor;
			dragPositionVector = divideDirection;
			// Angles alternate sides and widen: with 25 degrees, pieces get 0, -25 and +50
			// degrees; force is 400 times a random 1.5–2 factor.
			dragPositionVector = Quaternion.Euler(0,0,degree*Mathf.Pow(-1,a)) * dragPositionVector;
			
			pieceList[a].GetComponent<Rigidbody2D>().AddForce(dragPositionVector * 400 * Random.Range(1.5f,2f));
		}
	}
}
