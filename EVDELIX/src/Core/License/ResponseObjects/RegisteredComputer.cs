/*
 * Holds a computer's CUID and name, both empty strings by default and set only by the constructor.
 */
namespace EVDELIX.Core.License.ResponseObjects
{
	class RegisteredComputer
	{
		public string CUID
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public RegisteredComputer(string cuid = "", string name = "")
		{
			this.CUID = cuid;
			this.Name = name;
		}
	}
}
