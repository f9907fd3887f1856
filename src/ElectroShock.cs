/// <summary>
/// An electric shock; all behaviour comes from the base class.
/// </summary>
public class ElectroShock : DestructibleElementalShock
{
}
