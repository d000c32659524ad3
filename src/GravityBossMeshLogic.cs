/*
 * Morphs the boss mesh each time it is hit. Start builds a 15-point fan mesh and a table of target
 * shapes, and BossHit starts a transition. Update then blends the rim vertices between two
 * neighbouring shapes while shrinking and rotating the boss and resizing both hit triggers. Reset
 * restores the original vertices, scale and trigger sizes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GravityBossMeshLogic: MonoBehaviour {
    const float sizeScale = 0.75f;
    List<List<Vector3>> vertices = new List<List<Vector3>>();
    public AnimationCurve meshAnimCurve;

    MeshFilter meshFilter;
    Mesh mesh;
    bool hitActive = false;
    int bossprogress = 0;
    public BoxCollider2D hitTRigger;
    public BoxCollider2D extrahitTRigger;
    float timer;
    Vector3[] meshvertices;
    Vector3[] meshverticesStartPositions;

    void Start() {
        meshFilter = GetComponent<MeshFilter>();
        mesh = CreateMesh(15);
        meshvertices = mesh.vertices;
        meshFilter.mesh = mesh;
        // Twelve shapes run from 4 to 15 corners. Each fills its last x slots with a regular x-gon
        // and pads the earlier slots with one point on the right, so every shape has 15 points
        // matching the mesh rim.
        for (int x=4; x<16; x++) {
            List<Vector3> shape = new List<Vector3>();
            for (int i=0; i<15; i++) {
                shape.Add(Vector3.right * sizeScale);
            }
            for (int i=0; i<x; i++) {
                shape[15-x+i] = new Vector3(Mathf.Cos(-6.28318531f/x*i), Mathf.Sin(-6.28318531f/x*i), 0) * sizeScale;
            }
            vertices.Add(shape);
        }
        meshverticesStartPositions = new Vector3[meshvertices.Length];
        for (int i=0; i<meshvertices.Length; i++) {
            meshverticesStartPositions[i] = meshvertices[i];
        }
    }
    
    public void BossHit(int progress) {
        // Progress 12 or above starts no transition.
        if (progress < 12) {
            hitActive = true;
            bossprogress = progress;
            timer = 0;
        }
    }
    
    void UpdateHitActive () {
        timer += Time.deltaTime * 1.4f;
        float t = meshAnimCurve.Evaluate(timer);
        // Scale falls linearly from 1 to 0.9 as bossprogress - 1 + t goes from 0 to 10; progress 6
        // at t 0.5 gives 0.945.
        float scale = Mathf.Lerp(1f, 0.9f, Mathf.InverseLerp(0, 10, bossprogress - 1 + t));
        // Mesh index i reads shape slot i-1, starting at 2 so the centre and first rim point stay
        // as built. Progress p blends from shape Count-p to the next smaller one, so p 1 goes from
        // 15 corners to 14.
        for (int i=2; i<meshvertices.Length; i++) {
            meshvertices[i] = Vector3.Lerp(vertices[vertices.Count - bossprogress][i-1], vertices[vertices.Count - bossprogress-1][i-1], t);
        }
        transform.localScale = Vector3.one * 1f * scale;
        hitTRigger.size = Vector2.one * scale;
        extrahitTRigger.size = Vector2.one * scale;
        // Each hit adds a further -90 degrees about z, eased by t.
        Vector3 eulers = new Vector3(0, 0, -90*(bossprogress-1) - 90*t);
        transform.localRotation = Quaternion.Euler(eulers);
        mesh.vertices = meshvertices;
        if (t >= 1) {
            hitActive = false;
        }
    }
    
    
    public void Reset() {
        hitActive = false;
        bossprogress = 0;
        for (int i=0; i<meshvertices.Length; i++) {
            meshvertices[i] = meshverticesStartPositions[i];
        }
        mesh.vertices = meshvertices;
        transform.localScale = Vector3.one * 1f;
        hitTRigger.size = Vector2.one;
        extrahitTRigger.size = Vector2.one;
    }
    
    private Mesh CreateMesh (int vertexCount) {
        Mesh mesh = new Mesh();

        Vector3[] vertices = new Vector3[vertexCount + 1];
        vertices[0] = Vector3.zero;
        for (int i=0; i<vertexCount; i++) {
            vertices[i+1] = new Vector3(Mathf.Cos(-6.28318531f/vertexCount*i), Mathf.Sin(-6.28318531f/vertexCount*i), 0) * sizeScale;
        }
        // Triangle i joins the centre to rim points i+1 and i+2, with the last one wrapping to
        // point 1 to close the fan.
        int[] triangles = new int[vertexCount * 3];
        for (int i=0; i<vertexCount; i++) {
            triangles[i*3 + 0] = 0;
            triangles[i*3 + 1] = i+1;
            if (i == vertexCount-1) {
                triangles[i*3 + 2] = 1;
            }else {
                triangles[i*3 + 2] = i+1+1;    
            }
        }

        mesh.vertices = vertices;
        mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
        return mesh;
    }
    
    void Update() {
        if (hitActive) {
            UpdateHitActive();
        }
    }
}
