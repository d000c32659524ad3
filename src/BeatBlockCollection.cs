/*
 * Forwards a beat, or a switch of beat listening, to every BeatBlock under this object. Children
 * are looked up on each call, so later hierarchy changes are picked up.
 */
using UnityEngine;

public class BeatBlockCollection : MonoBehaviour {
	public void OnBeat(){
		BeatBlock[] cBlocks = GetComponentsInChildren<BeatBlock>();
		foreach (BeatBlock block in cBlocks){
			block.OnBeat();
		}
	}

	public void ActivateCollection(){
		BeatBlock[] cBlocks = GetComponentsInChildren<BeatBlock>();
		
		foreach (BeatBlock block in cBlocks){
			block.ActivateBeatListening();
		}
	}
	public void DeactivateCollection(){
		BeatBlock[] cBlocks = GetComponentsInChildren<BeatBlock>();
		
		foreach (BeatBlock block in cBlocks){
			block.DeactivateBeatListening();
		}
	}
}
