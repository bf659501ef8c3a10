/*
 * Holds one rate entry: a string Id paired with a decimal Percent.
 */
namespace TestOrdersAPIv1;

public class Iva
{
	private string _Id = null!;

	private decimal _Percent;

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

	public decimal Percent
	{
		get
		{
			return _Percent;
		}
		set
		{
			_Percent = value;
		}
	}
}
