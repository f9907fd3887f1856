// An electric shock; all behaviour comes from the base class.
public class ElectroShock : DestructibleElementalShock
{
}
