/*
 * Builds a fixed-size window whose only control is a read-only, scrolling text box filled with the
 * ticket text that Ticket composes from the order. The constructor does the layout; Ticket walks
 * the order lines, their extras and comments, then the totals and payments, one StringBuilder line
 * each. A null order gives an empty box.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TestOrdersAPIv1;

/// <summary>
/// The ticket of one order ("Mostrar Cuenta"), as plain text in the columns FrmMain uses for its
/// PLU list. With IvaInc the prices already hold the tax, so the total is the subtotal.
/// </summary>
public class FrmTicket : Form
{
	public FrmTicket(OrdenarNota details, bool webOrder, bool SelectedOrder, bool IvaInc)
	{
		// A null order leaves only "Cuenta " or "Cuenta Web " in the title.
		Text = (webOrder ? "Cuenta Web " : "Cuenta ") + details?.Order;
		ClientSize = new Size(420, 500);
		StartPosition = FormStartPosition.CenterScreen;
		Controls.Add(new TextBox
		{
			Multiline = true,
			ReadOnly = true,
			ScrollBars = ScrollBars.Vertical,
			Dock = DockStyle.Fill,
			Font = new Font("Consolas", 8.25f),
			Text = details == null ? string.Empty : Ticket(details, IvaInc)
		});
	}

	private static string Ticket(OrdenarNota n, bool ivaInc)
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("Cuenta: " + n.Order + "   " + n.OrderType);
		sb.AppendLine("Mesero: " + n.Server + "   Cajero: " + n.Cashier + "   Tipo Vta: " + n.SalesType);
		sb.AppendLine();
		sb.AppendLine(" 0. PLU   Can  Unitario  Subtotal    Iva");
		int i = 0;
		// Missing lists of PLUs, extras or payments print nothing instead of failing.
		foreach (PluOrden p in n.Plus ?? new())
		{
			i++;
			// Amounts are padded to 8 characters in the current culture's N2 format; 1234.5 gives
			// "1,234.50" in an en-US culture and fills the column exactly, while larger amounts
			// push the later columns right.
			sb.AppendLine(i.ToString().PadLeft(2) + ". " + p.plu + "  " + p.Quantity.ToString("N0") + "  " + p.UnitPrice.ToString("N2").PadLeft(8) + "  " + p.SubTotal.ToString("N2").PadLeft(8) + "  " + p.Tax.ToString("N2").PadLeft(8));
			foreach (SubPluOrder s in p.SubPlus ?? new())
			{
				sb.AppendLine("      + " + s.Description + "  " + s.SubTotal.ToString("N2"));
			}
			if (!string.IsNullOrEmpty(p.Comments))
			{
				sb.AppendLine("      * " + p.Comments);
			}
		}
		sb.AppendLine();
		sb.AppendLine("Subtotal: " + n.SubTotal.ToString("N2").PadLeft(10));
		sb.AppendLine("Iva:      " + n.Tax.ToString("N2").PadLeft(10));
		// With a subtotal of 100 and tax of 16, this prints 116 without IvaInc and 100 with it.
		sb.AppendLine("Total:    " + (ivaInc ? n.SubTotal : n.SubTotal + n.Tax).ToString("N2").PadLeft(10));
		foreach (PagoOrden pago in n.Payments ?? new())
		{
			sb.AppendLine("Pago " + pago.Plu + ": " + pago.UnitPrice.ToString("N2").PadLeft(10));
		}
		if (!string.IsNullOrEmpty(n.OrderComments))
		{
			sb.AppendLine(n.OrderComments);
		}
		return sb.ToString();
	}
}
