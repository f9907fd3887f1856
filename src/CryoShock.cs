/// <summary>
/// A cold shock; all behaviour comes from the base class.
/// </summary>
public class CryoShock : DestructibleElementalShock
{
}
