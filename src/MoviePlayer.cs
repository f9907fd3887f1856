/*
 * PlayMovie creates a new GameObject with a MoviePlayer and stores the file, skip flag and
 * callback on it. Update waits a fixed number of frames, starts the movie, then updates it each
 * frame until it reports completion. Finish then closes the movie, destroys the object and calls
 * the callback.
 */
using UnityEngine;

public class MoviePlayer: MonoBehaviour
{
	private const int           MOVIE_DELAY_TICKS_COUNT = 12;
	
	private string              _filename;
	private bool                _canSkip;
	private System.Action       _onPlayedDelegate;
	private IMoviePlayer        _moviePlayer;
	private int                 _ticksCount;
	
	public static void PlayMovie(string filename, bool canSkip, System.Action onPlayedDelegate)
	{
		MoviePlayer     moviePlayer = (new GameObject("MoviePlayer")).AddComponent<MoviePlayer>();
		moviePlayer._filename = filename;
		moviePlayer._canSkip = canSkip;
		moviePlayer._onPlayedDelegate = onPlayedDelegate;
	}
	
	void Awake()
	{
                _moviePlayer = new MoviePlayerAndroid();
	}

	void Start()
	{
		_ticksCount = 0;
	}

	void Update()
	{
		_ticksCount++;
		// Frames 1 to 11 do nothing, the 12th Update starts the movie, and completion is first
		// polled on the 13th.
		if(_ticksCount < MOVIE_DELAY_TICKS_COUNT)
                {
                        return;
                }
                if(_ticksCount == MOVIE_DELAY_TICKS_COUNT)
                {
                        _moviePlayer.StartMovie(_filename, _canSkip);
                        return;
                }
                _moviePlayer.UpdateMovie();
                if(_moviePlayer.IsComplete())
                {
                        Finish();
                }
	}

	private void Finish()
	{
		if(_moviePlayer != null)
			_moviePlayer.FinishMovie();
		
		// Unity carries out Destroy later in the frame, so the callback below still runs.
		Object.Destroy(gameObject);
		
		if(_onPlayedDelegate != null)
			_onPlayedDelegate();
	}
}

public class MoviePlayerAndroid: IMoviePlayer
{
        public void StartMovie(string filename, bool canSkip)
        {
	}
	
        public void UpdateMovie()
	{
	}
	
        public void RenderMovie()
	{
	}
	
        public void FinishMovie()
	{
	}
	
        public bool IsComplete()
	{
                return true;
	}
}
