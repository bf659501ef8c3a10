/*
 * Shows one stored JSON text in a fixed-size, read-only window. Load picks the text by the option
 * number given to the constructor, and Shown pretty-prints it and colours it with
 * regular-expression passes. The Resaltar button colours the text again on demand, and only the
 * selected part when the text is very long. Closing the window hides it instead of disposing it,
 * so the same instance can be shown again; TriggerFlagChange reloads the request JSON and then
 * raises FlagChanged. Every bulk change to the text box is wrapped in BeginUpdate/EndUpdate so the
 * control does not repaint at each step.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TestOrdersAPIv1.My;

namespace TestOrdersAPIv1;

[DesignerGenerated]
public class FrmTxb : Form
{
	private IContainer components;

	[AccessedThroughProperty("Label1")]
	private Label _Label1;

	[AccessedThroughProperty("RtbJSON")]
	private RichTextBox _RtbJSON;

	[AccessedThroughProperty("btnResaltar")]
	private Button _btnResaltar;

	/// <summary>
	/// Set once in the constructor and read in Load; values 0 to 9 select a text in
	/// GetRawTextByOption, and any other value gives an empty text, so nothing is shown.
	/// </summary>
	private readonly int intOption;

	/// <summary>
	/// Same limit as the literal 250000 compared in SetJsonPretty; text longer than this is not
	/// coloured automatically.
	/// </summary>
	private const int COLORIZE_MAX_CHARS = 250000;

	/// <summary>
	/// True after a full-text colouring pass, false when SetJsonPretty skipped colouring because
	/// the text was too long.
	/// </summary>
	private bool _lastWasColorized;

	private EventHandler FlagChangedEvent;

	/// <summary>
	/// Filled in Load and used in Shown, so formatting and colouring run once the window is on
	/// screen; starting as "" lets Shown skip formatting when nothing was loaded.
	/// </summary>
	private string _pendingRaw;

	/// <summary>
	/// Win32 redraw switch: wParam 0 stops the control from repainting, 1 lets it repaint again.
	/// </summary>
	private const int WM_SETREDRAW = 11;

	private const int SB_HORZ = 0;

	private const int SB_VERT = 1;

	private const int WM_HSCROLL = 276;

	private const int WM_VSCROLL = 277;

	private const int SB_THUMBPOSITION = 4;

	[DllImport("user32.dll")]
	private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32.dll")]
	private static extern int GetScrollPos(IntPtr hWnd, int nBar);

	[DllImport("user32.dll")]
	private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

	[DllImport("user32.dll")]
	private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		try
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}

	[DebuggerStepThrough]
	private void InitializeComponent()
	{
		ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmTxb));
		Label1 = new Label();
		RtbJSON = new RichTextBox();
		btnResaltar = new Button();
		this.SuspendLayout();
		Label1.AutoSize = true;
		Label1.Location = new Point(137, 400);
		Label1.Name = "Label1";
		Label1.Size = new Size(0, 13);
		Label1.TabIndex = 0;
		Label1.Visible = false;
		RtbJSON.Location = new Point(7, 7);
		RtbJSON.Name = "RtbJSON";
		RtbJSON.Size = new Size(703, 466);
		RtbJSON.TabIndex = 2;
		RtbJSON.Text = "";
		btnResaltar.Location = new Point(629, 479);
		btnResaltar.Name = "btnResaltar";
		btnResaltar.Size = new Size(75, 23);
		btnResaltar.TabIndex = 3;
		btnResaltar.Text = "Resaltar";
		btnResaltar.UseVisualStyleBackColor = true;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(716, 507);
		this.Controls.Add(btnResaltar);
		this.Controls.Add(RtbJSON);
		this.Controls.Add(Label1);
		this.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
		this.FormBorderStyle = FormBorderStyle.FixedSingle;
		this.Icon = (Icon)resources.GetObject("$this.Icon");
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "FrmTxb";
		this.ShowIcon = false;
		this.StartPosition = FormStartPosition.CenterScreen;
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	internal virtual Label Label1
	{
		get
		{
			return _Label1;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_Label1 = value;
		}
	}

	internal virtual RichTextBox RtbJSON
	{
		get
		{
			return _RtbJSON;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			_RtbJSON = value;
		}
	}

	internal virtual Button btnResaltar
	{
		get
		{
			return _btnResaltar;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		set
		{
			// Unhooks Click from the old button before hooking the new one, so swapping the
			// control moves the handler instead of leaving both wired.
			EventHandler value2 = btnResaltar_Click;
			Button btnResaltar = _btnResaltar;
			if (btnResaltar != null)
			{
				btnResaltar.Click -= value2;
			}
			_btnResaltar = value;
			btnResaltar = _btnResaltar;
			if (btnResaltar != null)
			{
				btnResaltar.Click += value2;
			}
		}
	}

	public event EventHandler FlagChanged
	{
		// Lock-free add: if another thread changed the delegate between the read and the
		// CompareExchange, the loop retries with the new value.
		add
		{
			EventHandler eventHandler = this.FlagChangedEvent;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this.FlagChangedEvent, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler eventHandler = this.FlagChangedEvent;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref this.FlagChangedEvent, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}

	/// <summary>
	/// Loads the request first and raises the event after, so handlers see the window already
	/// showing the new text.
	/// </summary>
	public void TriggerFlagChange()
	{
		ShowRequest();
		this.FlagChangedEvent?.Invoke(this, EventArgs.Empty);
	}

	public FrmTxb(int type = 0)
	{
		// The event handlers are hooked before InitializeComponent, and intOption is set before
		// Load can run.
		this.Load += FrmTxb_Load;
		this.Shown += FrmTxb_Shown;
		this.FormClosing += new FormClosingEventHandler(FrmTxb_FormClosing);
		_pendingRaw = "";
		InitializeComponent();
		intOption = type;
	}

	private void FrmTxb_Load(object? sender, EventArgs e)
	{
		ConfigureViewer();
		_pendingRaw = GetRawTextByOption(intOption);
	}

	private void FrmTxb_Shown(object? sender, EventArgs e)
	{
		if (!string.IsNullOrWhiteSpace(_pendingRaw))
		{
			SetJsonPretty(_pendingRaw);
		}
	}

	/// <summary>
	/// Maps the option to a stored string; case 5 instead builds an indented JSON object whose eb
	/// property holds SubsVars.mApiKey.
	/// </summary>
	private string GetRawTextByOption(int opt)
	{
		switch (opt)
		{
		case 0:
			return SubsVars.mStrJsonRequest;
		case 1:
			return SubsVars.mStrJsonResponse;
		case 2:
			return SubsVars.mStrTpoVtaJSON;
		case 3:
			return SubsVars.mStrTabIvaJSON;
		case 4:
			return SubsVars.mStrCatPluJSON;
		case 5:
			return JsonConvert.SerializeObject(new ApiKey
			{
				eb = SubsVars.mApiKey
			}, Formatting.Indented);
		case 6:
			return SubsVars.mStrCatEmpJSON;
		case 7:
			return SubsVars.mStrTpoOrdJSON;
		case 8:
			return SubsVars.mStrOrdLocJSON;
		case 9:
			return SubsVars.mStrStoreHoursJSON;
		default:
			return "";
		}
	}

	private void ConfigureViewer()
	{
		RtbJSON.ReadOnly = true;
		RtbJSON.HideSelection = true;
		RtbJSON.DetectUrls = false;
		RtbJSON.WordWrap = false;
		RtbJSON.ScrollBars = RichTextBoxScrollBars.Both;
		RtbJSON.Font = new Font("Consolas", 9.5f);
		RtbJSON.BackColor = Color.White;
		RtbJSON.ForeColor = Color.Black;
	}

	/// <summary>
	/// Pretty-prints raw text. If JToken.Parse throws, the raw text is shown unchanged; the
	/// ProjectData calls set and then clear the Visual Basic error state. For example, a
	/// 300000-character text skips colouring, is set to black, and puts a hint in the title.
	/// </summary>
	private void SetJsonPretty(string raw)
	{
		string prettyText;
		try
		{
			prettyText = JToken.Parse(raw).ToString(Formatting.Indented);
		}
		catch (Exception ex)
		{
			ProjectData.SetProjectError(ex);
			prettyText = raw;
			ProjectData.ClearProjectError();
		}
		BeginUpdate(RtbJSON);
		try
		{
			// Clearing before setting Text drops the colours left from the previous content.
			RtbJSON.Clear();
			RtbJSON.Text = prettyText;
			if (prettyText.Length <= 250000)
			{
				ColorizeJson_NoScrollBreak(RtbJSON);
				_lastWasColorized = true;
				this.Text = "JSON";
			}
			else
			{
				_lastWasColorized = false;
				RtbJSON.SelectAll();
				RtbJSON.SelectionColor = Color.Black;
				RtbJSON.SelectionLength = 0;
				this.Text = "JSON (muy grande: sin colores; usa Resaltar selección)";
			}
			// Puts the caret at 0 and scrolls to it, so each new text opens at the top.
			RtbJSON.SelectionStart = 0;
			RtbJSON.SelectionLength = 0;
			RtbJSON.ScrollToCaret();
		}
		finally
		{
			EndUpdate(RtbJSON);
		}
	}

	/// <summary>
	/// Resets all text to black, then runs five passes in order. Each pass overwrites the colours
	/// from earlier passes where the matches overlap, so the order of the calls decides the final
	/// colours. The caller's selection is saved first and restored at the end.
	/// </summary>
	private void ColorizeJson_NoScrollBreak(RichTextBox rtb)
	{
		int selStart = rtb.SelectionStart;
		int selLen = rtb.SelectionLength;
		rtb.Select(0, rtb.TextLength);
		rtb.SelectionColor = Color.Black;
		Highlight(rtb, "\"([^\"\\\\]|\\\\.)*\"(?=\\s*:)", Color.DarkBlue);
		Highlight(rtb, "\"([^\"\\\\]|\\\\.)*\"", Color.Brown);
		Highlight(rtb, "\\b-?\\d+(\\.\\d+)?\\b", Color.DarkCyan);
		Highlight(rtb, "\\btrue\\b|\\bfalse\\b", Color.DarkGreen);
		Highlight(rtb, "\\bnull\\b", Color.DarkRed);
		rtb.SelectionStart = selStart;
		rtb.SelectionLength = selLen;
	}

	/// <summary>
	/// Does nothing on empty text. Above 1,000,000 characters it colours only the current
	/// selection, or asks for a selection. Below that limit it colours the whole text, so a
	/// 600000-character text that SetJsonPretty left black can still be coloured here.
	/// </summary>
	private void btnResaltar_Click(object? sender, EventArgs e)
	{
		if (RtbJSON.TextLength == 0)
		{
			return;
		}
		BeginUpdate(RtbJSON);
		try
		{
			if (RtbJSON.TextLength > 1000000)
			{
				if (RtbJSON.SelectionLength > 0)
				{
					ColorizeSelection(RtbJSON);
					RtbJSON.SelectionLength = 0;
				}
				else
				{
					MessageBox.Show("Está enorme. Selecciona una parte y vuelve a presionar Resaltar.", "JSON", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			else
			{
				ColorizeJson_NoScrollBreak(RtbJSON);
				RtbJSON.SelectionLength = 0;
				_lastWasColorized = true;
			}
		}
		finally
		{
			EndUpdate(RtbJSON);
		}
	}

	/// <summary>
	/// Runs the same five passes as the full colouring, but over SelectedText only. Match positions
	/// are relative to the selection and are shifted by baseIndex; for example, a selection
	/// starting at 500 with a match at 3 colours position 503.
	/// </summary>
	private void ColorizeSelection(RichTextBox rtb)
	{
		int baseIndex = rtb.SelectionStart;
		int len = rtb.SelectionLength;
		if (len <= 0)
		{
			return;
		}
		string text = rtb.SelectedText;
		HighlightRange(rtb, baseIndex, text, "\"([^\"\\\\]|\\\\.)*\"(?=\\s*:)", Color.DarkBlue);
		HighlightRange(rtb, baseIndex, text, "\"([^\"\\\\]|\\\\.)*\"", Color.Brown);
		HighlightRange(rtb, baseIndex, text, "\\b-?\\d+(\\.\\d+)?\\b", Color.DarkCyan);
		HighlightRange(rtb, baseIndex, text, "\\btrue\\b|\\bfalse\\b", Color.DarkGreen);
		HighlightRange(rtb, baseIndex, text, "\\bnull\\b", Color.DarkRed);
		// Restores the selection and then collapses it, which leaves the caret at the start of the
		// coloured range.
		rtb.SelectionStart = baseIndex;
		rtb.SelectionLength = len;
		rtb.SelectionLength = 0;
	}

	private void HighlightRange(RichTextBox rtb, int baseIndex, string text, string pattern, Color color)
	{
		IEnumerator enumerator = default(IEnumerator);
		try
		{
			enumerator = Regex.Matches(text, pattern).GetEnumerator();
			while (enumerator.MoveNext())
			{
				Match match = (Match)enumerator.Current;
				// The checked addition throws OverflowException instead of wrapping to a negative
				// position.
				rtb.Select(checked(baseIndex + match.Index), match.Length);
				rtb.SelectionColor = color;
			}
		}
		finally
		{
			// Disposes the enumerator only if it implements IDisposable.
			if (enumerator is IDisposable)
			{
				(enumerator as IDisposable).Dispose();
			}
		}
	}

	/// <summary>
	/// Matches against the whole rtb.Text, so match indices are used directly as positions in the
	/// text box.
	/// </summary>
	private void Highlight(RichTextBox rtb, string pattern, Color color)
	{
		IEnumerator enumerator = default(IEnumerator);
		try
		{
			enumerator = Regex.Matches(rtb.Text, pattern).GetEnumerator();
			while (enumerator.MoveNext())
			{
				Match match = (Match)enumerator.Current;
				rtb.Select(match.Index, match.Length);
				rtb.SelectionColor = color;
			}
		}
		finally
		{
			if (enumerator is IDisposable)
			{
				(enumerator as IDisposable).Dispose();
			}
		}
	}

	private void ShowRequest()
	{
		SetJsonPretty(SubsVars.mStrJsonRequest);
	}

	/// <summary>
	/// Cancelling the close keeps the form alive for reuse; the flag on FrmMain is cleared so the
	/// main form knows the window is hidden.
	/// </summary>
	private void FrmTxb_FormClosing(object? sender, FormClosingEventArgs e)
	{
		e.Cancel = true;
		MyProject.Forms.FrmMain.isFrmTxbVisible = false;
		this.Hide();
	}

	private void BeginUpdate(RichTextBox rtb)
	{
		SendMessage(rtb.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
	}

	/// <summary>
	/// Turns repainting back on and invalidates the control, because changes made while redraw was
	/// off were never painted.
	/// </summary>
	private void EndUpdate(RichTextBox rtb)
	{
		SendMessage(rtb.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
		rtb.Invalidate();
	}

	/// <summary>
	/// Sets both scroll thumbs, then posts SB_THUMBPOSITION with the position in the high word so
	/// the content moves too. For example, hPos 10 gives wParam 4 + (10 &lt;&lt; 16) = 655364.
	/// </summary>
	private void RestoreScroll(RichTextBox rtb, int hPos, int vPos)
	{
		SetScrollPos(rtb.Handle, 0, hPos, true);
		SetScrollPos(rtb.Handle, 1, vPos, true);
		PostMessage(rtb.Handle, WM_HSCROLL, new IntPtr(checked(4 + (hPos << 16))), IntPtr.Zero);
		PostMessage(rtb.Handle, WM_VSCROLL, new IntPtr(checked(4 + (vPos << 16))), IntPtr.Zero);
	}
}
