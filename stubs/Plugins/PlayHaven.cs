// Stand-in for the PlayHaven SDK's payload types that the game's PlayHaven delegates carry; no content ever arrives to fill them.
namespace PlayHaven
{
    public class Error { }
    public class Purchase { }
    public class Reward { }
}
