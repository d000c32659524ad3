/*
 * Builds a row of segment-wide pieces across visualsWidth, each a quad with a triangular cap.
 * Every frame it raises their tops to heights driven by the audio spectrum. Each piece cycles
 * through a twelve-entry pattern of band mixes. Expansions of the linked color spheres lift the
 * whole row by a set distance at 20 units per second, and the lift is added to every top.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriangleVisuals : MonoBehaviour
{
	public float visualsWidth = 100.0f;

	public float segmentWidth = 2.0f;

	public float topWidthScale = 1.0f;
	public float bottomWidthScale = 1.0f;

	public AnimationCurve scaleCurve;

	public ColorSphere translateColorSphere0;
	public float translate0 = 10.0f;

	public ColorSphere translateColorSphere1;
	public float translate1 = 10.0f;

	public ColorSphere translateColorSphere2;
	public float translate2 = 5.0f;

	const float translationSpeed = 20.0f;

	/// <summary>
	/// These lists are parallel per vertex, five per box, so box i owns indices i*5 through i*5+4.
	/// </summary>
	List<Vector3> vertices = new List<Vector3>();
	List<Vector3> normals = new List<Vector3>();
	List<Vector2> uvs = new List<Vector2>();
	List<Vector4> tangents = new List<Vector4>();
	List<int> indices = new List<int>();
	List<int> binIndices = new List<int>();

	List<float> currentHeights = new List<float>();
	int boxCount;

	/// <summary>
	/// This is the spectrum buffer; GetSpectrumData needs a power-of-two length, and 128 is one.
	/// </summary>
	float[] sampleArray = new float[128];

	bool translateActive;
	float translateDist;
	float totalTranslation;

	// Use this for initialization
	void Start()
    {
		CreateMesh();

		// Twelve entries choose a band mix for each box, repeating every twelve boxes.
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

		if (translateColorSphere0)
		{
			translateColorSphere0.colorSphereExpanding += Translate0;
		}

		if (translateColorSphere1)
		{
			translateColorSphere1.colorSphereExpanding += Translate1;
		}

		if (translateColorSphere2)
		{
			translateColorSphere2.colorSphereExpanding += Translate2;
		}
	}

	/// <summary>
	/// Each handler restarts the move with its own distance, so an expansion mid-move replaces the
	/// distance still remaining.
	/// </summary>
	void Translate0()
	{
		translateActive = true;
		translateDist = translate0;
	}

	void Translate1()
	{
		translateActive = true;
		translateDist = translate1;
	}

	void Translate2()
	{
		translateActive = true;
		translateDist = translate2;
	}

	void AddBoxToMesh(Vector3 pos, float width, float height)
	{
		// Vertices 0 to 3 are top-left, top-right, bottom-right and bottom-left, and vertex 4 is
		// the apex above the top edge. The 0.501 factor makes neighbouring boxes overlap slightly.
		vertices.Add(pos + new Vector3(-width * 0.501f * topWidthScale, height * 0.5f));
		vertices.Add(pos + new Vector3(width * 0.501f * topWidthScale, height * 0.5f));
		vertices.Add(pos + new Vector3(width * 0.501f * bottomWidthScale, -height * 0.5f));
		vertices.Add(pos + new Vector3(-width * 0.501f * bottomWidthScale, -height * 0.5f));
		vertices.Add(pos + new Vector3(0.0f, height *0.5f + width * 0.501f));

		normals.Add(Vector3.zero);
		normals.Add(Vector3.zero);
		normals.Add(Vector3.zero);
		normals.Add(Vector3.zero);
		normals.Add(Vector3.zero);

		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);
		uvs.Add(Vector2.zero);

		tangents.Add(Vector4.zero);
		tangents.Add(Vector4.zero);
		tangents.Add(Vector4.zero);
		tangents.Add(Vector4.zero);
		tangents.Add(Vector4.zero);

		// These indices form two quad triangles (0,1,2 and 2,3,0) and one cap triangle (0,4,1),
		// relative to this box's first vertex.
		indices.Add(vertices.Count - 5);
		indices.Add(vertices.Count - 4);
		indices.Add(vertices.Count - 3);

		indices.Add(vertices.Count - 3);
		indices.Add(vertices.Count - 2);
		indices.Add(vertices.Count - 5);

		indices.Add(vertices.Count - 5);
		indices.Add(vertices.Count - 1);
		indices.Add(vertices.Count - 4);
	}

	void CreateMesh()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;

		// Example: a width of 100 with a segment of 2 places boxes at -50, -48 and so on up to 48,
		// which makes 50 boxes.
		float x = -visualsWidth * 0.5f;
		// The first box sits on the same baseline as the rest.
		AddBoxToMesh(new Vector3(x, 0.0f), segmentWidth, 30.0f);
		x += segmentWidth;
		boxCount++;
		currentHeights.Add(0.0f);

		while (x < visualsWidth * 0.5f)
		{
			AddBoxToMesh(new Vector3(x, 0.0f), segmentWidth, 30.0f);
			x += segmentWidth;
			boxCount++;
			currentHeights.Add(0.0f);
		}

		mesh.vertices = vertices.ToArray();
		mesh.triangles = indices.ToArray();
		mesh.normals = normals.ToArray();
		mesh.tangents = tangents.ToArray();
		mesh.uv = uvs.ToArray();
		GetComponent<MeshFilter>().mesh = mesh;
	}

	void UpdateHeights()
	{
		var listen = Globals.Camera.GetComponent<AudioListener>();
		AudioListener.GetSpectrumData(sampleArray, 0, FFTWindow.BlackmanHarris);
		int binIndex = 0;

		float baseIntensity = 0.0f;
		foreach (float sample in sampleArray)
		{
			baseIntensity += sample;
		}
		// A quarter of the sum of the whole spectrum serves as the base level for types 3 and 4.
		baseIntensity *= 0.25f;

		for (int i = 0; i < boxCount; i++)
		{
			float intensity = 0.0f;

			int binTypeIndex = binIndices[binIndex];
			binIndex++;
			if(binIndex == binIndices.Count)
			{
				binIndex = 0;
			}

			if(binTypeIndex == 1)
			{
				intensity += sampleArray[0] * 0.3f;
				intensity += sampleArray[10] * 10.0f;
				intensity += sampleArray[30] * 10.0f;
			}
			if (binTypeIndex == 2)
			{
				intensity += sampleArray[5] * 10.0f;
				intensity += sampleArray[15] * 15.0f;
				intensity += sampleArray[35] * 15.0f;
			}
			if (binTypeIndex == 3)
			{
				intensity = baseIntensity * 0.33f;
				intensity += sampleArray[10] * 10.0f;
				intensity += sampleArray[25] * 15.0f;
				intensity += sampleArray[55] * 15.0f;
			}
			if (binTypeIndex == 4)
			{
				intensity = baseIntensity * 0.5f;
				intensity += sampleArray[20] * 10.0f;
				intensity += sampleArray[55] * 15.0f;
				intensity += sampleArray[100] * 15.0f;
			}

			// This uses the top-left x, which UpdateMesh never changes. Example: the box at -50
			// with a segment of 2 has x of about -51.002, so the curve is read at about -12.75.
			float scale = scaleCurve.Evaluate(vertices[i * 5].x * 0.25f);

			// The target height is 10 plus the curve and audio terms. The lerp by 0.1 moves 10% of
			// the way each frame, so a height of 10 heading for 30 becomes 12.
			float intensityScale = 10.0f + scale * 10.0f + intensity * 25.0f;
			currentHeights[i] = Mathf.Lerp(currentHeights[i], intensityScale, 0.1f); 
		}
	}

	void UpdateMesh()
	{
		for(int i = 0; i < boxCount; i++)
		{
			// Only the top pair and the apex move, and the apex stays half a segment above the
			// top. The bottom pair keeps its place.
			vertices[i * 5] = new Vector3(vertices[i * 5].x, currentHeights[i] + totalTranslation, vertices[i * 5].z);
			vertices[i * 5 + 1] = new Vector3(vertices[i * 5 + 1].x, currentHeights[i] + totalTranslation, vertices[i * 5 + 1].z);
			vertices[i * 5 + 4] = new Vector3(vertices[i * 5 + 4].x, currentHeights[i] + totalTranslation + segmentWidth * 0.5f, vertices[i * 5 + 4].z);
		}

		Mesh mesh = GetComponent<MeshFilter>().mesh;

		mesh.vertices = vertices.ToArray();
	}

	void UpdateTranslation()
	{
		if (translateActive)
		{
			totalTranslation += translationSpeed * Time.deltaTime;
			translateDist -= translationSpeed * Time.deltaTime;

			// The move can overshoot the requested distance by at most one frame's step.
			if(translateDist <= 0.0f)
			{
				translateActive = false;
			}
		}
	}

	void Update()
	{
		// The translation is updated after the mesh is built, so a frame's translation step shows
		// up on the next frame.
		UpdateHeights();
		UpdateMesh();
		UpdateTranslation();
	}
}
