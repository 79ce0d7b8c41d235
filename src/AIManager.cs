/*
 * Keeps one shared instance that answers nearest-target queries for ninjas. Each ninja reports its
 * position through updatePosition, which writes into locations at the index where ninjas holds a
 * transform of the same name. The two lists are therefore parallel and must keep the same length
 * and order. requestClosestNinja reads those cached positions rather than live transforms, so its
 * answers reflect the last reported positions. requestClosestAxe instead scans the live children
 * of the game manager's idle axes parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIManager : MonoBehaviour
{
    public static AIManager Instance;
    /// <summary>
    /// Keeps the first instance; a later duplicate removes only this component, not its game
    /// object.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)      
        {
            Instance = this;   
        }       
        else     
        {
            Destroy(this); 
        }    
    }

    public List<Transform> ninjas;
    public List<Vector3> locations;
    private float xlocation;
    private float ylocation;
    private float nearestDistance;
    private string myName;
    private Transform nearestNinja;
    private Transform nearestAxe;
    private float nearestAxeDistance;

    public void updatePosition(Transform myNinja)
    {
        for (int i = 0; i < ninjas.Count; i++)
        {
            // Matching is by name, so every entry sharing myNinja's name gets the position, and a
            // name not in the list changes nothing.
            if (ninjas[i].name == myNinja.name)
            {
                locations[i] = myNinja.position;
            }
        }
    }

    public Transform requestClosestNinja(GameObject myNinja)
    {
        myName = myNinja.GetComponent<Ninja>().name;

        xlocation = myNinja.transform.position.x;
        ylocation = myNinja.transform.position.y;

        // Seeds the search with whichever of the first two entries is not the caller, so at least
        // two ninjas must be listed. Distances are squared 2D values compared without a square
        // root; for example an offset of (3,4) gives 25.
        if (myName == ninjas[0].name)
        {
            nearestNinja = ninjas[1];
            nearestDistance = (locations[1].x - xlocation) * (locations[1].x - xlocation) + (locations[1].y - ylocation) * (locations[1].y - ylocation);
        }
        else
        {
            nearestNinja = ninjas[0];
            nearestDistance = (locations[0].x - xlocation) * (locations[0].x - xlocation) + (locations[0].y - ylocation) * (locations[0].y - ylocation);
        }
        // An inactive seed is kept only when no active ninja is found.
        if (!nearestNinja.gameObject.activeSelf)
        {
            nearestDistance = float.MaxValue;
        }

        // Entries sharing the caller's name and inactive ones are skipped. Only a strictly smaller
        // distance replaces the current pick, so ties keep the earlier entry.
        for (int i = 1; i < ninjas.Count; i++)
        {
            if (ninjas[i].name != myName && ninjas[i].gameObject.activeSelf)
            {
                if ((locations[i].x - xlocation) * (locations[i].x - xlocation) + (locations[i].y - ylocation) * (locations[i].y - ylocation) < nearestDistance)
                {
                    nearestNinja = ninjas[i];
                    nearestDistance = (locations[i].x - xlocation) * (locations[i].x - xlocation) + (locations[i].y - ylocation) * (locations[i].y - ylocation);
                }
            }
        }

        return nearestNinja;
    }

    public Transform requestClosestAxe(GameObject myNinja)
    {
        if (GameManager.Instance.idleAxesParent.childCount > 0)
        {
            nearestAxe = GameManager.Instance.idleAxesParent.GetChild(0);
            // Starts from the first idle axe and keeps any strictly closer one; Vector2.Distance
            // ignores z.
            nearestAxeDistance = Vector2.Distance(GameManager.Instance.idleAxesParent.GetChild(0).position, myNinja.transform.position);

            for (int i = 1; i < GameManager.Instance.idleAxesParent.childCount; i++)
            {
                if (Vector2.Distance(GameManager.Instance.idleAxesParent.GetChild(i).transform.position, myNinja.transform.position) < nearestAxeDistance)
                {
                    nearestAxe = GameManager.Instance.idleAxesParent.GetChild(i);
                    nearestAxeDistance = Vector2.Distance(GameManager.Instance.idleAxesParent.GetChild(i).position, myNinja.transform.position);
                }
            }
        }

        return nearestAxe;
    }
}
