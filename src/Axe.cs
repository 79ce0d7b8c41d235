/*
 * Drives one pooled axe through its states: idle on the ground, carried by a ninja, thrown, or set
 * up as a rage axe. equipToNinja and setAsRageAxe parent it under the ninja's axesParent in throw
 * mode. throwAxe reparents it under the idle axes parent, pushes it and starts a timed stopper.
 * landToGround turns it back into a ground pickup with a random sprite, and Update returns
 * long-idle axes that are not on screen to the pool. OnTriggerEnter2D chooses between hit, pickup
 * and deflection from isIdle, isRageAxe and the touched ninja's state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Axe : MonoBehaviour
{
    private BoxCollider2D thisCollider;
    private SpriteRenderer thisSpriteRenderer;
    private Ninja ownerNinja;
    private Ninja collidedNinja;
    public bool isIdle;
    public bool isRageAxe;
    private Rigidbody2D rgbd;
    public float idleTimer;
    public Sprite throwModeSprite;
    public Sprite[] idleSprites;
    public Vector2 throwModeColliderOffset;
    public Vector2 thorModeColliderSize;
    public Vector2 idleModeColliderOffset;
    public Vector2 idleModeColliderSize;

    private void Awake()
    {
        thisCollider = GetComponent<BoxCollider2D>();
        thisSpriteRenderer = GetComponent<SpriteRenderer>();
        rgbd = GetComponent<Rigidbody2D>();
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Ninja"))
        {
            // The Ninja component is read from the collider's parent, so the tagged collider must
            // sit on a child of the ninja object.
            collidedNinja = other.transform.parent.GetComponent<Ninja>();

            if (!collidedNinja.isDead)
            {
                if (!collidedNinja.isRaging)
                {
                    if (!isIdle)
                    {
                        // A flying axe ignores its owner. Any other living, non-raging ninja is
                        // split along the axe's travel direction and killed, and the owner scores
                        // for its level.
                        if (collidedNinja != ownerNinja)
                        {
                            collidedNinja.divideIntoPieces(rgbd.velocity.normalized);
                            collidedNinja.die(ownerNinja.name);
                            ownerNinja.gainScore(collidedNinja.level, false, true, true);

                            // Ordinary axes drop where they hit and become pickups; rage axes go
                            // straight back to the pool.
                            if (!isRageAxe)
                            {
                                landToGround();
                            }
                            else
                            {
                                isIdle = false;
                                PoolManager.Instance.returnObjectToPool("Axe", this.gameObject);
                            }

                        }
                    }
                    else
                    {
                        // An idle axe is picked up only into a free slot; with slotCount 3 and
                        // three owned axes it stays on the ground.
                        if (collidedNinja.slotCount > collidedNinja.ownedAxes.Count)
                        {
                            equipToNinja(collidedNinja);
                            collidedNinja.getAxeFromGround(this);
                        }
                    }
                }
                else
                {
                    if (!isIdle && collidedNinja != ownerNinja)
                    {
                        // A raging ninja takes no hit and sends a foreign flying axe back the way
                        // it came; the axe keeps its owner.
                        rgbd.velocity = -rgbd.velocity;
                    }
                }
            }
            collidedNinja = null;
        }
    }

    private void Update()
    {
        // A flying axe that passes a border by more than its margin drops there. The margin is 1
        // unit on the sides, 0.6 at the top and 1.5 at the bottom.
        if (!isIdle && rgbd.velocity != Vector2.zero)
        {
            if (transform.position.x > GameManager.Instance.max_x_position + 1f)
            {
                landToGround();
            }
            else if (transform.position.x < GameManager.Instance.min_x_position - 1f)
            {
                landToGround();
            }
            else if (transform.position.y > GameManager.Instance.max_y_position + 0.6f)
            {
                landToGround();
            }
            else if (transform.position.y < GameManager.Instance.min_y_position - 1.5f)
            {
                landToGround();
            }
        }

        if (isIdle)
        {
            idleTimer += Time.deltaTime;
            // After 12.5 seconds idle the axe is pooled only once no camera renders its sprite.
            // Until then the timer keeps growing and the check repeats every frame.
            if (idleTimer >= 12.5f)
            {
                if (!thisSpriteRenderer.isVisible)
                {
                    idleTimer = 0;
                    isIdle = false;
                    PoolManager.Instance.returnObjectToPool("Axe", this.gameObject);
                }
            }
        }
    }

    // Equip Ninja
    public void equipToNinja(Ninja owner)
    {
        ownerNinja = owner;
        if (thisSpriteRenderer.sprite != throwModeSprite)
        {
            thisSpriteRenderer.sprite = throwModeSprite;
        }
        // Switches the collider to its throw shape and disables it, so a carried axe triggers
        // nothing until it is thrown.
        thisCollider.offset = throwModeColliderOffset;
        thisCollider.size = thorModeColliderSize;
        transform.parent = owner.axesParent;
        transform.localPosition = Vector3.zero;
        thisCollider.enabled = false;
        isIdle = false;
        isRageAxe = false;
    }

    //Throw Axe
    public void throwAxe(Vector2 throwPosition, Vector2 throwDirection)
    {
        // The position is set before reparenting, so throwPosition is local to the current parent.
        // Assigning parent then keeps the world position, and the scale is reset to one
        // afterwards.
        transform.localPosition = throwPosition;
        transform.parent = GameManager.Instance.idleAxesParent;
        transform.localScale = Vector3.one;
        // The force scales with throwDirection's length, so a unit vector gives the base push of
        // 750.
        rgbd.AddForce(throwDirection * 750);
        rgbd.angularVelocity = 750;
        thisCollider.enabled = true;
        // A stopper left from an earlier throw would land this one early.
        StopAllCoroutines();
        StartCoroutine(axeStopper());
    }

    public void setAsRageAxe(Ninja owner)
    {
        // Uses the same throw-mode setup as equipToNinja but leaves the collider's enabled state
        // as it is. Marking the axe as a rage axe makes every exit path pool it instead of landing
        // it.
        isRageAxe = true;
        ownerNinja = owner;
        if (thisSpriteRenderer.sprite != throwModeSprite)
        {
            thisSpriteRenderer.sprite = throwModeSprite;
        }
        thisCollider.offset = throwModeColliderOffset;
        thisCollider.size = thorModeColliderSize;
        transform.parent = owner.axesParent;
        transform.localPosition = Vector3.zero;
        isIdle = false;
    }

    IEnumerator axeStopper()
    {
        // After 0.45 seconds, an ordinary axe still flying under the idle parent lands. A rage axe
        // is pooled at that point.
        yield return new WaitForSeconds(.45f);
        if (!isRageAxe)
        {
            if (!isIdle)
            {
                if (transform.parent == GameManager.Instance.idleAxesParent)
                {
                    landToGround();
                }
            }
        } else
        {
            isIdle = false;
            PoolManager.Instance.returnObjectToPool("Axe", this.gameObject);
        }
    }

    private void landToGround()
    {
        // Clearing the velocity and owner makes the axe a pickup for the next ninja that touches
        // it. idleSprites must not be empty.
        isIdle = true;
        rgbd.velocity = Vector2.zero;
        rgbd.angularVelocity = 0;
        ownerNinja = null;
        thisSpriteRenderer.sprite = idleSprites[Random.Range(0, idleSprites.Length)];
        thisCollider.offset = idleModeColliderOffset;
        thisCollider.size = idleModeColliderSize;
    }
}
