// Stand-in for the teach pendant's UI kit (a host program these machines lack): the dialog frame,
// message box, alpha pad, numeric keypad and ModPos dialog as plain WinForms windows. Written from
// the library's callers; see README.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>
    /// A pendant dialog: a main panel and a menu that ends with the action (OK) and cancel items.
    /// It is shown and closed many times and disposed by its owner.
    /// </summary>
    public class GTPUMasterDialog : Form
    {
        private MainMenu _menu;
        private bool _actionItemEnabled, _cancelItemEnabled;

        public GTPUMasterDialog()
        {
            ClientSize = new Size(640, 430);
            MainPanel = new Panel { Location = new Point(0, 0), Size = ClientSize };
            Controls.Add(MainPanel);
            ActionItem = new MenuItem("OK");
            ActionItem.Click += (sender, e) => ActionItem_Click(sender, e);
            CancelItem = new MenuItem("Cancel");
            CancelItem.Click += (sender, e) => CancelItem_Click(sender, e);
            Menu = new MainMenu();
        }

        public Panel MainPanel { get; private set; }
        public MenuItem ActionItem { get; private set; }
        public MenuItem CancelItem { get; private set; }
        public new Image Icon { get; set; }

        public bool ActionItemEnabled
        {
            get { return _actionItemEnabled; }
            set { _actionItemEnabled = value; ArrangeMenu(); }
        }

        public bool CancelItemEnabled
        {
            get { return _cancelItemEnabled; }
            set { _cancelItemEnabled = value; ArrangeMenu(); }
        }

        /// <summary>The menu; the action and cancel items stay at its end when it is replaced.</summary>
        public new MainMenu Menu
        {
            get { return _menu; }
            set
            {
                _menu = value;
                ArrangeMenu();
                base.Menu = value;
            }
        }

        public virtual void ShowMe(Control parent)
        {
            Form owner = parent == null ? null : parent.FindForm();
            if (owner != null && owner != this)
                Owner = owner;
            Show();
        }

        /// <summary>Raises Closing, which may cancel; then hides the dialog and raises Closed.</summary>
        public void CloseMe()
        {
            CancelEventArgs closing = new CancelEventArgs();
            OnClosing(closing);
            if (closing.Cancel)
                return;
            Hide();
            OnClosed(EventArgs.Empty);
        }

        protected virtual void ActionItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            CloseMe();
        }

        protected virtual void CancelItem_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            CloseMe();
        }

        private void ArrangeMenu()
        {
            if (_menu == null)
                return;
            foreach (MenuItem item in new[] { ActionItem, CancelItem })
            {
                if (item.Parent != null)
                    item.Parent.MenuItems.Remove(item);
            }
            if (_actionItemEnabled)
                _menu.MenuItems.Add(ActionItem);
            if (_cancelItemEnabled)
                _menu.MenuItems.Add(CancelItem);
        }
    }

    /// <summary>A pendant dialog with a description, the item and its type, and an action text above the panel.</summary>
    public class GTPUMasterDialog_Input1 : GTPUMasterDialog
    {
        public GTPUMasterDialog_Input1()
        {
            LabelDescription = AddLabel(0, 0, 640);
            LabelItemType = AddLabel(0, 24, 200);
            LabelItem = AddLabel(200, 24, 440);
            LabelAction = AddLabel(0, 48, 640);
            MainPanel.Location = new Point(0, 72);
            MainPanel.Size = new Size(640, ClientSize.Height - 72);
        }

        public TpsLabel LabelDescription { get; private set; }
        public TpsLabel LabelItemType { get; private set; }
        public TpsLabel LabelItem { get; private set; }
        public TpsLabel LabelAction { get; private set; }

        private TpsLabel AddLabel(int x, int y, int width)
        {
            TpsLabel label = new TpsLabel { Location = new Point(x, y), Size = new Size(width, 24) };
            Controls.Add(label);
            return label;
        }
    }

    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(DialogResult dialogResult, string text, object tag)
        {
            DialogResult = dialogResult;
        }

        public DialogResult DialogResult { get; private set; }
    }

    public static class GTPUMessageBox
    {
        /// <summary>
        /// Opens a small modeless box with a button per answer; a click closes it and hands the
        /// answer to handler.
        /// </summary>
        public static void Show(Control parent, MessageBoxEventHandler handler, string text, string caption,
            MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Form box = new Form { Name = "GTPUMessageBox", Text = caption, ClientSize = new Size(400, 140) };
            box.Controls.Add(new Label { Text = text, Location = new Point(8, 8), Size = new Size(384, 80) });
            DialogResult[] answers = Answers(buttons);
            for (int i = 0; i < answers.Length; i++)
            {
                DialogResult answer = answers[i];
                Button button = new Button { Text = answer.ToString(), Location = new Point(8 + 96 * i, 100) };
                button.Click += (sender, e) =>
                {
                    box.Close();
                    if (handler != null)
                        handler(box, new MessageBoxEventArgs(answer, text, null));
                };
                box.Controls.Add(button);
            }
            Form owner = parent == null ? null : parent.FindForm();
            if (owner != null)
                box.Owner = owner;
            box.Show();
        }

        private static DialogResult[] Answers(MessageBoxButtons buttons)
        {
            // The library asks only for OK and YesNo boxes.
            return buttons == MessageBoxButtons.YesNo
                ? new[] { DialogResult.Yes, DialogResult.No }
                : new[] { DialogResult.OK };
        }
    }

    /// <summary>A text entry dialog, with an optional menu item that offers a list of strings.</summary>
    public class AlphaPad : GTPUMasterDialog
    {
        private readonly TextBox _text = new TextBox { Location = new Point(8, 8), Size = new Size(620, 32) };
        private readonly Label _selectorTitle = new Label { Location = new Point(8, 48), Size = new Size(620, 24), Visible = false };
        private readonly ListBox _selector = new ListBox { Location = new Point(8, 72), Size = new Size(620, 300), Visible = false };
        private readonly MenuItem _selectorItem = new MenuItem();

        public AlphaPad()
        {
            MainPanel.Controls.AddRange(new Control[] { _text, _selectorTitle, _selector });
            _selector.SelectedIndexChanged += (sender, e) =>
            {
                if (_selector.SelectedItem != null)
                    _text.Text = (string)_selector.SelectedItem;
            };
            _selectorItem.Click += (sender, e) => _selector.Visible = _selectorTitle.Visible = !_selector.Visible;
            ActionItemEnabled = true;
            CancelItemEnabled = true;
        }

        public string SelectedText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public string StringSelectorCmdBarItemText
        {
            get { return _selectorItem.Text; }
            set { _selectorItem.Text = value; }
        }

        public string StringSelectorText
        {
            get { return _selectorTitle.Text; }
            set { _selectorTitle.Text = value; }
        }

        public void AddStringSelectorCmdBarItem()
        {
            if (!Menu.MenuItems.Contains(_selectorItem))
                Menu.MenuItems.Add(0, _selectorItem);
        }

        public void RemoveStringSelectorCmdBarItem()
        {
            if (Menu.MenuItems.Contains(_selectorItem))
                Menu.MenuItems.Remove(_selectorItem);
            _selector.Visible = _selectorTitle.Visible = false;
        }

        public void InitStringSelectionView(string[] strings)
        {
            _selector.Items.Clear();
            _selector.Items.AddRange(strings);
        }
    }

    /// <summary>A numeric keypad that types into Target; OK and Cancel raise Closed.</summary>
    public class TpsCtrlNumPadWrapper : UserControl
    {
        private readonly Button _sign, _point, _exponent;
        private bool _enableSign = true, _enablePoint = true, _exponentFormatButton;

        public TpsCtrlNumPadWrapper()
        {
            Size = new Size(200, 250);
            string[] keys = { "7", "8", "9", "4", "5", "6", "1", "2", "3", "0", ".", "-", "E", "<-", "OK", "Cancel" };
            for (int i = 0; i < keys.Length; i++)
            {
                string key = keys[i];
                Button button = new Button { Text = key, Location = new Point(i % 3 * 66, i / 3 * 48), Size = new Size(64, 46) };
                button.Click += (sender, e) => Press(key);
                Controls.Add(button);
            }
            _point = (Button)Controls[10];
            _sign = (Button)Controls[11];
            _exponent = (Button)Controls[12];
            _exponent.Visible = false;
        }

        public event EventHandler Closed;

        public Control Target { get; set; }
        public DialogResult DialogResult { get; private set; }

        public bool EnableSign
        {
            get { return _enableSign; }
            set { _sign.Visible = _enableSign = value; }
        }

        public bool EnablePoint
        {
            get { return _enablePoint; }
            set { _point.Visible = _enablePoint = value; }
        }

        public bool ExponentFormatButton
        {
            get { return _exponentFormatButton; }
            set { _exponent.Visible = _exponentFormatButton = value; }
        }

        private void Press(string key)
        {
            TextBoxBase box = Target as TextBoxBase;
            if (key == "OK" || key == "Cancel")
            {
                DialogResult = key == "OK" ? DialogResult.OK : DialogResult.Cancel;
                if (Closed != null)
                    Closed(this, EventArgs.Empty);
            }
            else if (key == "<-")
            {
                if (box != null && box.SelectionLength == 0 && box.SelectionStart > 0)
                    box.Select(box.SelectionStart - 1, 1);
                if (box != null)
                    box.SelectedText = string.Empty;
            }
            else if (box != null)
            {
                box.SelectedText = key;
            }
            else if (Target != null)
            {
                Target.Text += key;
            }
        }
    }

    /// <summary>
    /// Stores the robot's current position into the robtarget at a URL (an element index such as
    /// "{2}" included), after a warning box when asked, and raises Closed.
    /// </summary>
    public class TpsCtrlModPos : Form
    {
        private readonly string _url;
        private readonly CheckBox _doNotShowAgain = new CheckBox { Text = "Do not show again", Location = new Point(8, 64), Size = new Size(300, 24) };

        public TpsCtrlModPos(string url)
        {
            _url = url;
            Name = "TpsCtrlModPos";
            Text = "ModPos";
            ClientSize = new Size(400, 140);
            Controls.Add(new Label { Text = "Modify position?", Location = new Point(8, 8), Size = new Size(384, 48) });
            Controls.Add(_doNotShowAgain);
            Button yes = new Button { Text = "Yes", Location = new Point(8, 100) };
            yes.Click += (sender, e) => { Hide(); Store(); };
            Button no = new Button { Text = "No", Location = new Point(104, 100) };
            no.Click += (sender, e) => { Hide(); OnClosed(EventArgs.Empty); };
            Controls.Add(yes);
            Controls.Add(no);
        }

        public bool AllowDeactivatedTask { get; set; }
        public bool CheckMark { get { return _doNotShowAgain.Checked; } }

        public void ActiveRapidScope(TaskInfo task, ModuleInfo module, RoutineInfo routine) { }

        public void ModPosOnSymbolUrl(Control parent, bool showWarning)
        {
            if (!showWarning)
            {
                Store();
                return;
            }
            Form owner = parent == null ? null : parent.FindForm();
            if (owner != null)
                Owner = owner;
            Show();
        }

        private void Store()
        {
            int[] index;
            VirtualController.Resolve(_url, out index);
            using (RapidArrayData data = new RapidArrayData(RapidDataInfo.CreateFromUrl(_url)))
            {
                data.Write(VirtualController.RobotPosition, RapidData.ValueType.Instance, index);
            }
            OnClosed(EventArgs.Empty);
        }
    }
}
