/*
 * Holds one sale type: an int Id, a Description and the int number of the PriceTable it uses.
 */
namespace TestOrdersAPIv1;

public class TiposDeVenta
{
	private int _Id;

	private string _Description = null!;

	private int _PriceTable;

	public int Id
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

	public int PriceTable
	{
		get
		{
			return _PriceTable;
		}
		set
		{
			_PriceTable = value;
		}
	}
}
