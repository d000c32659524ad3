/*
 * Keeps a sound object alive across scene loads. Once a level load has been seen, it destroys
 * itself on the first frame in which none of its child audio sources is playing at a volume above
 * zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalsSounds : MonoBehaviour {
    private List<AudioSource> sources;

    private bool presentInNewLevel;

    void Awake() {
        DontDestroyOnLoad(gameObject);
        // Sources are gathered only once here, so child sources added later are never checked.
        sources = new List<AudioSource>(GetComponentsInChildren<AudioSource>());
    }

    void Update () {
        if (Application.isLoadingLevel) {
            // Stays true after the load finishes, so the check below keeps running every frame
            // until the object is destroyed.
            presentInNewLevel = true;
        }

        if (presentInNewLevel) {
            bool anyStillPlaying = false;
            for (int i = 0; i < sources.Count; i++) {
                AudioSource source = sources[i];
                if (source.isPlaying && source.volume > 0) {
                    anyStillPlaying = true;
                }
            }

            if (!anyStillPlaying) {
                Destroy(gameObject);
            }
        }
    }
}
