// A cold shock; all behaviour comes from the base class.
public class CryoShock : DestructibleElementalShock
{
}
