/*
 * Tests that drive the array-elements dialog and the value editor against data declared on
 * VirtualController, then check the list cells, the menu state and the values read back. Each test
 * declares its arrays, opens a dialog with Host as parent, and acts through taps, menu clicks and
 * keypad presses. Small helpers read list columns and single elements.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = System.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class ArrayElementsTests : Ui
    {
        /// <summary>
        /// Robtarget literal used as the robot position; the tests compare only its leading
        /// "[[10,20,30]," (or "[[7,8,9]," after Replace) to tell which position was stored.
        /// </summary>
        private const string Position = "[[10,20,30],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]";

        /// <summary>
        /// Init has to come before ShowMe, so the dialog is shown with its data already loaded.
        /// </summary>
        private TpsCtrlRapidDataArrayElements Open(string url)
        {
            TpsCtrlRapidDataArrayElements elements = new TpsCtrlRapidDataArrayElements();
            elements.Init(Info(url));
            elements.ShowMe(Host);
            return elements;
        }

        private static ListView List(Form elements)
        {
            // Single throws unless exactly one list has this name, so a missing or duplicated
            // element list fails here.
            return Find<ListView>(elements).Single(l => l.Name == "PrgDataArrEleLV");
        }

        /// <summary>
        /// Column 0 holds the element's index label and column 1 its value text.
        /// </summary>
        private static string[] Cells(ListView list, int column)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        private static string Element(string url, int index)
        {
            // The index is one-based, so Element(url, 2) is the element shown in row 1.
            using (RapidArrayData data = new RapidArrayData(Info(url)))
                return data.Read(RapidData.ValueType.Instance, new[] { index });
        }

        [Fact]
        public void ListsTheElementsAndReportsTheOneTapped()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "arr", "[[1,2],[3,4]]", new[] { 2, 2 });
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Variable, "iodev", "devs", "", new[] { 2 });
            TpsCtrlRapidDataArrayElements elements = Open(Module1 + "/arr");
            ListView list = List(elements);
            // Elements are listed row-major with one-based labels: for a 2x2 array, {1,1} {1,2}
            // {2,1} {2,2}.
            Assert.Equal(new[] { "{1,1}", "{1,2}", "{2,1}", "{2,2}" }, Cells(list, 0));
            Assert.Equal(new[] { "1", "2", "3", "4" }, Cells(list, 1));
            Assert.Equal("arr{2,2}", elements.LabelItem.Text);
            int[] picked = null;
            elements.SelectedArrayItemChanged += (s, e) => picked = elements.SelectedArrayItem.Element;
            // Tap takes a zero-based row, so row 2 is the third element, {2,1}.
            Tap(list, 2);
            Assert.Equal(new[] { 2, 1 }, picked);

            // Both iodev elements show "N/A" as their value.
            Assert.Equal(new[] { "N/A", "N/A" }, Cells(List(Open(Module1 + "/devs")), 1));
        }

        [Fact]
        public void ModPosStoresTheRobotPositionIntoTheTappedElement()
        {
            VirtualController.RobotPosition = Position;
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "robtarget", "points", "", new[] { 3 });
            TpsCtrlRapidDataArrayElements elements = Open(Module1 + "/points");
            ListView list = List(elements);
            MenuItem modPos = Item(elements, "VIEWRCO_TXT_CMDMODPOS");
            // ModPos stays disabled until an element is tapped.
            Assert.False(modPos.Enabled);
            int[] picked = null;
            elements.SelectedArrayItemChanged += (s, e) => picked = elements.SelectedArrayItem.Element;
            Tap(list, 1);
            Assert.True(modPos.Enabled);
            // One tap on a robtarget row enables ModPos but does not raise
            // SelectedArrayItemChanged.
            Assert.Null(picked);

            modPos.PerformClick();
            TpsCtrlModPos warning = Open<TpsCtrlModPos>();
            // Ticks "Do not show again" before answering Yes, which the second ModPos below
            // depends on.
            Find<CheckBox>(warning).Single().Checked = true;
            Click(warning, "Yes");
            string stored = Element(Module1 + "/points", 2);
            Assert.StartsWith("[[10,20,30],", stored);
            // The tapped row is refreshed with the stored value, and element 1 keeps its zero
            // position.
            Assert.Equal(stored, list.Items[1].SubItems[1].Text);
            Assert.StartsWith("[[0,0,0],", Element(Module1 + "/points", 1));

            Tap(list, 2);
            VirtualController.RobotPosition = Position.Replace("10,20,30", "7,8,9");
            modPos.PerformClick();
            // After the checkmark, ModPos stores at once and opens no warning; row 2 maps to
            // element 3.
            Assert.Null(Open<TpsCtrlModPos>());
            Assert.StartsWith("[[7,8,9],", Element(Module1 + "/points", 3));
            Tap(list, 2);
            Assert.Equal(new[] { 3 }, picked);

            VirtualController.AddModule("T_ROB1", "Locked", readOnly: true);
            VirtualController.AddData("T_ROB1/Locked", SymbolType.Persistent, "robtarget", "fixed", "", new[] { 2 });
            elements = Open("/localhost/RAPID/T_ROB1/Locked/fixed");
            // On a read-only module the ModPos item is not in the menu at all.
            Assert.DoesNotContain(elements.Menu.MenuItems.Cast<MenuItem>(), i => i.Text == "VIEWRCO_TXT_CMDMODPOS");
        }

        [Fact]
        public void TheValueEditorShowsAndWritesOneElement()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "arr", "[1,2,3]", new[] { 3 });
            TpsCtrlRapidDataEditValue dialog = new TpsCtrlRapidDataEditValue();
            // Indexes picks the single element to edit, so the list shows one row, "arr{2} :=".
            dialog.Indexes = new[] { 2 };
            dialog.Init(Info(Module1 + "/arr"));
            dialog.ShowMe(Host);
            ListView list = Find<ListView>(dialog).Single();
            Assert.Equal(1, list.Items.Count);
            Assert.Equal("arr{2} :=", list.Items[0].Text);
            Assert.Equal("2", list.Items[0].SubItems[1].Text);
            Press(Find<TpsCtrlNumPadWrapper>(dialog).Single(), "7", "OK");
            dialog.ActionItem.PerformClick();
            Assert.Equal("[1,7,3]", Read(Module1 + "/arr"));

            // Indexes still holds {2} from the first part, and the array is then redeclared with
            // one element behind the open dialog.
            dialog.Init(Info(Module1 + "/arr"));
            dialog.ShowMe(Host);
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "arr", "[1]", new[] { 1 });
            Press(Find<TpsCtrlNumPadWrapper>(dialog).Single(), "5", "OK");
            dialog.ActionItem.PerformClick();
            // Writing element 2 of a one-element array fails with an invalid-data box; answering
            // it hides the dialog and leaves "[1]" unchanged.
            Assert.Equal("COMMON_TXT_INVDATA", BoxText(Box()));
            Answer("COMMON_TXT_WARNING", "OK");
            Assert.False(dialog.Visible);
            Assert.Equal("[1]", Read(Module1 + "/arr"));
        }

        [Fact]
        public void ActivateAfterTheArrayWasDeletedElsewhereClosesWithCancel()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "arr", "[1,2]", new[] { 2 });
            TpsCtrlRapidDataArrayElements elements = Open(Module1 + "/arr");
            // The array is deleted through its own RapidData, so the open dialog finds out only
            // when Activate runs.
            new RapidData(Info(Module1 + "/arr")).Delete(false);
            ((Taf.Base.ITacActivation)elements).Activate();
            Answer("VIEWRDA_TXT_DATADEL", "OK");
            Assert.False(elements.Visible);
            Assert.Equal(DialogResult.Cancel, elements.DialogResult);
        }
    }
}
