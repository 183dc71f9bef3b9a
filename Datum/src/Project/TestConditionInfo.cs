/*
 * Pairs a test condition's ID with its name; ToString returns only the name.
 */
namespace Datum.Project
{
	public class TestConditionInfo
	{
		public int ID;
		public string Name;

		public TestConditionInfo(int id, string name)
		{
			ID = id;
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
