using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>A process package's adaption for pos data: millimetres on screen, metres on the controller, no z.</summary>
    public class MillimetreAdaption : TpsProcessAdaptions
    {
        public static string Scope;

        public override void SetActiveScope(string task, string dataType) { Scope = task + "/" + dataType; }
        public override bool FilterDataItem(RapidDataDefinition rdd) { return rdd.Name != "z"; }
        public override string FilterValueString(RapidDataDefinition rdDefinition) { return "(" + rdDefinition.Name + ")"; }
        public override string FilterValueString(RapidDataInfo rdInfo) { return rdInfo.Name; }
        public override string GetUnit(RapidDataDefinition rdd) { return "mm"; }

        public override string ConvertData(RapidDataDefinition rdd, ConvertOperation op)
        {
            double value = double.Parse(rdd.ToString(), CultureInfo.InvariantCulture);
            return (op == ConvertOperation.FromSIUnits ? value * 1000 : value / 1000).ToString(CultureInfo.InvariantCulture);
        }
    }

    public class ProcessAdaptionsTests : Ui, IDisposable
    {
        private static readonly string XmlFile = Path.Combine(
            Path.GetDirectoryName(typeof(ProcessAdaptionsHelper).Assembly.Location), "TpsProcessAdaptions.xml");
        private static readonly string Package = typeof(MillimetreAdaption).Assembly.Location;

        public ProcessAdaptionsTests()
        {
            File.WriteAllText(XmlFile, "<TpsProcessAdaptions><!-- pos in millimetres --><pos LoadAssembly=\"" + Package
                + "\" Class=\"" + typeof(MillimetreAdaption).FullName + "\"/></TpsProcessAdaptions>");
        }

        void IDisposable.Dispose()
        {
            File.Delete(XmlFile);
            Dispose();
        }

        [Fact]
        public void LooksUpAndCreatesTheAdaptionRegisteredForAType()
        {
            ProcessAdaptionsHelper helper = new ProcessAdaptionsHelper();
            Assert.True(helper.ContainsType("pos"));
            Assert.Equal("pos", helper.GetName("pos"));
            Assert.Equal(Package, helper.GetAssembly("pos"));
            Assert.Equal(typeof(MillimetreAdaption).FullName, helper.GetClass("pos"));
            Assert.IsType<MillimetreAdaption>(helper.GetProcessAdaptionHandle("pos"));

            Assert.False(helper.ContainsType("num"));
            Assert.Equal("", helper.GetName("num"));
            Assert.Equal("", helper.GetAssembly("num"));
            Assert.Equal("", helper.GetClass("num"));
            Assert.Null(helper.GetProcessAdaptionHandle("num"));

            File.Delete(XmlFile);
            Assert.False(new ProcessAdaptionsHelper().ContainsType("pos"));
        }

        [Fact]
        public void TheValueEditorShowsAndStoresValuesThroughTheAdaption()
        {
            VirtualController.AddData("T_ROB1/Module1", SymbolType.Persistent, "pos", "p1", "[1,2,3]");
            TpsCtrlRapidDataEditValue dialog = new TpsCtrlRapidDataEditValue();
            dialog.Init(Info(Module1 + "/p1"));
            dialog.ShowMe(Host);
            Assert.Equal("T_ROB1/pos", MillimetreAdaption.Scope);
            ListView list = Find<ListView>(dialog).Single();
            Assert.Equal(3, list.Items.Count);
            Assert.Equal(new[] { "p1:", "(p1)", "pos", "mm" }, Row(list, 0));
            Assert.Equal(new[] { " x :=", "1000", "num", "mm" }, Row(list, 1));
            Assert.Equal(new[] { " y :=", "2000", "num", "mm" }, Row(list, 2));
            Item(dialog, "COMMON_TXT_UNDO").PerformClick();
            Assert.Equal(4, list.Columns.Count);

            Tap(list, 1);
            Press(Find<TpsCtrlNumPadWrapper>(dialog).Single(), "5", "OK");
            Assert.Equal("5", list.Items[1].SubItems[1].Text);
            dialog.ActionItem.PerformClick();
            Assert.Equal("[0.005,2,3]", Read(Module1 + "/p1"));
        }
    }
}
