using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    public class DeleteTests : Ui
    {
        private static bool Exists(string url) { return Info(url).SymbolType != SymbolType.None; }

        private static RapidData Declaration(string name)
        {
            return new RapidData("num", Module1) { Name = name, SymbolType = SymbolType.Persistent };
        }

        [Fact]
        public void DeleteAsksFirstAndSyncsThePersistentsModule()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "n1", "1");
            TpsCtrlRapidDataDelete delete = new TpsCtrlRapidDataDelete(Info(Module1 + "/n1"));
            delete.ShowMe(Host);
            Answer("VIEWRDA_TXT_WARNING", "No");
            Assert.Equal(DialogResult.Cancel, delete.DialogResult);
            Assert.True(Exists(Module1 + "/n1"));

            delete = new TpsCtrlRapidDataDelete(Info(Module1 + "/n1"));
            delete.ShowMe(Host);
            Answer("VIEWRDA_TXT_WARNING", "Yes");
            Assert.Equal(DialogResult.OK, delete.DialogResult);
            Assert.False(Exists(Module1 + "/n1"));
            using (Module module = new Module(ModuleInfo.CreateFromUrl(Module1)))
                Assert.True(module.SyncPersStatus);
        }

        [Fact]
        public void WhileTheProgramExecutesTheResetPromptDecidesDeletesAndDeclarations()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "num", "n1", "1");
            VirtualController.Execution = ExecutionStatus.Running;
            TpsCtrlRapidDataDelete delete = new TpsCtrlRapidDataDelete(Info(Module1 + "/n1"));
            delete.ShowMe(Host);
            Answer("VIEWRDA_TXT_WARNING", "Yes");
            Assert.Equal("VIEWRDA_TXT_RESETPP", BoxText(Box()));
            Answer("VIEWRDA_TXT_WARNING", "No");
            Assert.Equal(DialogResult.Cancel, delete.DialogResult);
            Assert.True(Exists(Module1 + "/n1"));

            TpsCtrlRapidDataWrite write = new TpsCtrlRapidDataWrite(Declaration("n2"), "2", RapidData.ValueType.Declaration);
            write.ShowMe(Host);
            Answer("VIEWRDA_TXT_WARNING", "No");
            Assert.Equal(DialogResult.Cancel, write.DialogResult);
            Assert.False(Exists(Module1 + "/n2"));

            write = new TpsCtrlRapidDataWrite(Declaration("n2"), "2", RapidData.ValueType.Declaration);
            write.ShowMe(Host);
            Answer("VIEWRDA_TXT_WARNING", "Yes");
            Assert.Equal(DialogResult.OK, write.DialogResult);
            Assert.Equal("2", Read(Module1 + "/n2"));
            Assert.Equal(ExecutionStatus.Stopped, VirtualController.Execution);

            VirtualController.Execution = ExecutionStatus.Running;
            delete = new TpsCtrlRapidDataDelete(Info(Module1 + "/n1"));
            delete.ShowMe(Host);
            Answer("VIEWRDA_TXT_WARNING", "Yes");
            Answer("VIEWRDA_TXT_WARNING", "Yes");
            Assert.Equal(DialogResult.OK, delete.DialogResult);
            Assert.False(Exists(Module1 + "/n1"));
            Assert.Equal(ExecutionStatus.Stopped, VirtualController.Execution);
            using (Module module = new Module(ModuleInfo.CreateFromUrl(Module1)))
                Assert.True(module.SyncPersStatus);
        }

        [Fact]
        public void ADeclarationUnderATakenNameReplacesItWithoutAsking()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Variable, "bool", "flag", "TRUE");
            TpsCtrlRapidDataWrite write = new TpsCtrlRapidDataWrite(Declaration("flag"), "4", RapidData.ValueType.Declaration);
            write.ShowMe(Host);
            Assert.Null(Box());
            Assert.Equal(DialogResult.OK, write.DialogResult);
            Assert.Equal("num", Info(Module1 + "/flag").DataType);
            Assert.Equal("4", Read(Module1 + "/flag"));
        }
    }
}
