using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that keeps named pools of reusable objects ("Axe", "Piece"). A pool's free objects
/// are the inactive ones under its holder.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager Instance;

    [System.Serializable]
    public class Pool
    {
        public string name;
        public GameObject prefab;
        public Transform holder;
    }

    public List<Pool> pools;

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
    /// Activates a free object of the pool at the position and rotation, or a new copy of the
    /// pool's prefab when none is free.
    /// </summary>
    public GameObject Spawn(string poolName, Vector3 position, Quaternion rotation)
    {
        Pool pool = getPool(poolName);
        GameObject spawned = null;

        for (int i = 0; i < pool.holder.childCount; i++)
        {
            if (!pool.holder.GetChild(i).gameObject.activeSelf)
            {
                spawned = pool.holder.GetChild(i).gameObject;
                break;
            }
        }

        if (spawned == null)
        {
            spawned = Instantiate(pool.prefab, pool.holder);
        }

        // A pooled body keeps its velocity while inactive, so it starts again at rest.
        Rigidbody2D body = spawned.GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.velocity = Vector2.zero;
            body.angularVelocity = 0;
        }

        spawned.transform.position = position;
        spawned.transform.rotation = rotation;
        spawned.SetActive(true);
        return spawned;
    }

    public void returnObjectToPool(string poolName, GameObject pooledObject)
    {
        pooledObject.SetActive(false);
        pooledObject.transform.parent = getPool(poolName).holder;
    }

    /// <summary>
    /// Puts a ninja away; GameManager brings AIs back.
    /// </summary>
    public void Despawn(GameObject ninja)
    {
        ninja.SetActive(false);
    }

    private Pool getPool(string poolName)
    {
        for (int i = 0; i < pools.Count; i++)
        {
            if (pools[i].name == poolName)
            {
                return pools[i];
            }
        }
        return null;
    }
}
