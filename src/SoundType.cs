// Индекс звука в SoundsSO.sounds
public enum SoundType
{
    Music,
    ArmAttack,
    Death,
    Revive
}
