/*
 * For the local player's object, switches each tagged 2D light on or off depending on distance and
 * line of sight. Two coroutines share the allLights list. One rebuilds the list every
 * lightUpdateInterval, starting at once. The other waits checkInterval and then enables or
 * disables every listed light. Both are started either from Start on the local player, or from
 * Initialize when the given owner is owned here.
 */
using Mirror;
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;

public class LightManager : NetworkBehaviour
{
    [SyncVar]
    public NetworkIdentity owner; // Identity of the player owning the light source
    public GameObject player;
    public LayerMask wallLayerMask; // Layer mask to detect walls
    public List<Light2D> allLights;

    public float checkInterval = 0.1f; // Interval to check visibility in seconds
    public float lightUpdateInterval = 1f; // Interval to update light sources in seconds
    public float maxDetectionDistance = 20f;


    private void Start()
    {
        Debug.Log("Started Light Manager");
        // Instances that are not the local player return before player is set, so no coroutines
        // run on them.
        if (!isLocalPlayer)
        {
            return;
        }
        player = gameObject;
        StartCoroutine(CheckVisibilityCoroutine());
        StartCoroutine(UpdateLightSourcesCoroutine());
    }

    public void Initialize(NetworkIdentity newOwner)
    {
        Debug.Log("Called initialize");
        owner = newOwner;
        if (owner != null)
        {
            // Coroutines start only on the peer that owns the identity passed in.
            if (owner.isOwned)
            {
                Debug.Log("Lucky!");
                player = gameObject;
                StartCoroutine(CheckVisibilityCoroutine());
                StartCoroutine(UpdateLightSourcesCoroutine());
            }
            else
            {
                Debug.Log("Not owned");
            }
        }
        else
        {
            Debug.Log("NULL OWNER!");
        }
    }

    private IEnumerator CheckVisibilityCoroutine()
    {

        while (true)
        {

            // Waiting first lets UpdateLightSources, which runs before its own first yield, fill
            // the list before the first check.
            yield return new WaitForSeconds(checkInterval);
            CheckVisibilityForLightsInRange();
           
        }
    }

    private IEnumerator UpdateLightSourcesCoroutine()
    {
        while (true)
        {
         
            UpdateLightSources();
            yield return new WaitForSeconds(lightUpdateInterval);
           
        }
    }

    private void UpdateLightSources()
    {
        // The whole list is replaced each pass, so lights tagged later are picked up within
        // lightUpdateInterval.
        allLights = GameObject.FindGameObjectsWithTag("Light")
                .Select(g => g.GetComponent<Light2D>())
                .ToList();
    }

    private void CheckVisibilityForLightsInRange()
    {
            foreach (Light2D otherLight in allLights)
        {

            float distance = Vector3.Distance(player.transform.position, otherLight.transform.position);
            Debug.Log("Check for "+otherLight.name + " distance is " + distance.ToString()+", when max is "+maxDetectionDistance.ToString());

            // Check if the distance is within the desired detection range
            if (distance <= maxDetectionDistance)
            {
                Debug.Log("For " + otherLight.name + "  it is less!");
                // Check for walls between the light sources
                Vector2 direction = (otherLight.transform.position - player.transform.position).normalized;
                // The ray length equals the distance, so only walls between player and light
                // count. A wall behind a light 8 units away is not hit.
                RaycastHit2D hit = Physics2D.Raycast(player.transform.position, direction, distance, wallLayerMask);

                // If a wall is hit by the raycast, hide the light
                if (hit.collider != null)
                {
                    Debug.Log("Hit a WALL!!!! "+otherLight.name);
                    otherLight.enabled = (false);
                   
                }
                else
                {
                    otherLight.enabled = (true);

                }

            }
            else
            {
                // Lights beyond maxDetectionDistance (20 by default) are hidden without a raycast.
                otherLight.enabled = (false);
             
            }


        }
    }

}
