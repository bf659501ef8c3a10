/*
 * Holds one order line: a plu code, a description, decimal quantity, price and amounts, a tax
 * table name, comments, and nested SubPlus entries.
 */
using System.Collections.Generic;

namespace TestOrdersAPIv1;

public class PluOrden
{
	private string _plu;

	private string _Description;

	private decimal _Quantity;

	private decimal _UnitPrice;

	private decimal _SubTotal;

	private decimal _Tax;

	private string _TaxTable;

	private string _Comments;

	private List<SubPluOrder> _SubPlus;

	public string plu
	{
		get
		{
			return _plu;
		}
		set
		{
			_plu = value;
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

	public decimal Quantity
	{
		get
		{
			return _Quantity;
		}
		set
		{
			_Quantity = value;
		}
	}

	public decimal UnitPrice
	{
		get
		{
			return _UnitPrice;
		}
		set
		{
			_UnitPrice = value;
		}
	}

	/// <summary>
	/// SubTotal and Tax are stored as given; nothing here computes them from Quantity and
	/// UnitPrice.
	/// </summary>
	public decimal SubTotal
	{
		get
		{
			return _SubTotal;
		}
		set
		{
			_SubTotal = value;
		}
	}

	public decimal Tax
	{
		get
		{
			return _Tax;
		}
		set
		{
			_Tax = value;
		}
	}

	public string TaxTable
	{
		get
		{
			return _TaxTable;
		}
		set
		{
			_TaxTable = value;
		}
	}

	public string Comments
	{
		get
		{
			return _Comments;
		}
		set
		{
			_Comments = value;
		}
	}

	public List<SubPluOrder> SubPlus
	{
		// Null until assigned; a line with no sub-items may leave it null.
		get
		{
			return _SubPlus;
		}
		set
		{
			_SubPlus = value;
		}
	}
}
