/*
 * Shows every element of a RAPID array as a row with two columns, index and value, and reports the
 * row the user picks through SelectedArrayItem and its change event. Init or InitDecl chooses
 * whether instance or declared values are read. _init then walks every index combination with
 * _getNext and reads each value through RapidArrayData. For robtarget or jointtarget data in a
 * writable module, a modify-position menu item is added and a row must be activated twice before
 * it is selected. The modify-position dialog gets an indexed url, and its Closed handler re-reads
 * the row's value.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// This structure is used to deliver the information about witch array item that has been selected.
    /// </summary>
    public struct RapidDataArrayElementInfo
    {
        /// <summary>
        /// The array's data info, passed unchanged to the selection receiver so it can address the
        /// same symbol.
        /// </summary>
        private RapidDataInfo _rdInfo;
        /// <summary>
        /// One-based index per dimension, for example {2,3} for row 2, column 3 of a
        /// two-dimensional array.
        /// </summary>
        private int[] _element;
        /// <summary>
        /// Constuctor.
        /// </summary>
        /// <param name="dataInfo">The Rapid Data Info of the Array.</param>
        /// <param name="elementIndex">The index of the array element.</param>
        internal RapidDataArrayElementInfo(RapidDataInfo dataInfo, int[] elementIndex)
        {
            _rdInfo = dataInfo;
            // A private copy is needed because _init passes the same index array that _getNext
            // keeps changing in place. Storing the reference would make every row's Tag end up
            // holding the last index.
            _element = new int[elementIndex.Length];
            try
            {
                elementIndex.CopyTo(_element, 0);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException("RapidDataArrayElementInfo", "RapidDataArrayElementInfo", exc);
            }
        }
        /// <summary>
        /// Returns the Rapid Datainfo of the Array.
        /// </summary>
        public RapidDataInfo RapidDataInfo
        {
            get { return _rdInfo; }
        }
        /// <summary>
        /// Returns the selected array element.
        /// </summary>
        public int[] Element
        {
            get { return _element; }
        }
    }
    /// <summary>
    /// This is an Array RAPID Data view control. It is possible to choose a specific array element to modify.
    /// </summary>
    public class TpsCtrlRapidDataArrayElements : GTPUMasterDialog_Input1, ITpsCtrlRapidDataEditValueInternal, ITacActivation
    {
        private TpsResourceManager _tpsRM;
        private ListView _listView;
        private MenuItem _miModPos;
        private bool _doubleClickEnabled;
        private RapidDataInfo _rdInfo;
        private RapidDataArrayElementInfo _selArrayItem;
        private RapidData.ValueType _valueType;
        private string _lastClickedItem = string.Empty;
        private bool _displayModPosWarning = true;
		private string _newValue = string.Empty;
        /// <summary>
        /// Constructor.
        /// </summary>
        public TpsCtrlRapidDataArrayElements()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                // The order matters: _createCtrlsAndAdjustDerived creates _listView, and ABBinit
                // then sets its Name, which would fail on a null list.
                InitializeComponent();
                _createCtrlsAndAdjustDerived();
                ABBinit();
                this.Name = "PrgDataArrEle";	//	needed for taf testing						
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataArrayElements", exc);
            }
        }
        /// <summary>
        /// An event is fired when SelectedArrayItem property is changed.
        /// </summary>
        public event EventHandler SelectedArrayItemChanged;
        /// <summary>
        /// The index of the SelectedArrayItem. Is also the current array element.
        /// </summary>
        public RapidDataArrayElementInfo SelectedArrayItem
        {
            get
            {
                return _selArrayItem;
            }
            set
            {
                try
                {
                    // The value is stored before the event is raised, so handlers that read
                    // SelectedArrayItem see the new element.
                    _selArrayItem = value;
                    // Raised on every assignment, including when the same element is assigned
                    // again.
                    if (SelectedArrayItemChanged != null)
                    {
                        SelectedArrayItemChanged(this, new EventArgs());
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "set_SelectedArrayItem", exc);
                }
            }
        }

		string ITpsCtrlRapidDataEditValueInternal.NewValue
		{
			get
			{
				return _newValue;
			}
		}

        /// <summary>
        /// Updates the SelectedArrayItem's value cell.
        /// </summary>
        /// <param name="newElementValue">The new value of shown array element.</param>
        public void UpdateSelectedElement(string newElementValue)
        {
            try
            {
                // Writes the second column, which is the value, of the currently selected row.
                // With no selected row the null access is caught and passed to
                // ExceptionHelp.GenerateException.
                _listView.SelectedItem.SubItems[1].Text = newElementValue;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "UpdateSelectedElement", exc);
            }
        }
        /// <summary>
        /// Initiates the control with the providen RapidDataInfo object.
        /// </summary>
        /// <param name="rInfo">A RapidDataInfo object.</param>
        public void Init(RapidDataInfo rInfo)
        {
            try
            {
                // Instance makes each later data.Read return the current value of the element,
                // unlike InitDecl, which reads declared values.
                _valueType = RapidData.ValueType.Instance;
                _init(rInfo);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Init", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }
        void ITpsCtrlRapidDataEditValueInternal.InitDecl(RapidDataInfo rInfo, string displayName)
        {
            try
            {
                // Declared makes data.Read return the declaration value. This mode is only
                // reachable through the internal interface.
                _valueType = RapidData.ValueType.Declared;
                _init(rInfo);
                // Set after _init because _init sets Text to the data type; this overrides it with
                // the caller's display name.
                this.Text = displayName;
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "InitDecl", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "InitDecl", ex);
            }
        }
        /// <summary>
        /// Builds the symbol url with the element index in braces, used to address a single element
        /// for modify position. For example "x" with {2,3} gives "x{2,3}".
        /// </summary>
        private string _createIndexedUrl(string symbolUrl, int[] element)
        {
            StringBuilder indexedString = new StringBuilder();
            try
            {
                indexedString.Append(symbolUrl);
                indexedString.Append("{");
                foreach (int index in element)
                {
                    indexedString.Append(index.ToString());
                    indexedString.Append(",");
                }
                // Drops the comma added after the last index.
                indexedString.Remove((indexedString.Length - 1), 1);
                indexedString.Append("}");
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "_createIndexedUrl", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_createIndexedUrl", ex);
            }
            return indexedString.ToString();
        }
        /// <summary>
        /// Decides whether modify position is offered and whether rows need a second activation to
        /// be selected. This is done only for robtarget or jointtarget data declared in a module
        /// that is neither read-only nor view-only.
        /// </summary>
        private void _setupSpecialCmdBarItems(RapidDataInfo rdi)
        {
            try
            {
                // An empty module url or one containing "#SYS" takes the else branch, so no module
                // lookup is done and modify position is removed.
                if (rdi.ModuleUrl != string.Empty && rdi.ModuleUrl.IndexOf("#SYS")<0)
                {
                    using (Rapid rapid = new Rapid())
                    {
                        ModuleInfo module = new ModuleInfo(rapid.GetRobSymbolDynamic(rdi.ModuleUrl));
                        if (rdi.DataType == "robtarget" || rdi.DataType == "jointtarget")
                        {
                            if (!module.IsReadOnly && !module.IsViewOnly)
                            {
                                if (!Menu.MenuItems.Contains(_miModPos))
                                {
                                    Menu.MenuItems.Add(_miModPos);
                                }
                                // The item starts disabled and is enabled only after a row is
                                // activated once in _onListView_ItemActivate.
                                _miModPos.Enabled = false;
                                _doubleClickEnabled = true;
                                // The early return keeps the removal below from undoing the menu
                                // item just added.
                                return;
                            }
                        }
                        if (Menu.MenuItems.Contains(_miModPos))
                        {
                            Menu.MenuItems.Remove(_miModPos);
                        }
                        _doubleClickEnabled = false;
                    }
                }
                else
                {
                    if (Menu.MenuItems.Contains(_miModPos))
                    {
                        Menu.MenuItems.Remove(_miModPos);
                    }
                    _doubleClickEnabled = false;
                }

            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "_setupSpecialCmdBarItems", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_setupSpecialCmdBarItems", ex);
            }
        }
        /// <summary>
        /// Fills the list from scratch each time, so it also serves as the refresh path from
        /// Activate.
        /// </summary>
        private void _init(RapidDataInfo rInfo)
        {
            try
            {
                _rdInfo = rInfo;
                this.Text = rInfo.DataType;
                // Cleared so a remembered row from an earlier load cannot count as the first of
                // the two activations.
                _lastClickedItem = string.Empty;

                _setupSpecialCmdBarItems(_rdInfo);

                _listView.SuspendLayout();
                _listView.Items.Clear();

                int[] dimArr = _rdInfo.Dimensions;
                int[] index = new int[dimArr.Length];
                // The -1 marks the start, so the first _getNext call sets every index to 1 instead
                // of incrementing.
                index[0] = -1;
                string value = string.Empty;
                using (RapidArrayData data = new RapidArrayData(_rdInfo))
                {
                    // _getNext changes index in place and returns null once the last element has
                    // been produced.
                    while (_getNext(ref index, dimArr) != null)
                    {
                        ListViewItem item = new ListViewItem(GetString(index));
                        // Elements that are not value types cannot be shown as text, so their
                        // value cell shows "N/A".
                        if (data.RapidDataInfo.IsValueType)
                        {
                            try
                            {
                                value = data.Read(_valueType, index);
                                item.SubItems.Add(value);
                            }
                            catch (GeneralException exc)
                            {
                                // A failed read of one element is traced and shown as "N/A", so
                                // the remaining rows still load.
                                item.SubItems.Add("N/A");
                                ExceptionHelp.TraceHandledSystemExceptions(this, "_init", exc, " Could not read array data from: " + data.RapidDataInfo.Url + " ");
                            }
                        }
                        else
                        {
                            item.SubItems.Add("N/A");
                        }
                        item.Tag = new RapidDataArrayElementInfo(_rdInfo, index);
                        _listView.Items.Add(item);
                    }
                }
                // The header shows the name with the sizes, for example "reg{3,2}" for a 3 by 2
                // array.
                LabelItem.Text = _rdInfo.Name + GetString(dimArr);
                // Layout was suspended while rows were added so the list is laid out once, here.
                _listView.ResumeLayout();
                _listView.Invalidate();
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "_init", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_init", ex);
            }
        }
        /// <summary>
        /// Formats an index or dimension array in braces, for example {1,2} gives "{1,2}". An empty
        /// array returns an empty string.
        /// </summary>
        internal static string GetString(int[] index)
        {
            try
            {
                if (index.Length > 0)
                {
                    StringBuilder wholeString = new StringBuilder("{");
                    for (int i = 0; i < index.Length - 1; i++)
                    {
                        wholeString.Append(index[i].ToString());
                        wholeString.Append(",");
                    }
                    wholeString.Append(index[index.Length - 1].ToString());
                    wholeString.Append("}");
                    return wholeString.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException("TpsCtrlRapidData/TpsCtrlRapidDataArrayElements.cs", "GetString", ex);
            }
            return string.Empty;
        }
        /// <summary>
        /// Plain sum of the entries, used by _getNext only to detect the last element.
        /// </summary>
        private int _checkSum(int[] array)
        {
            int sum = 0;
            try
            {
                for (int i = 0; i < array.Length; i++)
                {
                    sum += array[i];
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "_checkSum", exc);
            }
            return sum;
        }
        /// <summary>
        /// Advances index to the next element in row-major order, with the last dimension changing
        /// fastest. It returns a non-null object while there is an element and null when the walk
        /// is done or an exception occurred. For dimensions {2,3} it yields
        /// {1,1},{1,2},{1,3},{2,1},{2,2},{2,3}.
        /// </summary>
        private object _getNext(ref int[] index, int[] Dim)
        {
            try
            {
                // Each index[i] stays at most Dim[i], so the sums are equal only at the last
                // element, where every index equals its size. For {2,3}, {2,3} sums to 5 and ends
                // the walk. The start value {-1,0} sums to -1 and passes.
                if (_checkSum(index) >= _checkSum(Dim))
                {
                    return null;
                }
                if (index[0] == -1)
                {
                    for (int i = 0; i < index.Length; i++)
                    {
                        index[i] = 1;
                    }
                }
                else
                {
                    for (int i = index.Length - 1; i >= 0; i--)
                    {
                        // Increments the rightmost index that is below its size. Indexes to its
                        // right that were already at their size have been reset to 1, which
                        // carries like an odometer, for example {1,3} becomes {2,1}.
                        if (index[i] < Dim[i])
                        {
                            index[i]++;
                            return new object();
                        }
                        else
                        {
                            index[i] = 1;
                        }
                    }
                }
                return new object();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "_getNext", exc);
            }
            return null;
        }
        #region ITacActivation Members

        void ITacActivation.Activate()
        {
            try
            {
                // Re-reads the symbol from its complete url, because the array may have been
                // deleted while this view was inactive.
                RapidDataInfo rdInfo = RapidDataInfo.CreateFromUrl(_rdInfo.CompleteUrl);
                // SymbolType.None means the symbol is gone. The user is told, and the answer
                // handler closes the view.
                if (rdInfo.SymbolType == SymbolType.None)
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(_onDataNoLongerExistAnswer),
                        string.Format(_tpsRM.GetString("VIEWRDA_TXT_DELBYOTHERCL"), _rdInfo.Name),
                        _tpsRM.GetString("VIEWRDA_TXT_DATADEL"),
                        MessageBoxIcon.Information, MessageBoxButtons.OK);
                }
                else
                {
                    // Otherwise the list is reloaded so values changed elsewhere are shown.
                    _init(_rdInfo);
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Activate", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Activate", ex);
            }
        }

        void ITacActivation.Deactivate()
        {
        }

        #endregion
        private void _onDataNoLongerExistAnswer(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Cancel tells the opener that no element was selected before the dialog closes.
                this.DialogResult = DialogResult.Cancel;
                CloseMe();
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onDataNoLongerExistAnswer", exc);
            }
        }
        /// <summary>
        /// When _doubleClickEnabled is off, one activation selects the row. When it is on, the
        /// first activation only enables modify position and remembers the row text, and a second
        /// activation of the same row selects it. Activating a different row just remembers that
        /// row.
        /// </summary>
        private void _onListView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                ListViewItem item = _listView.SelectedItem;
                if (item != null)
                {
                    if (_doubleClickEnabled)
                    {
                        // The empty check prevents a match before any row has been remembered.
                        if (_lastClickedItem != string.Empty && _lastClickedItem == item.Text)
                        {
                            SelectedArrayItem = (RapidDataArrayElementInfo)item.Tag;
                        }
                        else
                        {
                            if (this.Menu.MenuItems.Contains(_miModPos))
                            {
                                _miModPos.Enabled = true;
                            }
                            _lastClickedItem = item.Text;
                        }
                    }
                    else
                    {
                        SelectedArrayItem = (RapidDataArrayElementInfo)item.Tag;
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onListView_ItemActivate", exc);
            }
        }
        private void _onModPos_Click(object sender, EventArgs e)
        {
            TpsCtrlModPos modPos = null;
            try
            {
                // The type check guards against a row whose Tag is not an element info; in that
                // case only a trace line is written.
                if (_listView.SelectedItem.Tag is RapidDataArrayElementInfo)
                {
                    RapidDataArrayElementInfo info = (RapidDataArrayElementInfo)_listView.SelectedItem.Tag;
                    modPos = new TpsCtrlModPos(_createIndexedUrl(info.RapidDataInfo.Url, info.Element));
                    // Task, module and routine urls of the array are stored without the controller
                    // prefix, so it is added before each CreateFromUrl.
                    modPos.ActiveRapidScope(
                        TaskInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + info.RapidDataInfo.TaskUrl),
                        ModuleInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + info.RapidDataInfo.ModuleUrl),
                        RoutineInfo.CreateFromUrl(DclBase.ControllerUrl + "/" + info.RapidDataInfo.RoutineUrl));
                    modPos.AllowDeactivatedTask = true;
                    // The closed handler refreshes the row's value and disposes the dialog, so the
                    // dialog outlives this method.
                    modPos.Closed += new EventHandler(_onModPosDlg_Closed);
                    modPos.ModPosOnSymbolUrl(this, _displayModPosWarning);
                }
                else
                {
                    NetTrace.Write("Could not modify position. Tag is not RapidDataArrayElementInfo\n");
                }
            }
            catch (Exception exc)
            {
                // On failure the dialog is disposed here because the Closed handler may never run.
                if (modPos != null) modPos.Dispose();
                modPos = null;
                ExceptionHelp.HandleException(this, "_onModPos_Click", exc);
            }
        }
        /// <summary>
        /// Re-reads the selected element after the dialog closes, because modify position may have
        /// changed the stored position. "N/A" is shown if the element is not a value type or the
        /// read fails.
        /// </summary>
        private void _onModPosDlg_Closed(object sender, EventArgs e)
        {
            TpsCtrlModPos modPos = null;
            try
            {
                modPos = sender as TpsCtrlModPos;
                using (RapidArrayData data = new RapidArrayData(_rdInfo))
                {
                    string value = "N/A";
                    if (data.RapidDataInfo.IsValueType)
                    {
                        try
                        {
                            value = data.Read(_valueType, ((RapidDataArrayElementInfo)_listView.SelectedItem.Tag).Element);
                        }
                        catch (GeneralException exc)
                        {
                            ExceptionHelp.TraceHandledSystemExceptions(this, "_onModPosDlg_Closed", exc, " Could not read array data from: " + data.RapidDataInfo.Url + " ");
                        }
                    }
                    UpdateSelectedElement(value);
                }
                // A ticked check mark in the dialog turns off the warning for later
                // modify-position calls from this view.
                _displayModPosWarning = !modPos.CheckMark;
                modPos.Dispose();
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_onModPosDlg_Closed", exc);
            }
            finally
            {
                if (modPos != null) modPos.Dispose();
                modPos = null;
            }
        }        
        /// <summary>
        /// Builds the list and menu in code: a list as wide as MainPanel and 225 high, with an
        /// index column and a value column.
        /// </summary>
        private void _createCtrlsAndAdjustDerived()
        {
            try
            {
                _listView = new ListView();
                _miModPos = new MenuItem();
                _listView.Size = new Size(MainPanel.Width, 225);
                _listView.ForeColor = Color.Green;
                _listView.View = System.Windows.Forms.View.Details;
                _listView.Scrollable = true;
                _listView.ShowNumberOfItems = true;
                _listView.ShowSelection = true;
                _listView.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
                ColumnHeader column = new ColumnHeader();
                column.Width = 200;
                column.Text = _tpsRM.GetString("VIEWRDA_TXT_RDAARRELEMTCLMN1");
                _listView.Columns.Add(column);
                column = new ColumnHeader();
                // The value column takes the width left after the 200-wide index column, so a
                // 640-wide list gives it 440.
                column.Width = _listView.Width - _listView.Columns[0].Width;
                column.Text = _tpsRM.GetString("VIEWRDA_TXT_RDAARRELEMTCLMN2");
                _listView.Columns.Add(column);
                _listView.ItemActivate += new EventHandler(_onListView_ItemActivate);
                MainPanel.Controls.Add(_listView);
                this.ActionItemEnabled = true;
                this.ActionItem.Text = _tpsRM.GetString("COMMON_TXT_CLOSE");
                // The menu starts empty; _setupSpecialCmdBarItems adds or removes the
                // modify-position item per array.
                this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
                _miModPos.Text = _tpsRM.GetString("VIEWRCO_TXT_CMDMODPOS");
                _miModPos.Click += new EventHandler(_onModPos_Click);
                this.Icon = _tpsRM.GetImage("tpu-rapidData16.png");
                LabelDescription.Text = string.Empty;
                LabelItem.Text = string.Empty;
                LabelItemType.Text = _tpsRM.GetString("VIEWRDA_TXT_RDAARRELEMITEMNAME");
                LabelAction.Text = _tpsRM.GetString("VIEWRDA_TXT_RDAARRELEMINSTRUC");
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_createCtrlsAndAdjustDerived", exc);
            }
        }
        /// <summary>
        /// Release any resources.
        /// </summary>
        /// <param name="disposing">Indicate if the resources should be totally released.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed check makes a second Dispose call do nothing.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_listView != null) _listView.Dispose();
                        _listView = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exc);
            }
        }
        #region dravevio code

        private void InitializeComponent()
        {
        }
        private void ABBinit()
        {
            // 
            // _listView
            // 
            this._listView.Name = "PrgDataArrEleLV";
        }
		#endregion
	}
}
