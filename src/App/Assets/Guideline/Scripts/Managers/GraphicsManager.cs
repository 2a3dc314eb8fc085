/*
 * Holds the shaders, compute shaders and material shared by scene items, and switches the grid and
 * background objects on and off. Awake registers the single instance and fills shader and material
 * references left empty in the inspector by looking them up by name. SetLegacyLDShader moves a
 * material to a named shader, falling back to m_defaultLDShaderName, and OnPostRender draws a line
 * grid itself when no grid object is assigned.
 */
using UnityEngine;
using LORREDOR.Utils;

/// <summary>
/// Scene graphics: grid, background, and the shaders and materials shared by the scene items.
/// </summary>
public class GraphicsManager : MonoBehaviour
{
    private static GraphicsManager m_instance;

    public Shader m_transparentColorOverlayShader;
    public Shader m_transparentCutoutShader;
    public Texture m_envDiffuseCubeMap;
    public Material _reswizzleNormalsMaterial;
    [SerializeField] private ComputeShader m_occlusionComputeShader;
    [SerializeField] private ComputeShader m_uniformTexComputeShader;

    public GameObject m_grid;
    public GameObject m_background;
    public float m_gridHalfSize = 10.0f;
    public float m_gridStep = 1.0f;
    public Color m_gridColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    public string m_defaultLDShaderName = "Legacy Shaders/Diffuse";

    private bool m_showGrid = true;
    private bool m_showBackground = true;

    public static GraphicsManager GetInstance()
    {
        return m_instance;
    }

    public bool ShowGrid
    {
        get { return m_showGrid; }
        set
        {
            // The flag is stored even without a grid object, because OnPostRender reads it to
            // decide whether to draw the line grid.
            m_showGrid = value;
            if (m_grid != null)
                m_grid.SetActive(value);
        }
    }

    public bool ShowBackground
    {
        get { return m_showBackground; }
        set
        {
            m_showBackground = value;
            if (m_background != null)
                m_background.SetActive(value);
        }
    }

    public ComputeShader OcclusionComputeShader
    {
        get { return m_occlusionComputeShader; }
    }

    public ComputeShader UniformTexComputeShader
    {
        get { return m_uniformTexComputeShader; }
    }

    private void Awake()
    {
        if (m_instance != null)
        {
            Logger.LogError("Graphics manager must be a singleton!\n");
            Destroy(this);
            return;
        }
        m_instance = this;

        if (m_transparentColorOverlayShader == null)
            m_transparentColorOverlayShader = Shader.Find("LORREDOR/TransparentColorOverlay");
        if (m_transparentCutoutShader == null)
            m_transparentCutoutShader = Shader.Find("Legacy Shaders/Transparent/Cutout/Diffuse");
        if (_reswizzleNormalsMaterial == null)
            _reswizzleNormalsMaterial = new Material(Shader.Find("Hidden/ReswizzleNormals"));
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    /// <summary>
    /// Gives the material the low definition shader of the given name (its current shader when no name is given).
    /// </summary>
    public void SetLegacyLDShader(Material material, string shaderName, bool keepRenderQueue)
    {
        if (material == null)
            return;

        // With no name, the material gets the shader found under its own current shader's name, or
        // the default when it has no shader.
        if (string.IsNullOrEmpty(shaderName))
            shaderName = material.shader != null ? material.shader.name : m_defaultLDShaderName;

        Shader shader = Shader.Find(shaderName);
        if (shader == null)
        {
            Logger.LogWarning("Shader " + shaderName + " not found for material " + material.name + "\n");
            shader = Shader.Find(m_defaultLDShaderName);
        }

        // The queue is read before the shader is swapped so it can be written back when
        // keepRenderQueue is set.
        int renderQueue = material.renderQueue;
        material.shader = shader;
        if (keepRenderQueue)
            material.renderQueue = renderQueue;
    }

    // called by the camera controllers after the scene is rendered
    public void OnPostRender()
    {
        // Lines are drawn only when the grid is shown, no grid object is assigned and the step is
        // positive, which also keeps the division below from using zero.
        if (!m_showGrid || m_grid != null || m_gridStep <= 0.0f)
            return;

        // Example: half size 10 and step 3 give floor(3.33) = 3, so lines at -9, -6, ..., 9, seven
        // along each axis; the edges at ±10 get a line only when the half size is a multiple of
        // the step.
        int lineCount = Mathf.FloorToInt(m_gridHalfSize / m_gridStep);
        for (int i = -lineCount; i <= lineCount; i++)
        {
            float offset = i * m_gridStep;
            DrawUtils.DrawLine(new Vector3(offset, 0.0f, -m_gridHalfSize), new Vector3(offset, 0.0f, m_gridHalfSize), m_gridColor);
            DrawUtils.DrawLine(new Vector3(-m_gridHalfSize, 0.0f, offset), new Vector3(m_gridHalfSize, 0.0f, offset), m_gridColor);
        }
    }
}
