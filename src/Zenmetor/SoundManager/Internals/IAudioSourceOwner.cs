namespace Zenmetor.SoundManager.Internals
{
    // Whoever plays through a source; its sounds follow the music volume or the sounds volume.
    public interface IAudioSourceOwner
    {
        bool isMusic { get; }
    }
}
