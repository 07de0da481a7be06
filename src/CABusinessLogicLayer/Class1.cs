/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
namespace CABusinessLogicLayer
{
	public class Class1
	{
		public Class1()
		{
		}
	}
}
