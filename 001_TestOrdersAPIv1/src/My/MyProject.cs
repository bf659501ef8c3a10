using System;
using System.Windows.Forms;

namespace TestOrdersAPIv1.My;

/// <summary>
/// What VB's application framework gave the program before the C# conversion: the start, with
/// FrmMain as the main form, and the default form instance that FrmTxb and FrmDgv call back into.
/// </summary>
internal static class MyProject
{
    [STAThread]
    private static void Main() => Application.Run(Forms.FrmMain);

    internal static class Forms
    {
        private static FrmMain _FrmMain;

        /// <summary>The one running FrmMain, made on first use.</summary>
        public static FrmMain FrmMain => _FrmMain ??= new FrmMain();
    }
}
