using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;

namespace Example
{
    /// <summary>
    /// Seeds the stand-in controller with PERS pos home := [100,0,500], opens the value editor on
    /// it in a host window, and prints the value written when the editor closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            VirtualController.AddTask("T_ROB1", true);
            VirtualController.AddModule("T_ROB1", "MainModule");
            VirtualController.AddData("T_ROB1/MainModule", SymbolType.Persistent, "pos", "home", "[100,0,500]");

            Form host = new Form { Text = "Program data", Width = 700, Height = 520 };
            TpsCtrlRapidDataEditValue editor = new TpsCtrlRapidDataEditValue();
            editor.Init(RapidDataInfo.CreateFromUrl("/localhost/RAPID/T_ROB1/MainModule/home"));
            editor.Closed += (sender, e) =>
            {
                Console.WriteLine(editor.DialogResult == DialogResult.OK
                    ? "home := " + editor.NewValueAsString
                    : "home is unchanged");
                host.Close();
            };
            host.Shown += (sender, e) => editor.ShowMe(host);
            Application.Run(host);
            editor.Dispose();
        }
    }
}
