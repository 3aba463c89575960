/*
 * Renders a disabled camera once into its own target texture, then blurs that texture in place in
 * two passes: horizontal into a scratch texture, then vertical back. Awake sets up the camera, the
 * scratch texture and both materials. Start and each OnEnable redo the render and blur, so the
 * image refreshes only when the component is enabled.
 */
using UnityEngine;

public class BlureCameraPostFxRenderer : MonoBehaviour
{
    private Camera BgCamera;
    [SerializeField]
    private Shader VerticalBlureShader;
    [SerializeField]
    private Shader HorisontalBlureShader;

    private Material VerticalMaterial;
    private Material HorisontalMaterial;
    private RenderTexture tempTexture;

    void Awake()
    {
        BgCamera = GetComponent<Camera>();
        // With the camera disabled it no longer draws every frame; it draws only through the
        // explicit Render call.
        BgCamera.enabled = false;
        // The scratch texture copies the target's width, height and depth, so the camera must
        // already have a target texture.
        tempTexture = new RenderTexture(BgCamera.targetTexture.width, BgCamera.targetTexture.height, BgCamera.targetTexture.depth);

        VerticalMaterial = new Material(VerticalBlureShader);
        HorisontalMaterial = new Material(HorisontalBlureShader);
    }

    private void Start()
    {
        OnEnable();
    }

    void OnEnable()
    {
        BgCamera.Render();

        RenderTexture targetTexture = BgCamera.targetTexture;

        // _Size is one texel step along the pass axis, e.g. 1/1080 for a target 1080 pixels high.
        VerticalMaterial.SetFloat("_Size", 1f / targetTexture.height);
        HorisontalMaterial.SetFloat("_Size", 1f / targetTexture.width);

        Graphics.Blit(targetTexture, tempTexture, HorisontalMaterial);
        Graphics.Blit(tempTexture, targetTexture, VerticalMaterial);
    }

    void OnDestroy()
    {
        // The temporary texture is this object's own, so it is released with it.
        Destroy(tempTexture);
    }
}
