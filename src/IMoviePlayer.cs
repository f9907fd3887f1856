/// <summary>
/// Contract for movie playback: start with a skip option, update and render each frame, finish, and
/// poll for completion.
/// </summary>
public interface IMoviePlayer
{
    void StartMovie( string filename, bool canSkip );
    void UpdateMovie();
    void RenderMovie();
    void FinishMovie();
    bool IsComplete();
}
