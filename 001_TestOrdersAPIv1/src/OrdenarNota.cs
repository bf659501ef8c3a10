/*
 * Holds one order: identifying strings such as Order, Terminal, Server and Cashier, decimal
 * totals, type and status codes, two bool switches, and lists of clients, items and payments.
 * Every property only stores and returns its field, and nothing checks or links the values, so the
 * totals do not have to agree with the item or payment lists.
 */
using System.Collections.Generic;

namespace TestOrdersAPIv1;

public class OrdenarNota
{
	private string _Order;

	private string _Terminal;

	private string _Server;

	private string _Cashier;

	private decimal _SubTotal;

	private decimal _Tax;

	/// <summary>
	/// Credits and Change are stored as given; nothing here derives them from Payments or SubTotal.
	/// </summary>
	private decimal _Credits;

	private decimal _Change;

	private string _SalesType;

	private string _OrderType;

	private string _OpenStatus;

	private bool _Production;

	private bool _RouteProducts;

	private string _PaymentTransactionId;

	private string _OrderComments;

	/// <summary>
	/// The three lists start as null, so a caller must assign a list before adding to Client, Plus
	/// or Payments.
	/// </summary>
	private List<ClienteOrden> _Client;

	private List<PluOrden> _Plus;

	private List<PagoOrden> _Payments;

	public string Order
	{
		get
		{
			return _Order;
		}
		set
		{
			_Order = value;
		}
	}

	public string Terminal
	{
		get
		{
			return _Terminal;
		}
		set
		{
			_Terminal = value;
		}
	}

	public string Server
	{
		get
		{
			return _Server;
		}
		set
		{
			_Server = value;
		}
	}

	public string Cashier
	{
		get
		{
			return _Cashier;
		}
		set
		{
			_Cashier = value;
		}
	}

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

	public decimal Credits
	{
		get
		{
			return _Credits;
		}
		set
		{
			_Credits = value;
		}
	}

	public decimal Change
	{
		get
		{
			return _Change;
		}
		set
		{
			_Change = value;
		}
	}

	public string SalesType
	{
		get
		{
			return _SalesType;
		}
		set
		{
			_SalesType = value;
		}
	}

	public string OrderType
	{
		get
		{
			return _OrderType;
		}
		set
		{
			_OrderType = value;
		}
	}

	public string OpenStatus
	{
		get
		{
			return _OpenStatus;
		}
		set
		{
			_OpenStatus = value;
		}
	}

	public bool Production
	{
		get
		{
			return _Production;
		}
		set
		{
			_Production = value;
		}
	}

	public bool RouteProducts
	{
		get
		{
			return _RouteProducts;
		}
		set
		{
			_RouteProducts = value;
		}
	}

	public string PaymentTransactionId
	{
		get
		{
			return _PaymentTransactionId;
		}
		set
		{
			_PaymentTransactionId = value;
		}
	}

	public string OrderComments
	{
		get
		{
			return _OrderComments;
		}
		set
		{
			_OrderComments = value;
		}
	}

	public List<ClienteOrden> Client
	{
		get
		{
			return _Client;
		}
		set
		{
			_Client = value;
		}
	}

	public List<PluOrden> Plus
	{
		get
		{
			return _Plus;
		}
		set
		{
			_Plus = value;
		}
	}

	public List<PagoOrden> Payments
	{
		get
		{
			return _Payments;
		}
		set
		{
			_Payments = value;
		}
	}
}
