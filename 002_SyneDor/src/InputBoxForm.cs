using System.Drawing;
using System.Windows.Forms;

namespace SyneDor
{
    /// <summary>
    /// Modal dialog that shows a message and a text box. The caller calls ShowDialog, checks for
    /// DialogResult.OK, then reads InputText.
    /// </summary>
    public class InputBoxForm : Form
    {
        private TextBox inputTextBox;
        private Button okButton;
        private Button cancelButton;
        private Label messageLabel;
        /// <summary>
        /// Reads the text box directly. It stays readable after the dialog closes because
        /// ShowDialog does not dispose the form.
        /// </summary>
        public string InputText => inputTextBox.Text;

        // Constructor de la clase InputBoxForm: Inicializa el formulario con un mensaje, título y valor predeterminado
        public InputBoxForm(string message, string title = "Ingresar valor", string defaultValue = "")
        {
            // Configurar del título del formulario y aspecto de la ventana
            this.Text              = title;
            this.FormBorderStyle   = FormBorderStyle.FixedDialog;
            this.StartPosition     = FormStartPosition.CenterParent;
            // The controls fit the 400-pixel width with 10-pixel margins: the label and text box
            // span 10 to 390, and the buttons end at 220+80=300 and 310+80=390.
            this.ClientSize        = new Size(400, 150);
            this.MaximizeBox       = false;
            this.MinimizeBox       = false;
            this.ShowInTaskbar     = false;
            this.AcceptButton      = okButton;
            this.CancelButton      = cancelButton;

            // Crear el control de control Label (para mostrar el mensaje)
            messageLabel = new Label() { Left = 10, Top = 10, Width = 380, Text = message };

            // Crear el control de control TextBox (para ingresar el texto)
            inputTextBox = new TextBox() { Left = 10, Top = 40, Width = 380, Text = defaultValue };

            // Crear el control de control Button (botón OK)
            okButton = new Button() { Text = "Aceptar", Left = 220, Width = 80, Top = 80, DialogResult = DialogResult.OK };

            // Crear el control de control Button (botón Cancelar)
            cancelButton = new Button() { Text = "Cancelar", Left = 310, Width = 80, Top = 80, DialogResult = DialogResult.Cancel };

            // Agregar los controles al formulario
            Controls.Add(messageLabel);
            Controls.Add(inputTextBox);
            // The DialogResult set on each button closes the modal dialog and becomes the value
            // ShowDialog returns, so no click handlers are needed.
            Controls.Add(okButton);
            Controls.Add(cancelButton);

            // Asignar los botones OK y Cancelar al formulario
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
        }
    }
}
