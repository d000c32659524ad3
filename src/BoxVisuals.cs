/*
 * Draws a row of audio-reactive bars as one runtime mesh, each bar a quad whose top edge follows
 * the music's spectrum. A component with no master samples the spectrum, eases a height for each
 * column and writes it into its vertex array every frame. A component with a master skips sampling
 * and copies the master's vertices instead, scaling x by the ratio of the two segment widths.
 * Start must build the mesh before Update runs, because both paths write into verticesArray.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BoxVisuals : MonoBehaviour {

    public AnimationCurve scaleCurve;

    public float visualsWidth = 100f;
    public float segmentWidth = 2f;
    public float topWidthScale = 1f;
    public float bottomWidthScale = 1f;

    public BoxVisuals master;

    int boxCount = 0;

    List<Vector3> vertices = new List<Vector3>();
    List<Vector3> normals = new List<Vector3>();
    List<Vector2> uvs = new List<Vector2>();
    List<Vector4> tangents = new List<Vector4>();

    List<int> indices = new List<int>();

    /// <summary>
    /// Repeating pattern of four spectrum mixes, filled in Start; column i uses entry i mod 12, so
    /// column 13 gets mix 3.
    /// </summary>
    List<int> binIndices = new List<int>();

    List<float> currentHeights = new List<float>();

    Vector3[] verticesArray;

    /// <summary>
    /// Unity's GetSpectrumData needs a power-of-two length of at least 64; the mixes below read
    /// bins up to 100.
    /// </summary>
    float[] sampleArray = new float[128];

    float scaleFrac = 0f;

    MeshFilter meshFilter;

    AudioListener listener;

    int leftCullIndex;
    int rightCullIndex;

    public Vector3[] GetVerticesArray() {
        return verticesArray;
    }

    void Start () {
        listener = Globals.Camera.GetComponent<AudioListener>();

        if(master != null) {
            // Example: a master segmentWidth of 2 and this one's 1 give 0.5, so a master vertex at
            // x -50 lands at -25 here.
            scaleFrac = segmentWidth / master.segmentWidth;
        }

        meshFilter = GetComponent<MeshFilter>();

        CreateMesh();

        binIndices.Add(1);
        binIndices.Add(3);
        binIndices.Add(2);

        binIndices.Add(1);
        binIndices.Add(4);
        binIndices.Add(3);

        binIndices.Add(2);
        binIndices.Add(4);
        binIndices.Add(1);

        binIndices.Add(2);
        binIndices.Add(3);
        binIndices.Add(4);
    }

    void AddBoxToMesh(Vector3 pos, float width, float height) {
        // Corners go top-left, top-right, bottom-right, bottom-left. Using 0.501 rather than 0.5
        // makes each quad slightly larger than width by height, so neighbours placed exactly width
        // apart overlap a little.
        vertices.Add(pos + new Vector3(-width * 0.501f * topWidthScale, height * 0.501f));
        vertices.Add(pos + new Vector3(width * 0.501f * topWidthScale, height * 0.501f));
        vertices.Add(pos + new Vector3(width * 0.501f * bottomWidthScale , -height * 0.501f));
        vertices.Add(pos + new Vector3(-width * 0.501f * bottomWidthScale, -height * 0.501f));
        normals.Add(Vector3.zero);
        normals.Add(Vector3.zero);
        normals.Add(Vector3.zero);
        normals.Add(Vector3.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        uvs.Add(Vector2.zero);
        tangents.Add(Vector4.zero);
        tangents.Add(Vector4.zero);
        tangents.Add(Vector4.zero);
        tangents.Add(Vector4.zero);
        // Two triangles, corners 0-1-2 and 2-3-0 of the quad just added, counted back from the end
        // of the list.
        indices.Add(vertices.Count - 4);
        indices.Add(vertices.Count - 3);
        indices.Add(vertices.Count - 2);
        indices.Add(vertices.Count - 2);
        indices.Add(vertices.Count - 1);
        indices.Add(vertices.Count - 4);
    }

    // Create mesh that we can manipulate at runtime
    void CreateMesh() {
        Mesh mesh = meshFilter.mesh;

        float boxX = -visualsWidth * 0.5f;
        float widthUsedForColumnCount = segmentWidth;
        if (master != null)
            widthUsedForColumnCount = master.segmentWidth;

        // The first box uses segmentWidth; it sits on the same baseline and its height is reset
        // each frame like the others.
        AddBoxToMesh(new Vector3(boxX, 0), segmentWidth, 30);
        boxX += widthUsedForColumnCount;
        boxCount += 1;
        currentHeights.Add(0f);

        // Columns step right from the left edge until they pass the right edge; with visualsWidth
        // 100 and spacing 2 the first sits at -50 and the last at 48, giving 50 columns.
        while (boxX < visualsWidth * 0.5f) {
            AddBoxToMesh(new Vector3(boxX, 0), widthUsedForColumnCount, 30);
            boxX += widthUsedForColumnCount;
            boxCount += 1;
            currentHeights.Add(0f);
        }

        // verticesArray is the copy edited every frame; the vertices list keeps the build-time
        // positions that UpdateHeights reads x from.
        verticesArray = vertices.ToArray();

        mesh.vertices = verticesArray;
        mesh.triangles = indices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.tangents = tangents.ToArray();
        mesh.uv = uvs.ToArray();

        meshFilter.mesh = mesh;
    }

    void UpdateHeights() {
        AudioListener.GetSpectrumData(sampleArray, 0, FFTWindow.BlackmanHarris);

        int binIndex = 0;

        float averageMiddleHigh = 0f;

        for (int i = 0; i < sampleArray.Length; i++) {
            averageMiddleHigh += sampleArray[i];
        }
        // Sum of all 128 bins times 0.25, used as a base term by mixes 3 and 4.
        averageMiddleHigh = averageMiddleHigh * 0.25f;

        // Update heights
        for (int i = 0; i < boxCount; i++) {   
            float sample = 0f;

            int input = binIndices[binIndex];

            binIndex++;
            if (binIndex == binIndices.Count)
                binIndex = 0;

            if (input == 1) {
                sample += sampleArray[0] * 0.3f;
                sample += sampleArray[10] * 10;
                sample += sampleArray[30] * 10;
            }
            if(input == 2) {
                sample += sampleArray[5] * 10;
                sample += sampleArray[15] * 15;
                sample += sampleArray[35] * 15;
            }
            if(input == 3) {
                sample = averageMiddleHigh * 0.33f;
                sample += sampleArray[10] * 10;
                sample += sampleArray[25] * 15;
                sample += sampleArray[55] * 15;
            }
            if (input == 4) {
                sample = averageMiddleHigh * 0.5f;
                sample += sampleArray[20] * 10;
                sample += sampleArray[55] * 15;
                sample += sampleArray[100] * 15;
            }

            // Reads x of the quad's top-left corner from the unchanged build-time list; with the
            // defaults the leftmost column, at about -51, samples the curve near -12.75.
            float distanceCurveVal = scaleCurve.Evaluate(vertices[i * 4].x * 0.25f);
            float targetHeight = 10f + distanceCurveVal * 10f + sample * 25;
            // Moves 10% of the way to the target on each call: heading from 0 toward 20 it reaches
            // 2, then 3.8.
            currentHeights[i] = Mathf.Lerp(currentHeights[i], targetHeight, 0.1f);
        }
    }

    void UpdateMesh() {
        for (int i = 0; i < boxCount; i++) {
            // Only the two top corners move, and they are set to an absolute y; the bottom corners
            // keep their build-time y of -15.03, which comes from the height of 30 passed at
            // creation.
            verticesArray[i * 4] = new Vector3(verticesArray[i * 4].x, currentHeights[i], verticesArray[i * 4].z);
            verticesArray[i * 4 + 1] = new Vector3(verticesArray[i * 4 + 1].x, currentHeights[i], verticesArray[i * 4 + 1].z);
        }

        Mesh mesh = meshFilter.mesh;
        mesh.vertices = verticesArray;
    }

    void UpdateCulling() {
        
    }

    void Update() {
        if (master == null) {
            UpdateHeights();
            UpdateMesh();
        }
        else {
            Vector3[] masterVerticesArray = master.GetVerticesArray();
            // This copy needs this array to be at least as long as the master's; y and z are
            // copied unchanged.
            for (int i = 0; i < masterVerticesArray.Length; i++) {
                verticesArray[i] = masterVerticesArray[i];
                verticesArray[i].x = masterVerticesArray[i].x * scaleFrac;
            }

            Mesh mesh = meshFilter.mesh;
            mesh.vertices = verticesArray;
        }
    }
}
