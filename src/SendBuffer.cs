/*
 * Copies each audio block from this object's filter into a shared static buffer, so other filters,
 * such as the death downsample effect, can add it to their output through AddBuffer. Awake sizes
 * the buffer from the DSP buffer length for two channels. AddBuffer does nothing unless this
 * object's AudioSource was playing at the last Update.
 */
using UnityEngine;
using System;
 
public class SendBuffer : MonoBehaviour
{
    static float[] buffer = null;
    const int channelCount=2;
    static bool isPlaying;
    void Awake()
    {
         
        int bufferLength, numBuffers;
        AudioSettings.GetDSPBufferSize (out bufferLength, out numBuffers);
        buffer = new float[bufferLength * channelCount];
    }
    void OnAudioFilterRead(float[] data, int channels)
    {
        for (int i = 0, n = data.Length; i < n; i++)
        {
            // Copies the incoming block by its own length, which has to fit the buffer sized in
            // Awake.
            buffer[i] = data[i];
        }
    }

    void Update()
    {
        isPlaying = GetComponent<AudioSource>().isPlaying;
    }
    public static void AddBuffer(float[] inputBuffer)
    {
        if (!isPlaying)
        {
            return;
        }

        // A block of any other length gets an error log and is left unchanged.
        if (inputBuffer.Length != buffer.Length)
        {
            Debug.LogError("Buffer length mismatch! SendBuffer is broken - blame Halvorsen.");
            return;
        }
        for (int i = 0, n = inputBuffer.Length; i < n; i++)
        {
            inputBuffer[i] += buffer[i];
        }
    }

}
