namespace Zenmetor.SoundManager.Internals
{
    /// <summary>
    /// Whoever plays through a source; its sounds follow the music volume or the sounds volume.
    /// </summary>
    public interface IAudioSourceOwner
    {
        bool isMusic { get; }
    }
}
