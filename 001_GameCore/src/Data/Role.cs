/*
 * Player roles, plus flags made by shifting 1 by each role: Survivor is 1, Maniac is 2 and All is
 * 3.
 */
namespace GameCore.Data
{
	public enum Role
	{
		Survivor,
		Maniac,
	}
	
	public enum RoleFlags
	{
		None = 0,
		Survivor = 1<<(int)Role.Survivor,
		Maniac = 1<<(int)Role.Maniac,
		All = Survivor | Maniac
	}
}
