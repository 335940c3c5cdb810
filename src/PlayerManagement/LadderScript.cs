/*
 * Lets a player climb by key input while inside this trigger, and switches the invisible wall
 * colliders on or off depending on whether the ground trigger reports the player as grounded.
 * Enter and stay events from a Player-tagged object with an enabled PlayerController set canClimb,
 * and Enter also records that object. One whose controller is disabled sets climbing, which blocks
 * both the climbing movement and the stay logic until it exits. Update moves the recorded player
 * only while canClimb is set and climbing is not.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PlayerManagement
{
public class LadderScript : MonoBehaviour
{
    public bool canClimb;
    public bool climbing;
    public GameObject player;
    public List<Collider> invisibleWall;
    public bool onGround;

    private float speed = 5.0f;
    
    private void OnTriggerExit(Collider other)
    {
        if (!other) return;
        if (!other.gameObject.GetComponent<PlayerController>()) return;

        if (other.gameObject.GetComponent<PlayerController>().enabled)
        {
            canClimb = false;
            return;
        }
        climbing = false;
    }

    private void OnTriggerStay(Collider other)
    {
        if (climbing) return;
        if (other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled)
        {
            canClimb = true;
            if (!onGround)
            {
                foreach (var wall in invisibleWall)
                {
                    wall.enabled = true;
                }
            }
            else
            {
                foreach (var wall in invisibleWall)
                {
                    wall.enabled = false;
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            if (other.gameObject.GetComponent<PlayerController>().enabled)
            {
                if (climbing) return;
                canClimb = true;
                player = other.gameObject;
                foreach (var wall in invisibleWall)
                {
                    wall.enabled = true;
                }
            }
            else climbing = true;
        }
    }

    void Update()
    {
        if (!canClimb || climbing) return;
        if (Input.GetKey(KeyCode.D))
            player.transform.Translate(new Vector3(0, 1, 0)* (Time.deltaTime * speed));
        if (Input.GetKey(KeyCode.Q))
            player.transform.Translate(new Vector3(0, -1, 0)* (Time.deltaTime * speed));
    }
}
}
