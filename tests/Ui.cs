/*
 * Sets up the fixture for each test. The constructor resets the virtual controller, seeds task
 * T_ROB1 with Module1 and shows a host form, and Dispose later disposes every open form. Helpers
 * find forms and message boxes through Application.OpenForms, search control trees for buttons to
 * click by their text, read values back through RapidData, and read private fields by reflection.
 * The assembly attribute turns off parallel tests because VirtualController and
 * Application.OpenForms are static and shared by every test.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using MenuItem = System.Windows.Forms.MenuItem;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Tps.Controls.Tests
{
    /// <summary>
    /// Base of the tests: a seeded stand-in controller (task T_ROB1 with Module1), a host form, and
    /// the user's hands: tapping rows, pressing keys, answering boxes. Closes every window after.
    /// </summary>
    public abstract class Ui : IDisposable
    {
        /// <summary>
        /// Tests append a data name to address symbols in the seeded module, e.g. Module1 +
        /// "/reg1".
        /// </summary>
        protected const string Module1 = "/localhost/RAPID/T_ROB1/Module1";
        protected readonly Form Host = new Form();

        protected Ui()
        {
            // Reset comes first so that data added by an earlier test does not carry over into
            // this one.
            VirtualController.Reset();
            VirtualController.AddTask("T_ROB1", true);
            VirtualController.AddModule("T_ROB1", "Module1");
            Host.Show();
        }

        public void Dispose()
        {
            // ToList takes a copy first, because disposing a form removes it from
            // Application.OpenForms while the loop is still enumerating it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                form.Dispose();
            Host.Dispose();
        }

        protected static RapidDataInfo Info(string url) { return RapidDataInfo.CreateFromUrl(url); }

        protected static string Read(string url, RapidData.ValueType type = RapidData.ValueType.PersistentValue)
        {
            using (RapidData data = new RapidData(Info(url)))
                return data.Read(type);
        }

        protected static T Open<T>() where T : Form
        {
            // Returns the last visible form of type T in OpenForms, or null when none is shown.
            return Application.OpenForms.OfType<T>().LastOrDefault(f => f.Visible);
        }

        /// <summary>The open message box, or null.</summary>
        protected static Form Box()
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Name == "GTPUMessageBox");
        }

        /// <summary>
        /// Single throws unless the box has exactly one Label among its direct child controls.
        /// </summary>
        protected static string BoxText(Form box) { return box.Controls.OfType<Label>().Single().Text; }

        /// <summary>Answers the open message box, after checking its caption.</summary>
        protected static void Answer(string caption, string answer)
        {
            Form box = Box();
            Assert.NotNull(box);
            Assert.Equal(caption, box.Text);
            Click(box, answer);
        }

        protected static void Click(Control parent, string text)
        {
            // First throws when no visible button has that text, so a missing key fails the test.
            Find<Button>(parent).First(b => b.Text == text && b.Visible).PerformClick();
        }

        protected static void Press(Control parent, params string[] keys)
        {
            foreach (string key in keys)
                Click(parent, key);
        }

        protected static T[] Find<T>(Control parent) where T : Control
        {
            // Depth-first search: each child is yielded if it is a T, and then its descendants
            // follow; children of other types become null and are filtered out.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(Find<T>(c))).Where(c => c != null).ToArray();
        }

        protected static T Field<T>(object owner, string name)
        {
            // Walks up the base types because GetField with NonPublic does not return private
            // fields declared in a base class.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>Taps a row as a user would: selects it and activates it.</summary>
        protected static void Tap(ListView list, int row)
        {
            // Setting SelectedIndex does not activate the item, so the protected OnItemActivate of
            // the WinForms base is invoked by reflection to raise ItemActivate.
            list.SelectedIndex = row;
            typeof(System.Windows.Forms.ListView).GetMethod("OnItemActivate", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(list, new object[] { EventArgs.Empty });
        }

        /// <summary>The texts of a row's cells.</summary>
        protected static string[] Row(ListView list, int row)
        {
            return list.Items[row].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        protected static MenuItem Item(Form form, string text)
        {
            // Searches only top-level menu items; First throws when no item matches.
            return form.Menu.MenuItems.Cast<MenuItem>().First(i => i.Text == text);
        }
    }
}
