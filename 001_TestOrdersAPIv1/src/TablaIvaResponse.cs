/*
 * Holds a tax-table reply: a status, a message, a count and a list of Iva entries.
 */
using System.Collections.Generic;

namespace TestOrdersAPIv1;

public class TablaIvaResponse
{
	private string _status = null!;

	private string _msg = null!;

	private int _count;

	private List<Iva> _iva = null!;

	public string status
	{
		get
		{
			return _status;
		}
		set
		{
			_status = value;
		}
	}

	public string msg
	{
		get
		{
			return _msg;
		}
		set
		{
			_msg = value;
		}
	}

	/// <summary>
	/// Stored apart from iva, so nothing makes it equal iva.Count.
	/// </summary>
	public int count
	{
		get
		{
			return _count;
		}
		set
		{
			_count = value;
		}
	}

	public List<Iva> iva
	{
		get
		{
			return _iva;
		}
		set
		{
			_iva = value;
		}
	}
}
