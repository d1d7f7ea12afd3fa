namespace Roost
{
	/// <summary>
	/// Marks a value as deliberately unused, so the compiler does not warn about it.
	/// </summary>
	public static class Compiler
	{
		public static void Unused<T>(T value)
		{
		}
	}
}
