/*
 * Spawns a transport block at startPosition on each beat. It reuses blocks that TransportBlock
 * hands back through AddFreeBlock and clones the hidden template only when none are free. Each
 * spawn takes the next colour in the list, cycling.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransportSystem : MonoBehaviour
{
	public GameObject startPosition;

	public GameObject transportBlockTemplate;

	private List<GameObject> activeBlocks = new List<GameObject>();

	private List<GameObject> freeBlocks = new List<GameObject>();

	public List<Color> colors;

	private int colorIndex;

	private void Start()
	{
		GetComponent<BeatListener>().onBeat += OnBeat;
		// Hidden so the template itself never moves. Clones of an inactive object start inactive,
		// and SpawnBlock activates them.
		transportBlockTemplate.SetActive(false);
	}

	private void OnBeat()
	{
		SpawnBlock();
	}

	public void AddFreeBlock(GameObject block)
	{
		freeBlocks.Add(block);
		activeBlocks.Remove(block);
	}

	private void SpawnBlock()
	{
		if (freeBlocks.Count == 0)
		{
			GameObject newBlock = Object.Instantiate(transportBlockTemplate);
			freeBlocks.Add(newBlock);
		}
		GameObject block = freeBlocks[0];
		freeBlocks.RemoveAt(0);
		block.SetActive(true);
		block.transform.position = startPosition.transform.position;
		block.GetComponent<TransportBlock>().StartTransportation();
		activeBlocks.Add(block);
		// colors must not be empty. With 3 colours, spawns use indices 0, 1, 2, 0, and so on.
		block.GetComponent<Renderer>().material.color = colors[colorIndex];
		colorIndex++;
		if (colorIndex >= colors.Count)
		{
			colorIndex = 0;
		}
	}

	private void Update()
	{
	}
}
