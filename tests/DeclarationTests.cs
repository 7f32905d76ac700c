using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using Button = System.Windows.Forms.Button;
using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class DeclarationTests : Ui
    {
        private TpsCtrlRapidDataAdd Add(string type, string module = Module1)
        {
            TpsCtrlRapidDataAdd add = new TpsCtrlRapidDataAdd();
            add.Init(type, module, "");
            add.ShowMe(Host);
            return add;
        }

        private static T Named<T>(Form form, string name) where T : Control
        {
            return Find<T>(form).Single(c => c.Name == name);
        }

        /// <summary>Types a name through the alpha pad and presses its OK; returns the pad.</summary>
        private static AlphaPad TypeName(Form dialog, string name)
        {
            Named<Button>(dialog, "PrgDataEdDecAPadBtn").PerformClick();
            AlphaPad pad = Open<AlphaPad>();
            pad.SelectedText = name;
            pad.ActionItem.PerformClick();
            return pad;
        }

        [Fact]
        public void DeclaresNewDataWithTheDefaultOrAnInitialValue()
        {
            TpsCtrlRapidDataAdd add = Add("num");
            TypeName(add, "count");
            Named<ComboBox>(add, "PrgDataEdDecDecTypeCbox").SelectedIndex = 1;
            add.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, add.DialogResult);
            RapidDataInfo info = Info(Module1 + "/count");
            Assert.Equal(SymbolType.Persistent, info.SymbolType);
            Assert.Equal("num", info.DataType);
            Assert.Equal("0", Read(Module1 + "/count"));

            add = Add("num");
            TypeName(add, "start");
            Item(add, "VIEWRDA_TXT_CMDINITVAL").PerformClick();
            TpsCtrlRapidDataEditValue viewer = Open<TpsCtrlRapidDataEditValue>();
            Tap(Find<ListView>(viewer).Single(), 0);
            Press(Find<TpsCtrlNumPadWrapper>(viewer).Single(), "5", "OK");
            viewer.ActionItem.PerformClick();
            add.ActionItem.PerformClick();
            Assert.Equal("5", Read(Module1 + "/start", RapidData.ValueType.Declaration));
        }

        [Fact]
        public void DeclaresAnArrayWithTheSizesTypedIntoTheSizeDialog()
        {
            TpsCtrlRapidDataAdd add = Add("num");
            TypeName(add, "table");
            Named<ComboBox>(add, "PrgDataEdDecDim").SelectedIndex = 2;
            Named<Button>(add, "PrgDataEdDecSizeBtn").PerformClick();
            Form sizes = Application.OpenForms.Cast<Form>().Single(f => f.Name == "EdArrDim");
            ListView rows = Find<ListView>(sizes).Single();
            TpsCtrlNumPadWrapper pad = Find<TpsCtrlNumPadWrapper>(sizes).Single();

            Tap(rows, 1);
            Press(pad, "0", "OK");
            ((GTPUMasterDialog)sizes).ActionItem.PerformClick();
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Tap(rows, 1);
            Press(pad, "<-", "OK");
            ((GTPUMasterDialog)sizes).ActionItem.PerformClick();
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Assert.True(sizes.Visible);

            Tap(rows, 0);
            Press(pad, "2", "OK");
            Tap(rows, 1);
            Press(pad, "3", "OK");
            ((GTPUMasterDialog)sizes).ActionItem.PerformClick();
            Assert.False(sizes.Visible);
            add.ActionItem.PerformClick();
            Assert.Equal(new[] { 2, 3 }, Info(Module1 + "/table").Dimensions);
            Assert.Equal("[[0,0,0],[0,0,0]]", Read(Module1 + "/table"));
        }

        [Fact]
        public void RefusesInvalidNamesReservedWordsAndNamesTheModuleHolds()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Variable, "bool", "taken", "TRUE");
            TpsCtrlRapidDataAdd add = Add("num");
            AlphaPad pad = TypeName(add, "1abc");
            Assert.Equal("VIEWRDA_TXT_ERRROUTDATAID", BoxText(Box()));
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            pad.SelectedText = "VAR";
            pad.ActionItem.PerformClick();
            Assert.Equal("VIEWRDA_TXT_RESERVEDWORD", BoxText(Box()));
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Assert.True(pad.Visible);
            pad.SelectedText = "taken";
            pad.ActionItem.PerformClick();
            Assert.False(pad.Visible);

            add.ActionItem.PerformClick();
            Assert.Equal("VIEWRDA_TXT_DATADECINVAL", BoxText(Box()));
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Assert.Equal("bool", Info(Module1 + "/taken").DataType);
        }

        private TpsCtrlRapidDataEditDeclaration Edit(string url)
        {
            TpsCtrlRapidDataEditDeclaration edit = new TpsCtrlRapidDataEditDeclaration();
            edit.Init(Info(url));
            edit.ShowMe(Host);
            return edit;
        }

        private static void Select(ComboBox box, string text)
        {
            box.SelectedIndex = box.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(text);
        }

        [Fact]
        public void EditsADeclarationInPlaceIntoAnotherModuleAndIntoAnotherTask()
        {
            VirtualController.AddModule("T_ROB1", "Module2");
            VirtualController.AddTask("T2", true);
            VirtualController.AddModule("T2", "Other");
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Variable, "num", "old", "3");

            TpsCtrlRapidDataEditDeclaration edit = Edit(Module1 + "/old");
            TypeName(edit, "renamed");
            Select(Named<ComboBox>(edit, "PrgDataEdDecScpBtn"), "VIEWRDA_TXT_LOCAL");
            edit.ActionItem.PerformClick();
            Assert.Equal(DialogResult.OK, edit.DialogResult);
            Assert.Equal(SymbolType.None, Info(Module1 + "/old").SymbolType);
            Assert.Equal(Module1 + "/renamed", edit.RapidDataInfo.CompleteUrl);
            using (RapidData data = new RapidData(Info(Module1 + "/renamed")))
                Assert.True(data.Local);

            edit = Edit(Module1 + "/renamed");
            Select(Named<ComboBox>(edit, "PrgDataEdDecModBtn"), "Module2");
            edit.ActionItem.PerformClick();
            Assert.Equal("/localhost/RAPID/T_ROB1/Module2/renamed", edit.RapidDataInfo.CompleteUrl);
            Assert.Equal(SymbolType.None, Info(Module1 + "/renamed").SymbolType);

            // After a refused OK the chosen module stands on the data; refreshing the value keeps it.
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Variable, "num", "renamed", "0");
            edit = Edit("/localhost/RAPID/T_ROB1/Module2/renamed");
            Select(Named<ComboBox>(edit, "PrgDataEdDecModBtn"), "Module1");
            edit.ActionItem.PerformClick();
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Item(edit, "VIEWRDA_TXT_CMDINITVAL").PerformClick();
            TpsCtrlRapidDataEditValue viewer = Open<TpsCtrlRapidDataEditValue>();
            Item(viewer, "COMMON_TXT_REFRESH").PerformClick();
            Assert.Equal(Module1, Field<RapidData>(viewer, "_rData").ParentUrl);
            viewer.CancelItem.PerformClick();
            edit.CancelItem.PerformClick();

            edit = Edit("/localhost/RAPID/T_ROB1/Module2/renamed");
            Select(Field<ComboBox>(edit, "_cbTasks"), "T2");
            edit.ActionItem.PerformClick();
            Assert.Equal("/localhost/RAPID/T2/Other/renamed", edit.RapidDataInfo.CompleteUrl);
            Assert.Equal("3", Read("/localhost/RAPID/T2/Other/renamed", RapidData.ValueType.Declaration));
            Assert.Equal(SymbolType.None, Info("/localhost/RAPID/T_ROB1/Module2/renamed").SymbolType);
        }

        [Fact]
        public void EditingAPersistentKeepsItsCurrentValue()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "counter", "1");
            using (RapidData data = new RapidData(Info(Module1 + "/counter")))
                data.Write("9", RapidData.ValueType.PersistentValue);
            TpsCtrlRapidDataEditDeclaration edit = Edit(Module1 + "/counter");
            TypeName(edit, "total");
            edit.ActionItem.PerformClick();
            Assert.Equal("9", Read(Module1 + "/total", RapidData.ValueType.Declaration));
        }

        [Fact]
        public void AnArrayIsEditedOnlyAfterTheWarningAndATaskWithoutWritableModuleIsRefused()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Variable, "num", "arr", "[1,2]", new[] { 2 });
            TpsCtrlRapidDataEditDeclaration edit = Edit(Module1 + "/arr");
            Answer("VIEWRDA_TXT_CHARRDECLWARNCAPT", "No");
            Assert.Equal(DialogResult.Cancel, edit.DialogResult);
            Assert.False(edit.Visible);

            VirtualController.AddTask("T3", false);
            VirtualController.AddModule("T3", "Locked", readOnly: true);
            TpsCtrlRapidDataAdd add = Add("num", "/localhost/RAPID/T3/Locked");
            Assert.Equal("VIEWRDA_TXT_RDATANOWRITEABLEMDL", BoxText(Box()));
            Answer("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE", "OK");
            Assert.Equal(DialogResult.Cancel, add.DialogResult);
            Assert.False(add.Visible);
        }

        [Fact]
        public void GetValidDeclaringModuleFallsBackToTheTasksFirstWritableModule()
        {
            VirtualController.AddModule("T_ROB1", "Locked", readOnly: true);
            VirtualController.AddModule("T_ROB1", "SysLocked", ModuleType.SystemModule, viewOnly: true);
            VirtualController.AddModule("T_ROB1", "Sys", ModuleType.SystemModule);
            VirtualController.AddTask("T2", true);
            VirtualController.AddModule("T2", "Locked", readOnly: true);
            VirtualController.AddModule("T2", "Free");
            VirtualController.AddTask("T3", true);
            VirtualController.AddModule("T3", "Locked", readOnly: true);

            Assert.Equal(Module1, TpsCtrlRapidDataAdd.GetValidDeclaringModule(Module1));
            Assert.Equal("/localhost/RAPID/T_ROB1/Sys", TpsCtrlRapidDataAdd.GetValidDeclaringModule("/localhost/RAPID/T_ROB1/Locked"));
            Assert.Equal("/localhost/RAPID/T2/Free", TpsCtrlRapidDataAdd.GetValidDeclaringModule("/localhost/RAPID/T2/Locked"));
            Assert.Equal("/localhost/RAPID/T2/Free", TpsCtrlRapidDataAdd.GetValidDeclaringModule("/localhost/RAPID/T2/Missing"));
            Assert.Equal("", TpsCtrlRapidDataAdd.GetValidDeclaringModule("/localhost/RAPID/T3/Locked"));
        }
    }
}
