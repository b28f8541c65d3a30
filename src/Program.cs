using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        L.Load();                                        // sets the language and T.Rtl before any control is made
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
        BuyForm.ForgetClipboard();                       // a copied passcode must not outlive the app
    }
}
