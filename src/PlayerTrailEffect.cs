/*
 * Leaves a trail behind the moving player by placing pooled PlayerTrailPart objects. There is one
 * pool for ground movement and one for airborne movement, each holding its template plus 50
 * clones. A countdown timer drains faster the faster the player moves, and each time it drops
 * below zero a part is taken from the front of the matching pool and placed at the player. Parts
 * hand themselves back through finishedEvent when their fade ends, which appends them to the pool
 * they were subscribed to.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerTrailEffect : MonoBehaviour
{
    List<PlayerTrailPart> parts = new List<PlayerTrailPart>();
    List<PlayerTrailPart> jumpparts = new List<PlayerTrailPart>();
	public PlayerTrailPart partTemplate;
	public PlayerTrailPart jumpPartTemplate;
	public Transform rotationNode;
    MyCharacterController player;
	float timer;



    // Use this for initialization
    void Start()
    {
        // Detached to the scene root, so parts parented here stay where they were placed instead
        // of following a former parent.
        transform.parent = null;
		player = Globals.player.GetComponent<MyCharacterController>();
        partTemplate.trailEffect = this;
        partTemplate.finishedEvent += PartFinished;
        parts.Add(partTemplate);
        for (int i = 0; i < 50; i++)
        {

            GameObject newPart = (GameObject)Instantiate(partTemplate.gameObject);
            newPart.transform.parent = transform;
            parts.Add(newPart.GetComponent<PlayerTrailPart>());
            newPart.GetComponent<PlayerTrailPart>().finishedEvent += PartFinished;
        }


		jumpPartTemplate.trailEffect = this;
		jumpPartTemplate.finishedEvent += JumpPartFinished;
		jumpparts.Add(jumpPartTemplate);
		for (int i = 0; i < 50; i++)
		{
			
			GameObject newPart = (GameObject)Instantiate(jumpPartTemplate.gameObject);
			newPart.transform.parent = transform;
			jumpparts.Add(newPart.GetComponent<PlayerTrailPart>());
			newPart.GetComponent<PlayerTrailPart>().finishedEvent += JumpPartFinished;
		}
    }

    void PartFinished(PlayerTrailPart part)
    {
        parts.Add(part);
    }

	void JumpPartFinished(PlayerTrailPart part)
	{
		jumpparts.Add(part);
	}

    // Update is called once per frame
    void Update()
    {
		float speed = player.GetVelocity().magnitude;
		// The timer drops by 3% of speed per frame; at speed 10 it goes 1, 0.7, 0.4, 0.1, -0.2, so
		// a part appears every third or fourth frame.
		timer -= speed * 0.03f;

		Vector2 groundVelocity = new Vector2(player.GetGroundVelocity().x, player.GetGroundVelocity().y);
		// Moving slowly, or only with the ground, resets the timer to 1 so no parts are spawned.
		if(speed <= 0.5f || (player.GetVelocity() - groundVelocity).magnitude <= 0.5f)
		{
			timer = 1;
		}

		List<PlayerTrailPart> partsList = parts;

		if(!player.IsOnGround())
		{
			partsList = jumpparts;
		}

		if(timer < 0.0f)
		{
			// With an empty pool no part appears, but the timer is still advanced.
			if(partsList.Count > 0)
			{
				PlayerTrailPart part = partsList[0];
				partsList.RemoveAt(0);
				// The fade time is 0.5 plus how far the timer overshot below zero, e.g. timer -0.2
				// gives 0.7; the position is raised 0.05 and moved 1 along z from the player.
				part.ActivateTrailPart(Globals.player.transform.position + new Vector3(0, 0.05f, 1), 0.5f - timer);
				part.transform.rotation = rotationNode.transform.rotation;
			}
			

			timer += 1;
		}

		


    }
}
