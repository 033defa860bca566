/*
 * Holds a settable string whose ToString shows a placeholder when the value is null or empty.
 */
namespace Wellalor
{
	public class CStringWrapper
	{
		private string _Value = "";

		public string Value
		{
			get
			{
				return _Value;
			}
			set
			{
				_Value = value;
			}
		}

		public override string ToString()
		{
			if (_Value == null || _Value == "")
			{
				return "[no value]";
			}
			return _Value;
		}
	}
}
