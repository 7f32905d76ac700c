/*
 * Drives TpsCtrlRapidDataWrite against a persistent num. A value that parses is written and the
 * dialog ends OK. A value that does not parse keeps the dialog open behind an error box and leaves
 * the stored value unchanged.
 */
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class WriteTests : Ui
    {
        [Fact]
        public void WritesAValueAndRefusesOneThatDoesNotParse()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "reg1", "1");
            RapidDataInfo info = Info(Module1 + "/reg1");

            TpsCtrlRapidDataWrite write = new TpsCtrlRapidDataWrite(info, "7", RapidData.ValueType.PersistentValue);
            write.ShowMe(Host);
            Assert.Equal(DialogResult.OK, write.DialogResult);
            Assert.Equal("7", Read(Module1 + "/reg1"));

            write = new TpsCtrlRapidDataWrite(info, "abc", RapidData.ValueType.PersistentValue);
            bool closed = false;
            write.Closed += (s, e) => closed = true;
            write.ShowMe(Host);
            // ShowMe returns while the error box is still open, so Closed fires only after the box
            // is answered.
            Assert.False(closed);
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Assert.True(closed);
            Assert.Equal(DialogResult.Cancel, write.DialogResult);
            // Still the "7" from the first write, so the failed parse stored nothing.
            Assert.Equal("7", Read(Module1 + "/reg1"));

            // Shown again after closing, without data, only the reset prompt decides the result.
            closed = false;
            write.ShowMe(Host);
            // Answering No to the reset warning closes the dialog with DialogResult.No.
            Answer("VIEWRDA_TXT_WARNING", "No");
            Assert.True(closed);
            Assert.Equal(DialogResult.No, write.DialogResult);
        }
    }
}
