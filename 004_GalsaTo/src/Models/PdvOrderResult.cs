/*
 * Payment-intake models for point-of-sale orders. PdvOrderPaymentEntry is the request describing
 * one gateway payment. PdvOrderPaymentResponse reports the order's state after that payment, with
 * PaymentSummary and OrderSummary as its nested parts. PdvOrderPaymentResult and PagSums carry
 * smaller results and amount-plus-tip sums. The data annotations act only when validation runs
 * over an instance; Description attributes enforce nothing.
 */
namespace GalsaTo.Models;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

/// <summary>
/// Older entry shape. It defaults IsPartialPayment to false, has a single PaymentId instead of
/// gateway fields, and carries no validation attributes.
/// </summary>
public class PdvOrderPaymentEntry_v1
{
	public string Cashier { get; set; }                 // Cajero que registra el pago
	public string PaymentMethodPlu { get; set; }        // PLU o código del método de pago
	public decimal TotalPaymentAmount { get; set; }     // Monto total del pago
	public decimal TipAmount { get; set; }              // Monto de propina (si aplica)
	public string PaymentId { get; set; }               // ID único del pago (Stripe)
	public bool IsPartialPayment { get; set; } = false; // Si es true, es un pago parcial
}

/// <summary>
/// Order, PaymentMethodPlu, ExternalPaymentTransactionId and Gateway reject null, empty or
/// whitespace text. [Required] on Amount never fails, because a decimal cannot be null, so a zero
/// amount passes. Only the range check, from 0 up to 999,999,999,999.99 inclusive, stops negative
/// amounts. The StringLength limits cap length and accept null.
/// </summary>
[Description("Información de pago proveniente del gateway.")]
public class PdvOrderPaymentEntry
{
	// --- Identificación del pedido ---
	[Description("Identificador del pedido u orden en el PDV.")]
	[Required]
	[StringLength(64)]
	public string Order { get; set; }

	// --- Cajero ---
	[Description("Cajero que registra el pago.")]
	[StringLength(64)]
	public string Cashier { get; set; }

	// --- PLU del método de pago ---
	[Description("PLU o código interno del método de pago (92101, 91105, etc).")]
	[Required]
	[StringLength(64)]
	public string PaymentMethodPlu { get; set; }

	// --- Monto y propina ---
	[Description("Monto principal del pago (sin propina).")]
	[Required]
	[Range(0, 999_999_999_999.99)]
	public decimal Amount { get; set; }

	/// <summary>
	/// Defaults to zero, so an entry without a tip passes the range check and adds nothing.
	/// </summary>
	[Description("Propina asociada al pago (si aplica).")]
	[Range(0, 999_999_999_999.99)]
	public decimal TipAmount { get; set; } = 0m;

	// --- Gateway ---
	[Description("Folio del gateway (idempotencia primaria junto con Gateway).")]
	[Required]
	[StringLength(128)]
	public string ExternalPaymentTransactionId { get; set; }

	[Description("Gateway origen del pago (ej. 'Stripe', 'MercadoPago').")]
	[Required]
	[StringLength(32)]
	public string Gateway { get; set; }

	[Description("Comprobante o recibo del gateway (URL o cadena).")]
	[StringLength(1024)]
	public string GatewayReceipt { get; set; }

	[Description("Firma o HMAC del gateway para verificar integridad.")]
	[StringLength(256)]
	public string GatewaySignature { get; set; }

	/// <summary>
	/// Free text with no length limit and no format check; nothing here parses it as JSON.
	/// </summary>
	[Description("Metadatos libres en formato JSON.")]
	public string GatewayMetadataJson { get; set; }


	[Description("Terminal que registra la operación.")]
	[StringLength(8)]
	public string Terminal { get; set; } = "01";

	/// <summary>
	/// Must be exactly three characters when set, but null still passes because StringLength
	/// accepts null. For example, "MX" fails and "USD" passes.
	/// </summary>
	[Description("Moneda ISO 4217 (ej. 'MXN', 'USD').")]
	[StringLength(3, MinimumLength = 3)]
	public string Currency { get; set; } = "MXN";

	/// <summary>
	/// Defaults to true here, the opposite of PdvOrderPaymentEntry_v1, so a caller that omits the
	/// flag sends a partial payment.
	/// </summary>
	[Description("Indica si el pago es parcial.")]
	public bool IsPartialPayment { get; set; } = true;

	[Description("Indica si el pago pertenece a producción (true) o pruebas/sandbox (false).")]
	public bool IsProduction { get; set; } = true;
}

/// <summary>
/// OrderTotal, PaidTotal, BalancePending and IsOrderFullyPaid are stored separately, and nothing in
/// this class keeps them consistent. Consistent values look like this: a total of 500 with 300 paid
/// after this payment gives 200 pending and not fully paid.
/// </summary>
[Description("Respuesta devuelta tras procesar un pago.")]
public class PdvOrderPaymentResponse
{
	[Description("Código de estado HTTP semántico del proceso.")]
    public int Status { get; set; }

	[Description("Mensaje de resultado del proceso.")]
	public string Msg { get; set; }

	[Description("Identificador de la orden en el PDV.")]
	public string Order { get; set; }

	[Description("Folio asignado en el sistema PDV.")]
	public int Folio { get; set; }

	[Description("Indica si el pago es parcial.")]
	public bool IsPartialPayment { get; set; }

	[Description("ID único del pago en el gateway.")]
	public string ExternalPaymentTransactionId { get; set; }

	[Description("Gateway origen del pago.")]
	public string Gateway { get; set; }

	[Description("Fecha de la venta (se recomienda UTC).")]
	public DateTime SalesDate { get; set; }

	[Description("Fecha y hora de registro de la operación (UTC recomendado).")]
	public DateTime OperationUtc { get; set; }


	[Description("Indica si el pago pertenece a producción (true) o pruebas/sandbox (false).")]
	public bool IsProduction { get; set; }

	[Description("Monto de este pago.")]
	public decimal PaymentAmount { get; set; }

	[Description("Propina de este pago (si aplica).")]
	public decimal TipAmount { get; set; }

	[Description("Secuencia del pago dentro de la orden (1, 2, 3…).")]
	public int PaymentSequence { get; set; }

	[Description("Indica si la orden quedó liquidada tras este pago.")]
	public bool IsOrderFullyPaid { get; set; }

	[Description("Total de la orden (con impuestos).")]
	public decimal OrderTotal { get; set; }

	[Description("Monto total pagado a la fecha (incluye este pago).")]
	public decimal PaidTotal { get; set; }

	[Description("Saldo pendiente de la orden tras aplicar este pago.")]
	public decimal BalancePending { get; set; }

	[Description("Moneda de la orden/pago.")]
	public string Currency { get; set; } = "MXN";

	/// <summary>
	/// Starts as an empty list, so it serializes as [] when no payments are added. Summary has no
	/// initializer and starts null.
	/// </summary>
	[Description("Lista ligera de pagos registrados hasta ahora.")]
	public List<PaymentSummary> Payments { get; set; } = new();

	[Description("Resumen de importes de la orden.")]
	public OrderSummary Summary { get; set; }
}

public class PaymentSummary
{
	[Description("PLU o código de la forma de pago.")]
	public string Plu { get; set; }

	[Description("Descripción (EFECTIVO, TARJETA, Stripe, etc.).")]
	public string Description { get; set; }

	[Description("Monto aplicado.")]
	public decimal Amount { get; set; }

	[Description("Propina aplicada.")]
	public decimal TipAmount { get; set; }
}

public class OrderSummary
{
	[Description("Subtotal sin impuestos.")]
	public decimal SubTotal { get; set; }

	[Description("Impuestos totales.")]
	public decimal Taxes { get; set; }

	[Description("Número total de ítems en la orden.")]
	public int ItemsCount { get; set; }
}

/// <summary>
/// Status and Msg are public fields, not properties, defaulting to 200 and an empty string.
/// System.Text.Json skips fields unless IncludeFields is set, while Newtonsoft.Json writes public
/// fields.
/// </summary>
public class PdvOrderPaymentResult
{
	public int Status = 200;
	public string Msg = string.Empty;

	public int Pointer { get; set; }
	public string Order { get; set; }
	public int Folio { get; set; }
}

public class PagSums
{
	public decimal Amount { get; set; }
	public decimal Tips { get; set; }
}
