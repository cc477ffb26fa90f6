// The older name of the impact sound sets (CustomAudioEffectManager's bullet_*ImpactSounds, the projectiles' *ImpactEffects)
public class AudioClipResource : AudioEffectCollection
{
}
