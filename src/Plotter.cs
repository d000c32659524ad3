/*
 * Draws up to ten scrolling value graphs over the screen. Callers push values with the static
 * SetValue using keys 0 to 9, and pushing a value enables that graph. Each graph keeps its last
 * 100 values in a ring buffer and is scaled between its own min and max. OnPostRender does the
 * drawing and also registers the first Plotter as the instance, so calls made before that first
 * render are dropped.
 */
using UnityEngine;

class CircularBuffer {
    
    public float[] data;

    int idxFirst = 0;
    int idxWrite = 0;

    int capacity;

    public int count = 0;

    public CircularBuffer(int capacity) {
        this.capacity = capacity;
        data = new float[capacity];
    }

    /// <summary>
    /// Once the buffer is full, each write overwrites the oldest slot and idxFirst moves on, so
    /// Get(0) stays the oldest: with capacity 3, adding a, b, c, d leaves d, b, c, and Get(0) is b.
    /// </summary>
    public void Add(float value) {
        data[idxWrite] = value;
        idxWrite = (idxWrite + 1) % capacity;
        if (count < capacity)
            count++;
        else
            idxFirst++;
    }

    public float Get(int index) {
        return data[(idxFirst + index) % capacity];
    }
}

public class Plotter : MonoBehaviour {
    const int PLOT_BUFFERS = 10;
    const int PLOT_BUFFER_CAPACITY = 100;    
    static Material lineMaterial = null;

    class PlotBuffer {
        public CircularBuffer buf;
        public float min;
        /// <summary>
        /// The default range 0 to 1 plots values unscaled. Color starts all zeros, which is fully
        /// transparent under the blending used, until SetColor is called.
        /// </summary>
        public float max = 1f;
        public Color color;
        public bool enabled = false;

        public PlotBuffer() {
            buf = new CircularBuffer(PLOT_BUFFER_CAPACITY);
        }

        public void SetRange(float min, float max) {
            this.min = min;
            this.max = max;
        }
    }

    static Plotter instance;
    PlotBuffer[] plotBuffers = new PlotBuffer[PLOT_BUFFERS];

    void Awake() {
        for (int i = 0; i < PLOT_BUFFERS; i++)  {
            plotBuffers[i] = new PlotBuffer();
        }        
    }

    public void OnPostRender() {
        if(instance == null) {
            instance = this;
        }

        CreateLineMaterial();
        lineMaterial.SetPass(0);

        GL.PushMatrix();
        GL.LoadOrtho();

        GL.Begin(GL.LINES);
        GL.Color(Color.black);
        {
            float xPos;
            // Draws a tick along the bottom edge for each of the 100 sample positions, in
            // LoadOrtho's 0..1 space.
            for (int i = 0, l = PLOT_BUFFER_CAPACITY; i < l; i++) {
                xPos = (float)i / PLOT_BUFFER_CAPACITY;
                GL.Vertex3(xPos, 0f, -1f);
                GL.Vertex3(xPos, 0.05f, -1f);
            }
        }
        GL.End();

        for (int i = 0; i < PLOT_BUFFERS; i++) {
            GL.Begin(GL.LINES);
            PlotBuffer pb = plotBuffers[i];
            if(pb.enabled) {
                GL.Color(pb.color);
                float min = pb.min;
                // Maps min to 0 and max to 1: with a range of -2 to 2, a value of 1 plots at 0.75.
                float magInv = 1f / (pb.max - pb.min);
                CircularBuffer buf = pb.buf;
                float x = 0;
                float y = (buf.Get(0) - min) * magInv;
                // Each pass draws one segment from sample j to j + 1, so a graph with a single
                // value draws nothing, and a full buffer spans x from 0 to 0.99.
                for (int j = 0, l = buf.count - 1; j < l; j++) {
                    GL.Vertex3(x, y, -1f);
                    x = (float)(j + 1) / PLOT_BUFFER_CAPACITY;
                    y = (buf.Get(j + 1) - min) * magInv;
                    GL.Vertex3(x, y, -1f);
                }
            }
            GL.End();
        }

        GL.PopMatrix();
    }

    public static void SetValue(int key, float value) {
        if(instance != null) {
            // key must be 0 to 9, otherwise the array index throws.
            PlotBuffer pb = instance.plotBuffers[key];
            pb.enabled = true;
            pb.buf.Add(value);
        }
    }

    public static void SetRange(int key, float min, float max) {
        if(instance != null) {
            instance.plotBuffers[key].SetRange(min, max);
        }
    }

    public static void SetColor(int key, Color colorNew) {
        if(instance != null) {
            instance.plotBuffers[key].color = colorNew;
        }
    }

    static void CreateLineMaterial() {
        // Built once and shared by all Plotters through the static field.
        if (!lineMaterial) {
            // Unity has a built-in shader that is useful for drawing
            // simple colored things.
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            lineMaterial = new Material(shader);
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Turn on alpha blending
            lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Turn backface culling off
            lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            // Turn off depth writes
            lineMaterial.SetInt("_ZWrite", 0);
            lineMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        }
    }
}
