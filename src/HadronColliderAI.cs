/// <summary>
/// The particle collider: a unique landmark whose beam effect the player may switch off
/// (Building.Flags2.EffectDisabled).
/// </summary>
public class HadronColliderAI : MonumentAI
{
}
