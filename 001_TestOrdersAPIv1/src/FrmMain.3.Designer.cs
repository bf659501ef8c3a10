namespace TestOrdersAPIv1
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class FrmMain : global::System.Windows.Forms.Form
    {
    }
}
