/*
 * Copies the desaturation amount, from 0 to 1, into the render material of a UITextureSprite on
 * the same object at start and on every frame; without such a sprite the component disables
 * itself.
 */
using UnityEngine;
using ColossalFramework.UI;

public class DesaturationControl : MonoBehaviour
{
    [Range(0f, 1f)]
    public float m_DesaturationAmount;

    private UITextureSprite m_Target;
    private int _DesaturateAmount;

    private void Awake()
    {
        this.m_Target = base.GetComponent<UITextureSprite>();
        if (this.m_Target == null)
        {
            base.enabled = false;
        }
        // Caches the shader property ID once, so each SetFloat call skips a name lookup.
        this._DesaturateAmount = Shader.PropertyToID("_DesaturateAmount");
    }

    private void Start()
    {
        this.m_Target.renderMaterial.SetFloat(this._DesaturateAmount, this.m_DesaturationAmount);
    }

    private void Update()
    {
        this.m_Target.renderMaterial.SetFloat(this._DesaturateAmount, this.m_DesaturationAmount);
    }
}
