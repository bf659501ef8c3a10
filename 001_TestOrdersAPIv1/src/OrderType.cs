/*
 * Holds one order type as a string Id and a string Description.
 */
namespace TestOrdersAPIv1;

public class OrderType
{
	private string _Id = null!;

	private string _Description = null!;

	public string Id
	{
		get
		{
			return _Id;
		}
		set
		{
			_Id = value;
		}
	}

	public string Description
	{
		get
		{
			return _Description;
		}
		set
		{
			_Description = value;
		}
	}
}
