/*
 * A CustomInstance subtype that adds no members of its own.
 */
namespace ElleRia.Utils
{
	public class CustomFactory : CustomInstance
	{
	}
}
