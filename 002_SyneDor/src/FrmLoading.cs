namespace SyneDor;

/// <summary>
/// Modeless "please wait" window shown over a form while a long step runs. When cancellable, its "Cancelar"
/// button raises CancelRequested once.
/// </summary>
public class FrmLoading : Form
{
    public event EventHandler? CancelRequested;

    public FrmLoading(string msg, bool cancellable = false)
    {
        Text = "Espere...";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ControlBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        ClientSize = new Size(380, cancellable ? 96 : 60);
        Controls.Add(new Label { Text = msg, Left = 12, Top = 12, Width = 356, Height = 36 });
        if (cancellable)
        {
            var btnCancel = new Button { Text = "Cancelar", Left = 288, Top = 60, Width = 80 };
            btnCancel.Click += (s, e) =>
            {
                btnCancel.Enabled = false;
                CancelRequested?.Invoke(this, EventArgs.Empty);
            };
            Controls.Add(btnCancel);
        }
    }

    public void ShowCenteredOn(Form owner)
    {
        Location = new Point(owner.Left + (owner.Width - Width) / 2, owner.Top + (owner.Height - Height) / 2);
        Show(owner);
    }
}
