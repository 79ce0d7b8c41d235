/*
 * Steers an AI-controlled ninja each frame. Update turns the body to face the current direction,
 * applies the velocity unless the ninja is dashing, and pushes it back from the arena borders.
 * Every 0.2 seconds, while nothing blocks it, Update runs the behaviour for the current state:
 * random wandering, heading for the nearest axe, or chasing or fleeing the nearest ninja. The
 * chosen newDirection is reached gradually because direction is lerped toward it. turner
 * coroutines block state updates while aiming, then throw an axe and set a cooldown that Update
 * uses to restore canAttack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Brain : MonoBehaviour
{
    public enum AIDifficulty { Dumb, Easy, Normal, Hard, Hunter }
    private Vector2 right = new Vector2(1, 0);
    private Vector2 left = new Vector2(-1, 0);
    private Vector2 up = new Vector2(0, 1);
    private Vector2 down = new Vector2(0, -1);

    public float angle;
    public float movementDecisionRate;
    private float movementDecisionTimer;
    private float randomRun;
    private float stateTimer;
    private float horizontalMovement;
    private float verticalMovement;
    private float attackTimer;
    private float attackCoolDown;
    public bool turningBack;
    public bool isOnEdge;
    public bool canAttack;
    public bool isRotating;
    public Vector2 direction;
    public Vector2 newDirection;
    public Vector2 lastDirection;
    private Vector2 lineDirection;
    public Vector2 velocity;
    private Rigidbody2D rb2D;
    private Vector3 cross;
    private Ninja ownerNinja;
    public AIDifficulty difficulty;
    public AIState state;

    public enum AIState
    {
        Idle,
        Farming,
        Targetting
    }

    private void Awake()
    {
        ownerNinja = GetComponent<Ninja>();
        rb2D = GetComponent<Rigidbody2D>();
        velocity = Vector2.zero;
        direction = Vector2.zero;
        lastDirection = Vector2.up;
    }

    private void Start()
    {
        MovementAI();
    }

    private void OnEnable()
    {
        isOnEdge = false;
        turningBack = false;
        isRotating = false;
        state = AIState.Idle;
        turningBack = false;
        lastDirection = Vector2.up;
        cross = Vector3.zero;
        velocity = Vector2.zero;
        angle = 0;
        // Setting the timer to the rate lets the MovementAI call below pick a fresh random heading
        // as soon as any frame time has passed.
        movementDecisionTimer = movementDecisionRate;
        MovementAI();
        canAttack = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!ownerNinja.isDead)
        {

            // Converts direction to an angle from +x in the range 0 to 360. Vector2.Angle only
            // returns 0 to 180, so the sign of the cross product's z tells the two halves apart.
            // Adding 180 faces the sprite the other way. For example, (0,-1) gives an angle of 90,
            // negative z makes it 270, and adding 180 gives 450, which wraps to 90.
            cross = Vector3.Cross(right, direction);
            angle = Vector2.Angle(right, direction);
            if (cross.z < 0)
                angle = 360 - angle;

            angle += 180;
            if (angle > 360)
                angle -= 360;

            if (ownerNinja.body.rotation.z != angle)
            {
                ownerNinja.body.rotation = Quaternion.Euler(0, 0, angle);
            }

            ///refresh rigidbody and velocity

            if (!ownerNinja.isDashing)
            {
                rb2D.velocity = velocity;
            }

            // Runs before the state refresh, so a border push sets isOnEdge and blocks the refresh
            // in the same frame.
            checkBoundries();

            if (!isOnEdge && !turningBack && !isRotating && !ownerNinja.isDashing)
            {
                //refresh AI after a period of time
                stateTimer += Time.deltaTime;
                // On an edge, checkBoundries sets stateTimer to -5 every frame, so about 5.2
                // seconds pass after leaving the edge before the next state decision.
                if (stateTimer > 0.2f)
                {
                    stateTimer = 0;
                    switch (state)
                    {
                        case AIState.Idle:
                            MovementAI();
                            break;

                        case AIState.Farming:
                            // These states need nearestAxe or nearestNinja to be set on the Ninja.
                            RunToPieces(ownerNinja.nearestAxe.position - ownerNinja.transform.position);
                            break;
                        case AIState.Targetting:
                            TargetAI(ownerNinja.nearestNinja.position - ownerNinja.transform.position);
                            break;
                        default:
                            break;
                    }

                    if (state == AIState.Idle && direction == Vector2.zero)
                    {
                        movementDecisionTimer = 0;
                        MovementAI();
                    }

                }
            }

            if (!ownerNinja.isDashing)
            {
                // Each frame direction moves 2*deltaTime of the way toward newDirection, about 3%
                // at 60 fps. It is then normalized so speed stays at movementSpeed. A zero
                // direction stays zero and the ninja stops.
                direction = Vector2.Lerp(direction, newDirection, Time.deltaTime * 2f);
            }

            if (direction != Vector2.zero)
            {
                lastDirection = direction;
            }
            direction.Normalize();
            velocity = direction * ownerNinja.movementSpeed;

            //avaible to attack again
            attackTimer += Time.deltaTime;
            // attackCoolDown is set in turner. While it is still 0, canAttack is set back to true
            // every frame.
            if (attackTimer >= attackCoolDown)
            {
                attackTimer = 0;
                canAttack = true;
            }
        }
    }

    public void TargetAI(Vector2 targetdirection)
    {
        if (ownerNinja.nearestNinja != null)
        {
            // A target with a pController is engaged only once GameManager's playerDieTime exceeds
            // 5. Until then this ninja heads straight away from it.
            if (ownerNinja.nearestNinja.GetComponent<Ninja>().pController == null || (ownerNinja.nearestNinja.GetComponent<Ninja>().pController != null && GameManager.Instance.playerDieTime > 5f))
            {
                if (!ownerNinja.isRaging)
                {
                    if (Vector2.Distance(ownerNinja.nearestNinja.transform.position, transform.position) < 12)
                    {

                        // Within 12 units, the ninja attacks if it holds at least as many axes as
                        // its living target. Otherwise randomRun takes an integer from 0 to 9, and
                        // values 0 and 1 make it flee and dash, which happens about 20% of the
                        // time; the rest of the time it attacks.
                        if (ownerNinja.ownedAxes.Count >= ownerNinja.nearestNinja.GetComponent<Ninja>().ownedAxes.Count && !ownerNinja.nearestNinja.GetComponent<Ninja>().isDead)
                        {
                            //chase and attack
                            newDirection = targetdirection;
                            newDirection.Normalize();

                            // turner blocks state decisions for the aim time and then throws.
                            StartCoroutine(turner(Random.Range(0.5f, 1.25f), true));
                        }
                        else
                        {
                            randomRun = Random.Range(0, 10);

                            if (randomRun <= 1)
                            {
                                //run away
                                newDirection = -targetdirection;
                                newDirection.Normalize();
                                StartCoroutine(turner(Random.Range(1.25f, 1.75f), false));
                                if (ownerNinja.canDash)
                                {
                                    ownerNinja.dash();
                                }
                            }
                            else
                            {
                                //chase and attack
                                newDirection = targetdirection;
                                newDirection.Normalize();
                                StartCoroutine(turner(Random.Range(0.25f, 1.25f), true));
                            }
                        }
                    }
                }
                else
                {
                    // A raging ninja skips the axe comparison and attacks anything within 15
                    // units.
                    if (Vector2.Distance(ownerNinja.nearestNinja.transform.position, transform.position) < 15)
                    {
                        //chase and shoot
                        newDirection = targetdirection;
                        newDirection.Normalize();
                        StartCoroutine(turner(Random.Range(0.25f, 1f), true));
                    }
                }
            }
            else
            {
                newDirection = -targetdirection;
                newDirection.Normalize();
            }
        }
    }

    public void MovementAI()
    {
        // In Idle, Update calls this only about every 0.2 seconds, and each call adds one frame's
        // deltaTime. The timer therefore grows far slower than real time: with a rate of 1 at 60
        // fps, a new heading takes about 60 calls, roughly 12 seconds.
        movementDecisionTimer += Time.deltaTime;

        if (movementDecisionTimer > movementDecisionRate)
        {
            getNewPosition(false);
        }

        //avoid ninja with no rage power and no axes 
        if (ownerNinja.nearestNinja != null && ownerNinja.ownedAxes.Count == 0 && Vector2.Distance(ownerNinja.nearestNinja.position, transform.position) < 10)
        {
            newDirection = -(ownerNinja.nearestNinja.position - ownerNinja.transform.position);
            newDirection.Normalize();

            //run away
            randomRun = Random.Range(0, 10);
            if (randomRun <= 1)
            {
                StartCoroutine(turner(Random.Range(1.25f, 1.75f), false));
                if (ownerNinja.canDash)
                {
                    ownerNinja.dash();
                }
            }
        }
    }

    public void getNewPosition(bool turnBack)
    {
        if (!turnBack)
        {
            horizontalMovement = Random.Range(-1f, 1f);
            verticalMovement = Random.Range(-1f, 1f);
            newDirection = new Vector2(horizontalMovement, verticalMovement);
        }
        else
        {
            // Turning back reverses the current direction; a zero direction stays zero after
            // normalizing.
            newDirection = -direction;
        }
        newDirection.Normalize();
        movementDecisionTimer = 0;
    }

    public void RunToPieces(Vector2 pieceDirection)
    {
        // Resets the wander timer, so a later MovementAI call waits a full decision period before
        // picking a random heading.
        movementDecisionTimer = 0;
        newDirection = pieceDirection;
        newDirection.Normalize();
    }

    private void checkBoundries()
    {
        // Within 8 units of a border, the ninja is set straight inward with no lerp. Only the
        // first matching border applies, x before y, so in a corner it moves along x only.
        if (transform.position.x > GameManager.Instance.max_x_position - 8)
        {
            direction = left;
            newDirection = left;
            stateTimer = -5f;
            isOnEdge = true;
        }
        else if (transform.position.x < GameManager.Instance.min_x_position + 8)
        {
            direction = right;
            newDirection = right;
            stateTimer = -5f;
            isOnEdge = true;
        }
        else if (transform.position.y > GameManager.Instance.max_y_position - 8)
        {
            direction = down;
            newDirection = down;
            stateTimer = -5f;
            isOnEdge = true;
        }
        else if (transform.position.y < GameManager.Instance.min_y_position + 8)
        {
            direction = up;
            newDirection = up;
            stateTimer = -5f;
            isOnEdge = true;
        }
        else
        {
            isOnEdge = false;
        }
    }

    IEnumerator turner(float aimTime, bool isAttacking)
    {
        // While isRotating is set, Update skips state decisions, so the newDirection chosen by the
        // caller is kept for aimTime.
        isRotating = true;
        yield return new WaitForSeconds(aimTime);
        isRotating = false;

        if (isAttacking)
        {
            if (!ownerNinja.isDead)
            {
                attackTimer = 0;
                //aim and throw axe
                if (ownerNinja.ownedAxes.Count > 1)
                {
                    // With two or more axes, rolls 4 to 9 (6 of 10) give an integer cooldown of 1
                    // or 2 seconds, and the other rolls give 0.1 seconds. With fewer axes the
                    // cooldown is 2, 3 or 4 seconds.
                    if (Random.Range(0, 10) > 3)
                    {
                        attackCoolDown = Random.Range(1, 3);
                    }
                    else
                    {
                        attackCoolDown = 0.1f;
                    }
                }
                else
                {
                    attackCoolDown = Random.Range(2, 5);
                }
                // canAttack stays false until Update's attackTimer reaches the new cooldown.
                canAttack = false;
                ownerNinja.throwAxe();
            }
        }
    }
}
