/*
 * Edits the declaration of a RAPID data item in a dialog: its name, scope, declaration kind, task,
 * module, routine, array rank and dimensions, plus an optional initial value. The public Init
 * wraps a RapidDataInfo in a RapidData or RapidArrayData held in _rapidData and fills the controls
 * from it. UpdateModules and UpdateRoutines rebuild the location lists from controller symbol
 * searches, detaching their own change handlers so that programmatic selection does not cascade.
 * ActionItem_Click validates the name and copies the selections onto _rapidData through
 * _declarationOk. For existing data that moves to another task or is an array, it deletes the old
 * declaration and builds a new object at the chosen place, then hands data and value to a
 * TpsCtrlRapidDataWrite dialog whose close handler records RapidDataInfo and closes this dialog
 * with OK; child editors report back through Closed handlers, and _activeControl records which one
 * is open so ITacActivation calls can be forwarded.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Summary description for TpsCtrlRapidDataEditDeclaration.
    /// </summary>
    public class TpsCtrlRapidDataEditDeclaration : GTPUMasterDialog, ITacActivation
    {
        #region DataMambers
        /// <summary>
        /// Controller program access used for symbol searches, the task list, execution state and
        /// existence checks; each constructor creates it and Dispose releases it.
        /// </summary>
        private Rapid _rapid;
        private Label _lbDataType = null;
        private Label _lbCurrTask = null;
        private Label _lbName = null;
        private TpsLabel _lbScope = null;
        private Label _lbDeclType = null;
        private Label _lbTask = null;
        private Label _lbModule = null;
        private Label _lbRoutine = null;
        private Label _lbDim = null;
        /// <summary>
        /// Menu command that opens the initial-value editor; Init enables it from
        /// _bInitialValPossible, and _onArrayDimensionChanged adds it to or removes it from the
        /// menu.
        /// </summary>
        private MenuItem _cbiDeclValue = null;
        private ComboBox _cbScope = null;
        private ComboBox _cbDeclType = null;
        private ComboBox _cbTasks = null;
        private ComboBox _cbModules = null;
        private ComboBox _cbRoutines = null;
        private ComboBox _cbDim = null;
        private Button _btAlphaPad = null;
        private Button _btSize = null;
        private TextBox _txtSize = null;
        private TextBox _txtName = null;
        /// <summary>
        /// Window that currently has the user's focus: this dialog, the value editor or the
        /// dimension editor. ITacActivation uses it to forward Activate and Deactivate, and the
        /// Closed handlers of both editors reset it to this.
        /// </summary>
        private Control _activeControl = null;
        /// <summary>
        /// Dimension editor, created on first use by _onBtSizeClick and reused afterwards.
        /// </summary>
        private TpsCtrlEditArrayDimensions _ctrlEditArraySize = null;
        /// <summary>
        /// Initial-value editor, created on first use by _OnCmdDeclValue and reused afterwards.
        /// </summary>
        private TpsCtrlRapidDataEditValue _ctrlRapidViewer = null;
        private TpsCtrlRapidDataArrayElements _ctrlRdArrayElements = null;
        protected TpsResourceManager _tpsRM = null;
        /// <summary>
        /// Data being edited. The public Init sets it, ActionItem_Click replaces it when it builds
        /// an array object or a relocated declaration, and OnClosed or Dispose releases it.
        /// </summary>
        protected RapidData _rapidData = null;
        /// <summary>
        /// Result exposed by RapidDataInfo; stays null until a write dialog closes with OK.
        /// </summary>
        protected RapidDataInfo _rdInfoAfterEdit = null;
        /// <summary>
        /// When true, the data is being declared rather than changed: scope defaults to global
        /// unless the data is persistent, the dimension controls are shown, array warnings and the
        /// existence check in Activate are skipped, and no old declaration is deleted.
        /// </summary>
        protected bool _newRadidData = false;
        /// <summary>
        /// Set by the second constructor; when true, InitialValPossible returns false, which keeps
        /// the initial-value command disabled.
        /// </summary>
        protected bool _bDisableInitialVal;
        /// <summary>
        /// Cached result of InitialValPossible for the current data, combined with the array rank
        /// in _onArrayDimensionChanged.
        /// </summary>
        private bool _bInitialValPossible = true;
        /// <summary>
        /// Search settings shared by UpdateModules and UpdateRoutines; resetSearchProperties
        /// restores the baseline before each search sets its own Types and Recursive.
        /// </summary>
        private SearchPropertiesLimited _searchProperties;
        /// <summary>
        /// Value text handed to the write dialog. It holds the declaration value read from the
        /// data, the value accepted in the editor, or, for unchanged persistents, the init value.
        /// </summary>
        private string _rapid_data_value = String.Empty;
        /// <summary>
        /// Copy of the value read in Init.
        /// </summary>
        private string _rapid_data_value_original = String.Empty;
        /// <summary>
        /// Scope items tagged 0 (global), 1 (local) and 2 (task); _declarationOk maps these tags to
        /// the Local and Shared flags, and onDeclTypeChanged removes or re-adds _ciTask.
        /// </summary>
        private ComboItem _ciGlobal;
        private ComboItem _ciTask;
        private ComboItem _ciLocal;
        /// <summary>
        /// Set once the user accepts a value in the editor, and cleared by Init. It makes later
        /// editor openings show that value and stops ActionItem_Click from substituting the
        /// persistent init value.
        /// </summary>
        private bool _declValChangedByUser = false;
        /// <summary>
        /// Task parsed from _rapidData.ParentUrl by UpdateModules, used as the search task when the
        /// task box has no consistent selection.
        /// </summary>
        private String _stPrevTask = String.Empty;

        #endregion

        /// <summary>
        /// Builds all controls. Unlike the overload that takes a flag, it also assigns fixed
        /// control names through ABBinit and sets this dialog's Name; failures go to ExceptionHelp.
        /// </summary>
        public TpsCtrlRapidDataEditDeclaration()
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                _rapid = new Rapid();
                InitializeComponent();
                _createControls();
                // Runs after _createControls because it sets Name on controls that method creates.
                ABBinit();
                _activeControl = this;
                Name = "PrgDataEdDec";
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataEditDeclaration", ex); }
        }

        /// <summary>
        /// Same construction as the default constructor, plus the flag that can rule out initial
        /// values; this overload does not call ABBinit or set Name.
        /// </summary>
        public TpsCtrlRapidDataEditDeclaration(bool bDisableInitialVal)
        {
            try
            {
                _bDisableInitialVal = bDisableInitialVal;
                _tpsRM = new TpsResourceManager();
                _rapid = new Rapid();
                InitializeComponent();
                _createControls();
                _activeControl = this;
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataEditDeclaration", ex); }
        }

        /// <summary>
        /// Null until the write dialog closes with OK; it then holds _rapidData's info, and the
        /// reference is kept after OnClosed releases _rapidData.
        /// </summary>
        public RapidDataInfo RapidDataInfo
        {
            get { return _rdInfoAfterEdit; }
        }

        /// <summary>
        /// Value types can be declared as variable, persistent or constant; any other type gets
        /// only the variable entry, and the box is disabled. Init selects the entry matching the
        /// data's SymbolType right after this call.
        /// </summary>
        private void AdjustDeclTypeComboBox(RapidDataInfo rdi)
        {
            try
            {
                _cbDeclType.Items.Clear();

                if (rdi.IsValueType)
                {
                    _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_VARIABLE"), SymbolType.Variable));
                    _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_PERSISTENT"), SymbolType.Persistent));
                    _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_CONSTANT"), SymbolType.Constant));
                    _cbDeclType.Enabled = true;
                }
                else
                {
                    _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_VARIABLE"), SymbolType.Variable));
                    _cbDeclType.Enabled = false;
                }
            }
            catch (GeneralException ex)
            {
                // If reading the type info fails, all three kinds are offered and the box is
                // enabled before the exception is passed to ExceptionHelp.
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_VARIABLE"), SymbolType.Variable));
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_PERSISTENT"), SymbolType.Persistent));
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_CONSTANT"), SymbolType.Constant));
                _cbDeclType.Enabled = true;
                ExceptionHelp.ReThrowException(this, "AdjustDeclTypeComboBox", ex);
            }
            catch (Exception ex)
            {
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_VARIABLE"), SymbolType.Variable));
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_PERSISTENT"), SymbolType.Persistent));
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_CONSTANT"), SymbolType.Constant));
                _cbDeclType.Enabled = true;
                ExceptionHelp.GenerateException(this, "AdjustDeclTypeComboBox", ex);
            }
        }

        /// <summary>
        /// Decides whether the initial-value command may be offered: false when the constructor
        /// flag disables it, otherwise whether the data's type is a value type.
        /// </summary>
        private bool InitialValPossible(RapidData rData)
        {
            bool bInitialValPoss = true;
            try
            {
                if (_bDisableInitialVal)
                    return false;

                bInitialValPoss = rData.RapidDataInfo.IsValueType;
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "InitialValPossible", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "InitialValPossible", ex); }
            return bInitialValPoss;
        }

        /// <summary>
        /// Shows the dialog, then checks two conditions set up by Init. An empty module list means
        /// UpdateModules found no module it keeps for the task, which ends in an error. An existing
        /// array triggers a confirmation before its declaration may change.
        /// </summary>
        public void ShowMe(Control newParent)
        {
            try
            {
                base.ShowMe(newParent);
                // The answer handler for this error box cancels the dialog, whatever the answer.
                if (_cbModules.Items.Count == 0)
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(onNoModulesMsgBoxAnswer),
                        _tpsRM.GetString("VIEWRDA_TXT_RDATANOWRITEABLEMDL"),
                        _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
                else if (_rapidData.RapidDataInfo.IsArray && !_newRadidData)
                {
                    // Only a Yes answer keeps the dialog open;
                    // OnChangeArrayDeclarationWarningClosed cancels on any other answer.
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(OnChangeArrayDeclarationWarningClosed),
                        _tpsRM.GetString("VIEWRDA_TXT_CHARRDECLWARN"),
                        _tpsRM.GetString("VIEWRDA_TXT_CHARRDECLWARNCAPT"),
                        MessageBoxIcon.Warning, MessageBoxButtons.YesNo);
                }
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "ShowMe", ex); }
        }

        /// <summary>
        /// Fills every control from rapidData and url in a fixed order: name, initial-value flag,
        /// type label, current value, declaration kind, scope, task, modules and routines, then
        /// array rank. It reads both the parameter and the _rapidData field; the public Init passes
        /// _rapidData itself, so they are the same object there. A null url raises
        /// ArgumentNullException before any control changes.
        /// </summary>
        protected void Init(RapidData rapidData, String url)
        {
            if (url == null)
                throw new ArgumentNullException("url", "TpsCtrlRapidDataEditDeclarationInit");
            try
            {
                // A fresh Init discards any value accepted earlier in the editor.
                _declValChangedByUser = false;
                _txtName.Text = rapidData.Name;

                String task;
                String module;
                String routine;
                // Only the task is used here; UpdateModules parses module and routine again from
                // _rapidData.ParentUrl. For example, "/ctrl/RAPID/T1/ModA/Rt1" yields task T1,
                // module ModA and routine Rt1.
                GetInternalData(url, out task, out module, out routine);
                // Computed before the rank selection at the end, because _onArrayDimensionChanged
                // reads this flag.
                _bInitialValPossible = InitialValPossible(_rapidData);
                _cbiDeclValue.Enabled = _bInitialValPossible;

                _lbDataType.Text = String.Format("{0} {1}", _tpsRM.GetString("VIEWRDA_TXT_DATATYPE"), 
                    rapidData.RapidDataInfo.DataType);

                if (_rapidData.RapidDataInfo.IsValueType)
                {
                    // Reads the value as written in the declaration. The write dialog gets this
                    // text unless the user edits it or a persistent's init value replaces it.
                    _rapid_data_value = _rapidData.Read(RapidData.ValueType.Declaration);
                }
                else
                {
                    _rapid_data_value = String.Empty; //We can't get the value of a non value data type at this point.
                }

                _rapid_data_value_original = _rapid_data_value;

                // The scope handler is detached while scope is set from the data, so this
                // programmatic choice neither enables the OK item nor recomputes the routine box;
                // it is attached again once the scope is chosen.
                _cbScope.SelectedIndexChanged -= new EventHandler(_onScope_SelectedIndexChanged);
                AdjustDeclTypeComboBox(_rapidData.RapidDataInfo);

                // Selects the entry whose SymbolType tag equals the data's; with no match, the
                // selection is left as it is. Setting the selection runs onDeclTypeChanged,
                // attached in _createControls, which adds or removes the task scope item before
                // the scope is chosen below.
                int index = 0;
                foreach (ComboItem ci in _cbDeclType.Items)
                {
                    SymbolType st = (SymbolType)ci.Tag;
                    if (st == _rapidData.SymbolType)
                    {
                        _cbDeclType.SelectedIndex = index;
                        break;
                    }
                    index++;
                }

                // New non-persistent data starts global. For persistent and variable data, shared
                // and not local gives task scope with routines disabled, local and not shared
                // gives local, and anything else gives global. Other kinds, such as constants, use
                // only the Local flag.
                if (_newRadidData && (_rapidData.SymbolType != SymbolType.Persistent))
                {
                    _cbScope.SelectedItem = _ciGlobal;
                }
                else if (_rapidData.SymbolType == SymbolType.Persistent || _rapidData.SymbolType == SymbolType.Variable)
                {
                    if (!_rapidData.Local && _rapidData.Shared)
                    {
                        _cbScope.SelectedItem = _ciTask;
                        _cbRoutines.Enabled = false;
                    }
                    else if (rapidData.Local && (!_rapidData.Shared))
                    {
                        _cbScope.SelectedItem = _ciLocal;
                    }
                    else
                    {
                        _cbScope.SelectedItem = _ciGlobal;
                    }
                }
                else
                {
                    if (!_rapidData.Local)
                        _cbScope.SelectedItem = _ciGlobal;
                    else
                        _cbScope.SelectedItem = _ciLocal;
                }
                _cbScope.SelectedIndexChanged += new EventHandler(_onScope_SelectedIndexChanged);

                // The label ends with the original task name; ActionItem_Click later compares the
                // selected task against that ending.
                _lbCurrTask.Text = String.Format("{0} {1}", _tpsRM.GetString("VIEWRDA_TXT_CURRTASK"), task);
                // The task box must be filled before UpdateModules, which searches the modules of
                // the selected task.
                InitTaskComboBox(task);
                UpdateModules();
                // New data always shows the dimension controls, so it can be declared as an array.
                bool bArray = (_rapidData.RapidDataInfo.IsArray || _newRadidData);

                _lbDim.Visible = _cbDim.Visible = _txtSize.Visible = _btSize.Visible = bArray;

                // A SelectedIndex below 1 means <None> or an empty routine list, and scope stays
                // editable then. If UpdateRoutines selected a routine, _onSelectedRoutineChanged,
                // attached before that selection, has set local scope and disabled the scope box.
                if( _cbRoutines.SelectedIndex < 1 )
                {
                    _cbScope.Enabled = true;
                }


                if (bArray)
                {
                    int i;
                    // Detached while the list is rebuilt, so clearing it does not run the handler
                    // against a missing item.
                    _cbDim.SelectedIndexChanged -= new EventHandler(_onArrayDimensionChanged);
                    _cbDim.Items.Clear();
                    _cbDim.Items.Add(new ComboItem("<" + _tpsRM.GetString("VIEWRDA_TXT_DATADECNONE") + ">",
                        new int[0]));
                    for (i = 1; i < 4; i++)
                    {
                        if (i == _rapidData.RapidDataInfo.Dimensions.Length)
                        {
                            _cbDim.Items.Add(new ComboItem(i.ToString(), _rapidData.RapidDataInfo.Dimensions));
                        }
                        else
                        {
                            _cbDim.Items.Add(new ComboItem(i.ToString(), _defaultArray(i)));
                        }
                    }
                    _cbDim.SelectedIndex = -1;
                    _cbDim.SelectedIndexChanged += new EventHandler(_onArrayDimensionChanged);
                    _cbDim.SelectedIndex = _rapidData.RapidDataInfo.Dimensions.Length;
                }
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "setSelectedIndex", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "setSelectedIndex", ex); }
        }

        /// <summary>
        /// Returns a dimension array of the given rank with every length set to 1; for example,
        /// rank 3 gives {1,1,1}. It fills the ranks the data does not have.
        /// </summary>
        private int[] _defaultArray(int dimension)
        {
            try
            {
                int[] arr = new int[dimension];
                for (int i = 0; i < dimension; i++)
                {
                    arr[i] = 1;
                }
                return arr;
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "_defaultArray", ex); }
            return null;
        }

        /// <summary>
        /// Writes the chosen declaration kind, scope flags and parent onto _rapidData, then checks
        /// the name with CheckValidName. Only if that passes does it check the type's visibility
        /// with dtScopeVsRdScopeOk. The kind, flags and parent stay on _rapidData even when it
        /// returns false; the name is assigned only when both checks pass.
        /// </summary>
        private bool _declarationOk()
        {
            //Set type and schope
            try
            {
                _rapidData.SymbolType = (SymbolType)((ComboItem)_cbDeclType.SelectedItem).Tag;
                // Scope tags are 0 for global, 1 for local and 2 for task, taken from the items
                // built in _createControls.
                int scope = (int)((ComboItem)_cbScope.SelectedItem).Tag;
                // Variables and persistents may be task-shared; tag 2 sets Shared and clears
                // Local.
                if (_rapidData.SymbolType == SymbolType.Persistent ||
                    _rapidData.SymbolType == SymbolType.Variable)
                {
                    if (scope == 2)
                    {
                        _rapidData.Local = false;
                        _rapidData.Shared = true;
                    }
                    else
                    {
                        if (scope == 0)
                        {
                            _rapidData.Local = false;
                            _rapidData.Shared = false;
                        }
                        else
                        {
                            _rapidData.Local = true;
                            _rapidData.Shared = false;
                        }
                    }
                    // Index 0 of the routine box is <None>, so the data's parent is the selected
                    // routine's URL or, failing that, the module's URL.
                    if (_cbRoutines.SelectedIndex > 0)
                    {
                        _rapidData.ParentUrl = (string)((ComboItem)_cbRoutines.SelectedItem).Tag;
                    }
                    else
                    {
                        _rapidData.ParentUrl = (string)((ComboItem)_cbModules.SelectedItem).Tag;
                    }
                    bool bOk = _rapidData.CheckValidName(_txtName.Text);
                    if (bOk)
                    {
                        bOk = dtScopeVsRdScopeOk();
                    }
                    if (bOk)
                    {
                        _rapidData.Name = _txtName.Text;
                    }
                    return bOk;
                }
                else
                {
                    // Other kinds have no task scope, because onDeclTypeChanged removes that item
                    // for them, so any nonzero tag gives local.
                    if (scope == 0)
                    {
                        _rapidData.Local = false;
                        _rapidData.Shared = false;
                    }
                    else
                    {
                        _rapidData.Local = true;
                        _rapidData.Shared = false;
                    }
                    if (_cbRoutines.SelectedIndex > 0)
                    {
                        _rapidData.ParentUrl = (string)((ComboItem)_cbRoutines.SelectedItem).Tag;
                    }
                    else
                    {
                        _rapidData.ParentUrl = (string)((ComboItem)_cbModules.SelectedItem).Tag;
                    }
                    bool bOk = _rapidData.CheckValidName(_txtName.Text);
                    if (bOk)
                    {
                        bOk = dtScopeVsRdScopeOk();
                    }
                    if (bOk)
                    {
                        _rapidData.Name = _txtName.Text;
                    }
                    return bOk;
                }

            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "_defaultArray", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "_defaultArray", ex); }
            // Reached when a catch block completes without throwing; the declaration then counts
            // as invalid.
            return false;
        }

        /// <summary>
        /// Lays out one label and one input per row on MainPanel: labels at x=57 with width 160,
        /// inputs at x=217, each row 32 high plus an 8-pixel gap. Starting from 8, the rows land at
        /// y=40 (name), 80 (scope), 120 (kind), 160 (task), 200 (module), 240 (routine) and 280
        /// (rank). The size box and its button sit to the right of the rank box.
        /// </summary>
        private void _createControls()
        {
            try
            {
                //Declaration
                int currentPos = 8;
                int dataDecNamePos = 57;
                int stdPos = 8;
                _lbDataType = new Label();
                _lbDataType.Font = TpsFont.Font10b;
                _lbDataType.Location = new Point(stdPos, stdPos);
                _lbDataType.Size = new Size(300, 24);
                MainPanel.Controls.Add(_lbDataType);

                _lbCurrTask = new Label();
                _lbCurrTask.Font = TpsFont.Font10b;
                _lbCurrTask.Location = new Point(310, stdPos);
                _lbCurrTask.Size = new Size(300, 24);
                MainPanel.Controls.Add(_lbCurrTask);

                // The header labels take 24 pixels, so the name row starts at 8+24+8 = 40.
                currentPos += 24 + stdPos;

                _lbName = new Label();
                _lbName.Font = TpsFont.Font12b;
                _lbName.Text = _tpsRM.GetString("VIEWRDA_TXT_DATADECNAME");
                _lbName.Location = new Point(dataDecNamePos, currentPos);
                _lbName.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbName);

                _txtName = new TextBox();
                _txtName.Font = TpsFont.Font13;
                // Input x is the label width plus the left margin, 160 + 57 = 217; the pad button
                // follows at 217 + 300 = 517.
                _txtName.Location = new Point(_lbName.Width + dataDecNamePos, currentPos);
                _txtName.Size = new Size(300, 32);
                MainPanel.Controls.Add(_txtName);

                _btAlphaPad = new Button();
                _btAlphaPad.Location = new Point(_lbName.Width + _txtName.Width + dataDecNamePos,
                    currentPos);
                _btAlphaPad.Size = new Size(60, 32);
                _btAlphaPad.Font = TpsFont.Font14b;
                _btAlphaPad.Text = "...";
                _btAlphaPad.Click += new EventHandler(_btAlphaPad_Click);
                MainPanel.Controls.Add(_btAlphaPad);

                currentPos += _lbName.Height + stdPos;

                _lbScope = new TpsLabel();
                _lbScope.Font = _lbName.Font;
                _lbScope.Text = _tpsRM.GetString("VIEWRDA_TXT_DATATYPEH");
                _lbScope.Location = new Point(dataDecNamePos, currentPos);
                _lbScope.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbScope);

                _cbScope = new ComboBox();
                _cbScope.Font = _txtName.Font;
                _cbScope.Location = new Point(_lbScope.Width + dataDecNamePos, currentPos);
                _cbScope.Size = new Size(360, 32);
                // The integer tags, not the item order, carry the scope meaning, so
                // onDeclTypeChanged can move the task item to the end without affecting
                // _declarationOk.
                _ciGlobal = new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_GLOBAL"), 0);
                _ciLocal = new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_LOCAL"), 1);
                _ciTask = new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_TASK"), 2);
                _cbScope.Items.Add(_ciGlobal);
                _cbScope.Items.Add(_ciLocal);
                _cbScope.Items.Add(_ciTask);
                MainPanel.Controls.Add(_cbScope);

                currentPos += _lbName.Height + stdPos;

                _lbDeclType = new Label();
                _lbDeclType.Font = _lbName.Font;
                _lbDeclType.Text = _tpsRM.GetString("VIEWRDA_TXT_DECTYPE");
                _lbDeclType.Location = new Point(dataDecNamePos, currentPos);
                _lbDeclType.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbDeclType);

                _cbDeclType = new ComboBox();
                _cbDeclType.Font = _txtName.Font;
                _cbDeclType.Location = new Point(_lbDeclType.Width + dataDecNamePos, currentPos);
                _cbDeclType.Size = new Size(360, 32);
                // Init replaces this list through AdjustDeclTypeComboBox, according to the data
                // type.
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_VARIABLE"), SymbolType.Variable));
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_PERSISTENT"), SymbolType.Persistent));
                _cbDeclType.Items.Add(new ComboItem(_tpsRM.GetString("VIEWRDA_TXT_CONSTANT"), SymbolType.Constant));
                // Attached here, so the selection Init makes runs onDeclTypeChanged.
                _cbDeclType.SelectedIndexChanged += new EventHandler(onDeclTypeChanged);
                MainPanel.Controls.Add(_cbDeclType);

                currentPos += _lbName.Height + stdPos;

                _lbTask = new Label();
                _lbTask.Font = _lbName.Font;
                _lbTask.Text = _tpsRM.GetString("VIEWRDA_TXT_PRG");
                _lbTask.Location = new Point(dataDecNamePos, currentPos);
                _lbTask.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbTask);

                _cbTasks = new ComboBox();
                _cbTasks.Font = _txtName.Font;
                _cbTasks.Location = new Point(_lbTask.Width + dataDecNamePos, currentPos);
                _cbTasks.Size = new Size(360, 32);
                _cbTasks.Sorted = true;
                MainPanel.Controls.Add(_cbTasks);

                currentPos += _lbName.Height + stdPos;

                _lbModule = new Label();
                _lbModule.Font = _lbName.Font;
                _lbModule.Text = _tpsRM.GetString("VIEWRDA_TXT_MOD");
                _lbModule.Location = new Point(dataDecNamePos, currentPos);
                _lbModule.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbModule);

                _cbModules = new ComboBox();
                _cbModules.Font = _txtName.Font;
                _cbModules.Location = new Point(_lbModule.Width + dataDecNamePos, currentPos);
                _cbModules.Size = new Size(360, 32);
                _cbModules.Sorted = true;
                MainPanel.Controls.Add(_cbModules);

                currentPos += _lbName.Height + stdPos;

                _lbRoutine = new Label();
                _lbRoutine.Font = _lbName.Font;
                _lbRoutine.Text = _tpsRM.GetString("VIEWRDA_TXT_ROUT");
                _lbRoutine.Location = new Point(dataDecNamePos, currentPos);
                _lbRoutine.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbRoutine);

                _cbRoutines = new ComboBox();
                _cbRoutines.Font = _txtName.Font;
                _cbRoutines.Location = new Point(_lbRoutine.Width + dataDecNamePos, currentPos);
                _cbRoutines.Size = new Size(360, 32);
                // The code treats index 0 of this box as the <None> entry that UpdateRoutines adds
                // first.
                _cbRoutines.Sorted = true;
                MainPanel.Controls.Add(_cbRoutines);

                currentPos += _lbName.Height + stdPos;

                _lbDim = new Label();
                _lbDim.Font = _lbName.Font;
                _lbDim.Text = _tpsRM.GetString("VIEWRDA_TXT_DIMH");
                _lbDim.Location = new Point(dataDecNamePos, currentPos);
                _lbDim.Size = new Size(160, 32);
                MainPanel.Controls.Add(_lbDim);

                _cbDim = new ComboBox();
                _cbDim.Font = _txtName.Font;
                _cbDim.Location = new Point(_lbDim.Width + dataDecNamePos, currentPos);
                _cbDim.Size = new Size(140, 32);
                MainPanel.Controls.Add(_cbDim);

                currentPos += 34 + stdPos;

                _txtSize = new TextBox();
                _txtSize.Font = TpsFont.Font13;
                // The size box sits 8 pixels right of the rank box, at x = 217 + 140 + 8 = 365,
                // and its button at 365 + 152 = 517, aligned with the name pad button.
                _txtSize.Location = new Point(_cbDim.Right + stdPos, _cbDim.Top);
                _txtSize.Size = new Size(152, 32);
                MainPanel.Controls.Add(_txtSize);

                _btSize = new Button();
                _btSize.Location = new Point(_txtSize.Right, _txtSize.Top);
                _btSize.Size = new Size(60, 32);
                _btSize.Font = _btAlphaPad.Font;
                _btSize.Text = "...";
                _btSize.Click += new EventHandler(_onBtSizeClick);
                MainPanel.Controls.Add(_btSize);


                //MainMenus
                Menu = new MainMenu();

                // Initial-value command; Init and _onArrayDimensionChanged decide whether it is
                // enabled and whether it stays in the menu.
                _cbiDeclValue = new MenuItem(_tpsRM.GetString("VIEWRDA_TXT_CMDINITVAL"));
                _cbiDeclValue.Click += new EventHandler(_OnCmdDeclValue);
                Menu.MenuItems.Add(_cbiDeclValue);



                // Enables the master dialog's OK and cancel commands.
                ActionItemEnabled = true;
                CancelItemEnabled = true;
                Text = _tpsRM.GetString("VIEWRDA_TXT_DATADECL");
                base.Icon = this._tpsRM.GetImage("tpu-rapidData16.png");
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "_createControls", ex); }
        }

        /// <summary>
        /// Splits a RAPID URL from the first occurrence of "RAPID": the segments after it are task,
        /// module and routine. "/ctrl/RAPID/T1/ModA" gives T1, ModA and an empty routine, and a URL
        /// without "RAPID" leaves all three empty. The outputs are set before the try, so they hold
        /// empty strings even when parsing fails, for example on a null url.
        /// </summary>
        private void GetInternalData(String url, out String taskName, out String moduleName, out String routineName)
        {
            taskName = moduleName = routineName = String.Empty;
            try
            {
                int idx = url.IndexOf("RAPID");
                if (idx != -1)
                {
                    // Cutting at "RAPID" makes segment 0 "RAPID" itself, so indexes 1 to 3 are the
                    // wanted parts whatever prefix came before.
                    url = url.Substring(idx);
                    String[] dir = url.Split('/');
                    if (dir.Length > 1)
                        taskName = dir[1];
                    if (dir.Length > 2)
                        moduleName = dir[2];
                    if (dir.Length > 3)
                        routineName = dir[3];
                }
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "GetInternalData", ex); }
        }

        /// <summary>
        /// Rebuilds the routine list for moduleUrl: a &lt;None&gt; entry with an empty tag at index
        /// 0, then each function, procedure and trap found directly in the module, tagged with its
        /// URL. The change handler is detached during the rebuild and attached before
        /// setSelectedIndex, so preselecting routineName runs _onSelectedRoutineChanged; an empty
        /// or unknown name leaves &lt;None&gt; selected.
        /// </summary>
        private void UpdateRoutines(String moduleUrl, String routineName)
        {
            try
            {
                _cbRoutines.SelectedIndexChanged -= new EventHandler(_onSelectedRoutineChanged);
                _cbRoutines.Items.Clear();
                _cbRoutines.Items.Add(new ComboItem("<" + _tpsRM.GetString("VIEWRDA_TXT_NONE") + ">",
                    String.Empty));
                _cbRoutines.SelectedIndex = 0;
                resetSearchProperties();
                _searchProperties.Types = SymbolType.Function | SymbolType.Procedure | SymbolType.Trap;

                // resetSearchProperties turns Recursive on, so this override must come after it;
                // only symbols directly inside the module are listed.
                _searchProperties.Recursive = false;
                RobSymbolDynamic[] robSyms = _rapid.SearchSymbolsAndGetProperties(_searchProperties,
                    String.Empty, String.Empty, moduleUrl);
                foreach (RobSymbolDynamic robSym in robSyms)
                {
                    _cbRoutines.Items.Add(new ComboItem(robSym.Name, robSym.Url));
                }
                _cbRoutines.SelectedIndexChanged += new EventHandler(_onSelectedRoutineChanged);
                setSelectedIndex(routineName, _cbRoutines);
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "UpdateRoutines", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "UpdateRoutines", ex); }
        }

         /// <summary>
         /// Checks that the data type stays visible from the data's new parent. It passes for a
         /// type declared directly under RAPID or under the task's #SYS, for atomic types, for
         /// records whose Prop1 is 0 and for aliases whose Prop2 is 0. Otherwise the type and the
         /// data must share task and module. Only the first entry of the definition's DataType
         /// array is examined.
         /// </summary>
         private bool dtScopeVsRdScopeOk()
        {
            try
            {
                RapidDataDefinition dataTypeDef = _rapidData.GetDataTypeDefinition();
                DataTypeInfo[] arr = dataTypeDef.DataType;
                // The type's own URL, for example "RAPID/T1/ModA/mytype", which GetInternalData
                // splits into task T1 and module ModA.
                String dtParUrl = arr[0].Url;
                String rdparUrl = _rapidData.ParentUrl;
                String dtTask;
                String dtModule;
                String dtRoutine;
                GetInternalData(dtParUrl, out dtTask, out dtModule, out dtRoutine);

                //Dont check for global dt/rd
                String globalDtUrl = $"RAPID/{arr[0].Name}";
                // With task T1 and type mytype, the two accepted forms are "RAPID/mytype" and
                // "RAPID/T1/#SYS/mytype"; the comparison is exact string equality.
                String sysGlobalDtUrl = $"RAPID/{dtTask}/#SYS/{arr[0].Name}";
                if (globalDtUrl == arr[0].Url || sysGlobalDtUrl == arr[0].Url)
                    return true;

                // Looks up the type's own symbol; the Prop checks below read its properties.
                RobSymbolDynamic dtScope = _rapid.GetRobSymbolDynamic(dtParUrl);

                if (dtScope.Type == SymbolType.Atomic)
                    return true;
                if (dtScope.Type == SymbolType.Record && (int)dtScope.Prop1 == 0)
                    return true;
                if (dtScope.Type == SymbolType.Alias && (int)dtScope.Prop2 == 0)
                    return true;

                String rdTask;
                String rdModule;
                String rdRoutine;
                // The data's parent may be a routine, but only task and module are compared:
                // "T1/ModA" against "T1/ModB" fails, while a routine inside ModA passes.
                GetInternalData(rdparUrl, out rdTask, out rdModule, out rdRoutine);
                //Check if module is the same
                return (String.Format("{0}/{1}", dtTask, dtModule) == String.Format("{0}/{1}", rdTask, rdModule));
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "dtScopeVsRdScopeOk", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "dtScopeVsRdScopeOk", ex); }
            // Reached when a catch block completes without throwing; the type then counts as not
            // visible.
            return false;
        }

        /// <summary>
        /// Lists every controller task, tagged with its TaskInfo, and selects currentTask by name
        /// or else the first sorted entry. The handler is attached after the selection, so filling
        /// the box does not run UpdateModules; Init calls UpdateModules itself next.
        /// </summary>
        private void InitTaskComboBox(String currentTask)
        {
            try
            {
                _cbTasks.Items.Clear();
                foreach (TaskInfo ti in _rapid.Tasks)
                {
                    _cbTasks.Items.Add(new ComboItem(ti.Name, ti));
                }
                setSelectedIndex(currentTask, _cbTasks);
                _cbTasks.SelectedIndexChanged += new EventHandler(_cbTasks_SelectedIndexChanged);
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "InitTaskComboBox", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "InitTaskComboBox", ex); }
        }

        /// <summary>
        /// Rebuilds the module list for the selected task and preselects the module and routine
        /// named in _rapidData.ParentUrl, falling back to the first sorted module and &lt;None&gt;.
        /// Read-only, view-only, encoded and no-view modules are left out. With ParentUrl
        /// "/ctrl/RAPID/T1/ModA/Rt1" and T1 selected, it searches ControllerUrl + "/RAPID/T1",
        /// selects ModA, and lists the routines under ".../T1/ModA" with Rt1 selected.
        /// </summary>
        private void UpdateModules()
        {
            try
            {
                String module;
                String routine;
                // The preselection comes from ParentUrl, not from the previous combo state. After
                // a refresh from Activate or a task change, module and routine return to those of
                // ParentUrl when the chosen task has them.
                GetInternalData(_rapidData.ParentUrl, out _stPrevTask, out module, out routine);

                // Detached so that selecting the module here does not run
                // _cbModules_SelectedIndexChanged, which would rebuild the routines without a
                // preselected routine; UpdateRoutines is called directly instead.
                _cbModules.SelectedIndexChanged -= new EventHandler(_cbModules_SelectedIndexChanged);
                System.Text.StringBuilder parentURL = new System.Text.StringBuilder(DclBase.ControllerUrl);
                parentURL.Append("/RAPID/");
                // Uses the selected task's text only when the selection matches the item at
                // SelectedIndex; otherwise it uses the task parsed from ParentUrl.
                if (this._cbTasks.SelectedItem != null && this._cbTasks.Items[this._cbTasks.SelectedIndex] == this._cbTasks.SelectedItem) {
                    parentURL.Append(this._cbTasks.SelectedItem.ToString());
                } else {
                    parentURL.Append(_stPrevTask);
                }
                _cbModules.Items.Clear();
                resetSearchProperties();
                _searchProperties.Types = SymbolType.Module;
                _searchProperties.Recursive = false;
                RobSymbolDynamic[] robSymbols = _rapid.SearchSymbolsAndGetProperties(_searchProperties,
                    String.Empty, String.Empty, parentURL.ToString());
                foreach (RobSymbolDynamic robSymbol in robSymbols)
                {
                    ModuleInfo moduleInfo = new ModuleInfo(robSymbol);
                    if (moduleInfo.IsReadOnly || moduleInfo.IsViewOnly ||
                        moduleInfo.IsEncoded || moduleInfo.IsNoView)
                        continue;
                    _cbModules.Items.Add(new ComboItem(robSymbol.Name, robSymbol.Url));
                }
                // With no module there is nothing to select and no routine to list; ShowMe then
                // reports that no writeable module exists.
                if (_cbModules.Items.Count > 0)
                {
                    // A module name missing from the new task's list leaves the first module
                    // selected.
                    setSelectedIndex(module, _cbModules);
                    parentURL.Append("/");
                    // This indexes by SelectedIndex, so it relies on setSelectedIndex having selected
                    // index 0 or a match.
                    parentURL.Append(((ComboItem)_cbModules.Items[_cbModules.SelectedIndex]).Text);
                    UpdateRoutines(parentURL.ToString(), routine);
                }
                _cbModules.SelectedIndexChanged += new EventHandler(_cbModules_SelectedIndexChanged);
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "UpdateModules", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "UpdateModules", ex); }
        }

        #region SearchProperties
        /// <summary>
        /// Restores a fixed baseline for every option the searches use: Unicode name matching, zero
        /// source position and stack frame, recursive search, built-in and installed symbols, both
        /// visibilities, and output of name, URL, type and properties. Callers then set Types and,
        /// where needed, Recursive; the results' Name and Url fill the combo items.
        /// </summary>
        private void resetSearchProperties()
        {
            try
            {
                _searchProperties.Method = SymbolSearchMethod.UnicodeValue;
                _searchProperties.Line = 0;
                _searchProperties.Column = 0;
                _searchProperties.StackFrame = 0;
                _searchProperties.Recursive = true;
                _searchProperties.OnlyUsed = false;
                _searchProperties.AliasEqualToBase = false;
                _searchProperties.EqualInReferenceContext = true;
                _searchProperties.ReadOnly = true;
                _searchProperties.ReadWrite = true;
                _searchProperties.LoopVariable = false;
                _searchProperties.Builtin = true;
                _searchProperties.Installed = true;
                _searchProperties.LocalVisibility = true;
                _searchProperties.GlobalVisibility = true;
                _searchProperties.Output = SymbolSearchOutput.Name | SymbolSearchOutput.Url |
                    SymbolSearchOutput.Type | SymbolSearchOutput.Properties;
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "resetSearchProperties", ex); }
        }
        #endregion

        /// <summary>
        /// Selects index 0, then the first item whose Text equals Name exactly (case-sensitive);
        /// with no match, index 0 stays selected. Both assignments can raise the box's change event
        /// if a handler is attached at the time.
        /// </summary>
        private void setSelectedIndex(String Name, ComboBox cb)
        {
            try
            {
                int index = 0;
                cb.SelectedIndex = index;
                foreach (ComboItem ci in cb.Items)
                {
                    if (ci.Text == Name)
                    {
                        cb.SelectedIndex = index;
                        break;
                    }
                    index++;
                }
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "setSelectedIndex", ex); }
        }

        #region CloseMeMethods
        /// <summary>
        /// Disposes each control, the Rapid object, the data and any child editors, nulling each
        /// released field. _rapidData may already be null from OnClosed, and the IsDisposed check
        /// skips a second call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_lbDataType != null)
                            _lbDataType.Dispose();
                        _lbDataType = null;

                        if (_lbCurrTask != null)
                            _lbCurrTask.Dispose();
                        _lbCurrTask = null;

                        if (_lbName != null)
                            _lbName.Dispose();
                        _lbName = null;

                        if (_txtName != null)
                            _txtName.Dispose();
                        _txtName = null;

                        if (_btAlphaPad != null)
                            _btAlphaPad.Dispose();
                        _btAlphaPad = null;

                        if (_lbScope != null)
                            _lbScope.Dispose();
                        _lbScope = null;

                        if (_cbScope != null)
                            _cbScope.Dispose();
                        _cbScope = null;

                        if (_lbDeclType != null)
                            _lbDeclType.Dispose();
                        _lbDeclType = null;

                        if (_cbDeclType != null)
                            _cbDeclType.Dispose();
                        _cbDeclType = null;

                        if (_lbTask != null)
                            _lbTask.Dispose();
                        _lbTask = null;

                        if (_cbTasks != null)
                            _cbTasks.Dispose();
                        _cbTasks = null;

                        if (_lbModule != null)
                            _lbModule.Dispose();
                        _lbModule = null;

                        if (_cbModules != null)
                            _cbModules.Dispose();
                        _cbModules = null;

                        if (_lbRoutine != null)
                            _lbRoutine.Dispose();
                        _lbRoutine = null;

                        if (_cbRoutines != null)
                            _cbRoutines.Dispose();
                        _cbRoutines = null;

                        if (_lbDim != null)
                            _lbDim.Dispose();
                        _lbDim = null;

                        if (_cbDim != null)
                            _cbDim.Dispose();
                        _cbDim = null;

                        if (_txtSize != null)
                            _txtSize.Dispose();
                        _txtSize = null;

                        if (_btSize != null)
                            _btSize.Dispose();
                        _btSize = null;

                        if (_rapid != null)
                            _rapid.Dispose();
                        _rapid = null;

                        if (_rapidData != null)
                            _rapidData.Dispose();
                        _rapidData = null;

                        if (_ctrlEditArraySize != null)
                            _ctrlEditArraySize.Dispose();
                        _ctrlEditArraySize = null;

                        if (_ctrlRapidViewer != null)
                            _ctrlRapidViewer.Dispose();
                        _ctrlRapidViewer = null;

                        if (_ctrlRdArrayElements != null)
                            _ctrlRdArrayElements.Dispose();
                        _ctrlRdArrayElements = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "Dispose", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "Dispose", ex); }
        }

        /// <summary>
        /// Releases the edited data as soon as the dialog closes and clears the field, so the later
        /// Dispose finds nothing to dispose again.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                if (_rapidData != null)
                    _rapidData.Dispose();
                _rapidData = null;

                base.OnClosed(e);
            }
            catch (Exception ex) { ExceptionHelp.ReThrowException(this, "OnClosed", ex); }
        }


        #endregion

        #region OpenMethods
        /// <summary>
        /// Public entry point. It wraps the info in a RapidArrayData when it describes an array,
        /// otherwise in a RapidData, stores it in _rapidData and fills the controls using its
        /// ParentUrl. ShowMe relies on the module list and _rapidData set up here. A null ParentUrl
        /// makes the inner Init throw ArgumentNullException, which lands in this method's catch.
        /// </summary>
        public void Init(RapidDataInfo rapidDataInfo)
        {
            try
            {
                if (rapidDataInfo.IsArray)
                {
                    _rapidData = new RapidArrayData(rapidDataInfo);
                }
                else
                {
                    _rapidData = new RapidData(rapidDataInfo);
                }
                Init(_rapidData, _rapidData.ParentUrl);
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "Init", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "Init", ex); }
        }

        /// <summary>
        /// Closes the dialog as cancelled unless the user answered Yes to changing an existing
        /// array's declaration.
        /// </summary>
        private void OnChangeArrayDeclarationWarningClosed(Object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult != DialogResult.Yes)
                {
                    CancelItem_Click(this, EventArgs.Empty);
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "OnChangeArrayDeclarationWarningClosed", ex); }
        }
        #endregion

        /// <summary>
        /// Empty; the controls are built by _createControls.
        /// </summary>
        private void InitializeComponent()
        {
        }


        #region DRAVEVIOMethods
        /// <summary>
        /// Assigns fixed Name values to the controls; only the default constructor calls it.
        /// </summary>
        private void ABBinit()
        {
            _btAlphaPad.Name = "PrgDataEdDecAPadBtn";
            _btSize.Name = "PrgDataEdDecSizeBtn";
            _cbDeclType.Name = "PrgDataEdDecDecTypeCbox";
            _cbDim.Name = "PrgDataEdDecDim";
            _cbModules.Name = "PrgDataEdDecModBtn";
            _cbRoutines.Name = "PrgDataEdDecRtnBtn";
            _cbScope.Name = "PrgDataEdDecScpBtn";
        }
        #endregion
        #region ITacActivation Members
        /// <summary>
        /// On reactivation, existing data is looked up again by its complete URL. An Unknown symbol
        /// type means it no longer exists, and an error box then closes the dialog. Otherwise the
        /// module and routine lists are rebuilt, and an open value editor is activated too. New
        /// data has nothing to look up, so only the lists are rebuilt.
        /// </summary>
        void ITacActivation.Activate()
        {
            try
            {
                if (!_newRadidData)
                {
                    RapidDataInfo currentInfo = RapidDataInfo.CreateFromUrl(_rapidData.RapidDataInfo.CompleteUrl);
                    if (currentInfo.SymbolType == SymbolType.Unknown)//Not existing
                    {
                        GTPUMessageBox.Show(_activeControl, new MessageBoxEventHandler(_onDataNoLongerExistAnswer),
                            string.Format(_tpsRM.GetString("VIEWRDA_TXT_DELBYOTHERCL"), _rapidData.Name),
                            _tpsRM.GetString("VIEWRDA_TXT_DATADEL"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    else
                    {
                        UpdateModules();

                        if (!_activeControl.Equals(this))
                        {
                            if (_activeControl.Equals(_ctrlRapidViewer))
                            {
                                ((ITacActivation)_ctrlRapidViewer).Activate();
                            }
                        }
                    }
                }
                else
                {
                    UpdateModules();
                }
            }
            catch (GeneralException ex) { ExceptionHelp.ReThrowException(this, "Activate", ex); }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "Activate", ex); }
        }




        /// <summary>
        /// Passes deactivation to the open value editor, or closes an open dimension editor; when
        /// this dialog is active there is nothing to do.
        /// </summary>
        void ITacActivation.Deactivate()
        {
            if (!_activeControl.Equals(this))
            {
                if (_activeControl.Equals(_ctrlRapidViewer))
                {
                    ((ITacActivation)_ctrlRapidViewer).Deactivate();
                }
                else if (_activeControl.Equals(this._ctrlEditArraySize)) {
                    this._ctrlEditArraySize.CloseMe();
                }
            }
        }
        #endregion

        /// <summary>
        /// Any answer to the no-module error cancels the dialog.
        /// </summary>
        private void onNoModulesMsgBoxAnswer(Object sender, MessageBoxEventArgs e)		
        {
            try
            {
                CancelItem_Click(this, EventArgs.Empty);
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "onNoModulesMsgBoxAnswer", ex); }
        }


        /// <summary>
        /// Offers task scope only for the persistent and variable kinds by removing the task item
        /// and adding it back for those two, so it ends up last in the list. Persistents also move
        /// the routine to index 0, &lt;None&gt;. If the removal left no scope selected, global at
        /// index 0 is chosen; for example, a variable with task scope switched to constant ends up
        /// global.
        /// </summary>
        private void onDeclTypeChanged(object sender, EventArgs e)
        {
            try
            {
                _cbScope.Items.Remove(_ciTask);
                // Kinds are recognised by comparing the display text with the resource strings,
                // not by the SymbolType tag.
                if ((_cbDeclType.SelectedItem).ToString() == _tpsRM.GetString("VIEWRDA_TXT_PERSISTENT")
                    || (_cbDeclType.SelectedItem).ToString() == _tpsRM.GetString("VIEWRDA_TXT_VARIABLE"))
                {
                    _cbScope.Items.Add(_ciTask);
                    if ((_cbDeclType.SelectedItem).ToString() == _tpsRM.GetString("VIEWRDA_TXT_PERSISTENT"))
                    {
                        _cbRoutines.SelectedIndex = 0;
                    }
                }

                setCBRoutinesEnabled();

                if (_cbScope.SelectedIndex == -1)
                {
                    _cbScope.SelectedIndex = 0;
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "onDeclTypeChanged", ex); }
        }

        /// <summary>
        /// Routines can be chosen only for non-persistent kinds outside task scope. If the state
        /// cannot be read, for example with no kind selected, the box is disabled and the failure
        /// is only traced.
        /// </summary>
        private void setCBRoutinesEnabled()
        {
            try
            {
                _cbRoutines.Enabled = ((_cbDeclType.SelectedItem).ToString() !=
                                        _tpsRM.GetString("VIEWRDA_TXT_PERSISTENT")) &&
                                        !(_cbScope.SelectedItem == _ciTask);
            }
            catch (Exception ex)
            {
                if (_cbRoutines != null)
                {
                    _cbRoutines.Enabled = false;
                }

                ExceptionHelp.TraceHandledSystemExceptions(this, "setCBRoutinesEnabled", ex, " Failed to determine if Routines should be enabled. Set to disabled by default! ");
            }
        }

        /// <summary>
        /// Closes an open value editor, then this dialog with OK even though nothing was written,
        /// so RapidDataInfo stays null.
        /// </summary>
        private void _onDataNoLongerExistAnswer(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (_activeControl.Equals(_ctrlRapidViewer))
                {
                    _ctrlRapidViewer.CloseMe();
                }
                DialogResult = DialogResult.OK;
                CloseMe();
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_onDataNoLongerExistAnswer", ex); }
        }

        /// <summary>
        /// A user scope change re-evaluates whether routines may be chosen and enables the OK item.
        /// </summary>
        private void _onScope_SelectedIndexChanged(object sender, EventArgs e)
        {
            setCBRoutinesEnabled();
            ActionItem.Enabled = true;
        }

        /// <summary>
        /// A chosen routine sets the scope to local and locks the scope box. Back at &lt;None&gt;,
        /// the scope is reset to global and unlocked, even if it was local or task before. A
        /// missing scope selection is first filled with global.
        /// </summary>
        private void _onSelectedRoutineChanged(object sender, EventArgs e)
        {
            try
            {
                ActionItem.Enabled = true;
                if (_cbScope.SelectedIndex == -1)
                {
                    _cbScope.SelectedIndex = 0;
                }
                if (_cbRoutines.SelectedIndex > 0)
                {
                    _cbScope.SelectedItem = _ciLocal;
                    _cbScope.Enabled = false;                    
                }
                else
                {
                    _cbScope.SelectedItem = _ciGlobal;
                    _cbScope.Enabled = true;
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_onSelectedRoutineChanged", ex); }
        }

        /// <summary>
        /// Reports whether a symbol exists by looking it up; a GeneralException from the lookup
        /// means it does not. Other exceptions go to ExceptionHelp, and if that returns, the method
        /// reports true.
        /// </summary>
        private bool RapidObjectExist(String url)
        {
            try
            {
                _rapid.GetRobSymbolDynamic(url);
            }
            catch (GeneralException)
            {
                return false;
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "RapidObjectExist", ex); }
            return true;
        }

        /// <summary>
        /// 
        /// Handles index changed in task selection box: Clear modul and routine selection box, and
        /// fill with new data according to the task selected
        /// 
        /// </summary>
        /// <param name="sender">Requester of message</param>
        /// <param name="e">Arguments</param>
        private void _cbTasks_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any location change enables OK; UpdateModules then preselects the module and
                // routine named in ParentUrl when the new task has them.
                ActionItem.Enabled = true;
                UpdateModules();
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_cbTasks_SelectedIndexChanged", ex); }
        }
        /// <summary>
        /// Handles index changed  modul selection box: Clear routine selection box, and
        /// fill with new data according to the modul selected
        /// </summary>
        /// <param name="sender">Requester of message</param>
        /// <param name="e">Arguments</param>
        private void _cbModules_SelectedIndexChanged(object sender, EventArgs e)   
        {
            try
            {
                ActionItem.Enabled = true;
                // Checks that the module still exists before listing its routines, which start at
                // <None>; if it is gone, the answer to the error box cancels the dialog.
                String moduleUrl = (String)((ComboItem)_cbModules.SelectedItem).Tag;
                if (RapidObjectExist(moduleUrl))
                {
                    UpdateRoutines(moduleUrl, "");
                }
                else
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(onUnexpectedErrorAnswer),
                        _tpsRM.GetString("COMMON_TXT_UNEXPECTEDTITLE"),
                        _tpsRM.GetString("VIEWRDA_TXT_ADDDATADEC"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_cbModules_SelectedIndexChanged", ex); }
        }

        /// <summary>
        /// Cancels the dialog whatever the answer to an unexpected-error box.
        /// </summary>
        private void onUnexpectedErrorAnswer(Object sender, MessageBoxEventArgs e)		
        {
            try
            {
                CancelItem_Click(null, null);
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "onUnexpectedErrorAnswer", ex); }
        }

        /// <summary>
        /// Opens the dimension editor, created once and reused, with the dimensions stored in the
        /// selected rank item, the current name and the data type. Recording it in _activeControl
        /// lets Deactivate close it.
        /// </summary>
        private void _onBtSizeClick(object sender, EventArgs e)
        {
            try
            {
                if (_ctrlEditArraySize == null)
                {
                    _ctrlEditArraySize = new TpsCtrlEditArrayDimensions();
                    _ctrlEditArraySize.Closed += new EventHandler(_onTpsCtrlEditArrayDimensions_Closed);
                }
                _ctrlEditArraySize.Dimensions = (int[])((ComboItem)_cbDim.SelectedItem).Tag;
                _ctrlEditArraySize.DataName = _txtName.Text;
                _ctrlEditArraySize.DataType = _rapidData.RapidDataInfo.DataType;
                _ctrlEditArraySize.ShowMe(this);
                _activeControl = _ctrlEditArraySize;
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_onBtSizeClick", ex); }
        }

        /// <summary>
        /// On OK, the edited lengths replace the selected rank item's tag, so they are kept if the
        /// user switches rank and back, and ActionItem_Click builds the array from them. For
        /// example, editing rank 2 to {3,4} stores {3,4} under item "2". Any result returns focus
        /// tracking to this dialog.
        /// </summary>
        private void _onTpsCtrlEditArrayDimensions_Closed(object sender, EventArgs e)
        {
            try
            {
                if (_ctrlEditArraySize.DialogResult == DialogResult.OK)
                {
                    ((ComboItem)_cbDim.SelectedItem).Tag = _ctrlEditArraySize.Dimensions;
                    _txtSize.Text = TpsCtrlRapidDataArrayElements.GetString(_ctrlEditArraySize.Dimensions);
                }
                _activeControl = this;
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_onTpsCtrlEditArrayDimensions_Closed", ex); }
        }

        /// <summary>
        /// The dimension warning has only an OK button; any result other than OK cancels the
        /// dialog.
        /// </summary>
        private void OnChangeArrayDimensionWarningClosed(Object sender, MessageBoxEventArgs e)		
        {
            try
            {
                if (e.DialogResult != DialogResult.OK)
                {
                    CancelItem_Click(this, EventArgs.Empty);
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "OnChangeArrayDimensionWarningClosed", ex); }
        }

        private void _onArrayDimensionChanged(object sender, EventArgs e)
        {
            try
            {
                if (_rapidData.RapidDataInfo.IsArray && !_newRadidData && _cbDim.SelectedIndex == 0)
                {
                    // After this switch the index is nonzero, so the rest of the method treats the
                    // data as an array.
                    _cbDim.SelectedIndex = _rapidData.RapidDataInfo.Dimensions.Length;
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(OnChangeArrayDimensionWarningClosed),
                        _tpsRM.GetString("VIEWRDA_TXT_CHARRDECLDIMENSIONWARN"),
                        _tpsRM.GetString("VIEWRDA_TXT_CHARRDECLWARNCAPT"),
                        MessageBoxIcon.Warning, MessageBoxButtons.OK);
                }

                bool bEnable = (!(_cbDim.SelectedIndex == 0));

                _txtSize.Enabled = bEnable;
                _btSize.Enabled = bEnable;
                _cbiDeclValue.Enabled = !bEnable && _bInitialValPossible;

                // The menu item is added or removed, not just disabled, and only when its presence
                // differs from its enabled state, so it is never listed twice.
                if (_cbiDeclValue.Enabled && !Menu.MenuItems.Contains(this._cbiDeclValue))
                {
                    this.Menu.MenuItems.Add(this._cbiDeclValue);
                }
                else if (!_cbiDeclValue.Enabled && this.Menu.MenuItems.Contains(this._cbiDeclValue))
                {
                    this.Menu.MenuItems.Remove(this._cbiDeclValue);
                }
                
                _txtSize.Text = TpsCtrlRapidDataArrayElements.GetString((int[])((ComboItem)_cbDim.SelectedItem).Tag);
                
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_onArrayDimensionChanged", ex); }
        }

        /// <summary>
        /// Dataname must have been trimmed prior to this call
        /// </summary>
        /// <param name="parentMsg">Name of name holder</param>
        /// <param name="dataName">dataname</param>
        /// <returns>True if OK, else False</returns>
        public Boolean IsValidName(Control parentMsg, String dataName)
        {
            try
            {
                // Trims again, so untrimmed input is checked in its trimmed form as well.
                dataName = dataName.Trim();

                // Checks syntax first and reserved words second; each failure shows its own error
                // box owned by parentMsg and returns false.
                if (Rapid.IsValidIdentifier(dataName) != ValidIdentifierResult.Ok)
                {
                    GTPUMessageBox.Show(parentMsg, null, String.Format(_tpsRM.GetString("VIEWRDA_TXT_ERRROUTDATAID"), dataName),
                        _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return false;
                }

                if (Rapid.IsReservedWord(dataName))
                {
                    GTPUMessageBox.Show(parentMsg, null, String.Format(_tpsRM.GetString("VIEWRDA_TXT_RESERVEDWORD"), dataName),
                        _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return false;
                }
            }
            catch (Exception ex) { ExceptionHelp.GenerateException(this, "IsValidName", ex); }
            return true;
        }

        /// <summary>
        /// Opens a new keyboard pad seeded with the current name. Its Closing handler validates the
        /// name, and its Closed handler copies the result and disposes the pad.
        /// </summary>
        private void _btAlphaPad_Click(object sender, EventArgs e)
        {
            try
            {
                AlphaPad apad = new AlphaPad();
                apad.Closing += new System.ComponentModel.CancelEventHandler(_OnAlphapad_Closing);
                apad.Closed += new EventHandler(_OnAlphapad_Closed);
                apad.SelectedText = _txtName.Text;
                apad.ShowMe(this);
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_btAlphaPad_Click", ex); }
        }

        /// <summary>
        /// Cancelling the close on an invalid name keeps the pad open with its text for correction,
        /// and the error box is shown over the pad. Results other than OK close without a check.
        /// </summary>
        private void _OnAlphapad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                AlphaPad apad = (AlphaPad)sender;

                if (apad.DialogResult == DialogResult.OK)
                {
                    e.Cancel = !IsValidName(apad, apad.SelectedText.Trim());
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_OnAlphapad_Closing", ex); }
        }

        /// <summary>
        /// Only an OK result changes the name and enables the OK item; the pad is disposed here
        /// because each click creates a new one.
        /// </summary>
        private void _OnAlphapad_Closed(object sender, EventArgs e)
        {
            try
            {
                AlphaPad apad = sender as AlphaPad;

                if (apad.DialogResult == DialogResult.OK)
                {
                    _txtName.Text = apad.SelectedText.Trim();
                    ActionItem.Enabled = true;
                }
                apad.Dispose();
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_OnAlphapad_Closed", ex); }
        }

        /// <summary>
        /// Opens the initial-value editor, created once and reused. Until the user has accepted a
        /// value, it is seeded from the data and the current name alone; afterwards the accepted
        /// text is passed, so the editor shows it. The editor is shown on Parent rather than on
        /// this dialog.
        /// </summary>
        private void _OnCmdDeclValue(object sender, EventArgs e)
        {
            try
            {
                if (_ctrlRapidViewer == null)
                {
                    _ctrlRapidViewer = new TpsCtrlRapidDataEditValue();
                    _ctrlRapidViewer.Closed += new EventHandler(RapidViewer_Closed);

                }

                if (!_declValChangedByUser)
                {
                    _ctrlRapidViewer.InitDeclEx(_rapidData, _txtName.Text, _newRadidData);
                }
                else
                {
                    _ctrlRapidViewer.InitDeclEx(_rapidData, _txtName.Text, _newRadidData, _rapid_data_value);
                }

                _ctrlRapidViewer.ShowMe(Parent);
                _activeControl = _ctrlRapidViewer;
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "_OnCmdDeclValue", ex); }
        }

        /// <summary>
        /// Only OK stores the editor's new value and marks it as user-set; either way, focus
        /// tracking returns to this dialog.
        /// </summary>
        private void RapidViewer_Closed(object sender, EventArgs e)
        {
            TpsCtrlRapidDataEditValue viewer = (TpsCtrlRapidDataEditValue)sender;
            if (viewer.DialogResult == DialogResult.OK)
            {
                _rapid_data_value = ((ITpsCtrlRapidDataEditValueInternal)viewer).NewValue;
                _declValChangedByUser = true;
            }

            _activeControl = this;
        }
        /// <summary>
        /// Synchronizes the persistent data of the module when the program is running
        /// </summary>
        /// <param name="parentURL">task +module URL</param>
        private void SyncPers(String parentURL)
        {
            String task;
            String module;
            String routine;
            // Only task and module are used, so a routine URL syncs its module:
            // "/ctrl/RAPID/T1/ModA/Rt1" leads to ControllerUrl + "/RAPID/T1/ModA".
            GetInternalData(parentURL, out task, out module, out routine);

            if (null != task && null != module)
            {
                // Acts only while execution is running and the module reports a SyncPersStatus of
                // false. It then requests RapidPrgm mastership, syncs the module, and releases
                // mastership in finally only if it was obtained; errors inside this part are
                // handled here.
                ExecutionStatus execStatus = _rapid.Execution;
                if (execStatus == ExecutionStatus.Running) //Check if running
                {
                    try
                    {
                        String url = String.Format("{0}/RAPID/{1}/{2}", DclBase.ControllerUrl,
                            task, module);
                        using (Module rapidModule = new Module(ModuleInfo.CreateFromUrl(url)))
                        {
                            if (!rapidModule.SyncPersStatus)
                            {
                                using (Controller controller = new Controller())
                                {
                                    bool bMaster = false;
                                    try
                                    {
                                        controller.RequestMaster(MastershipResource.RapidPrgm);
                                        bMaster = true;
                                        rapidModule.SyncPers();
                                    }
                                    finally
                                    {
                                        if (bMaster)
                                        {
                                            controller.ReleaseMaster(MastershipResource.RapidPrgm);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (GeneralException ex) { ExceptionHelp.HandleException(this, "SyncPers", ex); }
                    catch (System.SystemException ex) { ExceptionHelp.HandleException(this, "SyncPers", ex); }
                }
            }
        }


        /// <summary>
        /// A write that ends with OK captures the data's info for RapidDataInfo. For an existing
        /// wobjdata, it also sends the WORKOBJECT_DECL_CHANGED message to JOGGING_SETTINGS through
        /// TafReflector, then closes this dialog with OK. Any other result leaves this dialog open
        /// for further changes.
        /// </summary>
        private void Write_Close(Object sender, EventArgs e)
        {
            try
            {
                if (((TpsCtrlRapidDataWrite)sender).DialogResult == DialogResult.OK)
                {
                    _rdInfoAfterEdit = _rapidData.RapidDataInfo;
                    if (_rapidData.RapidDataInfo.DataType == "wobjdata" && !_newRadidData) {
                        DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflectionMessage msg = new DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflectionMessage("JOGGING_SETTINGS", "WORKOBJECT_DECL_CHANGED", Parent);
                        DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflector.SendTafReflectorMessage(msg);
                    }
                    DialogResult = DialogResult.OK;
                    CloseMe();
                }
            }
            catch (Exception ex) { ExceptionHelp.HandleException(this, "Write_Close", ex); }
        }

        /// <summary>
        /// Applies the edit in order. It validates the name, turns new data into an array object if
        /// a rank was chosen, copies the selections onto the data and syncs persistents of the
        /// target module. For existing data that moves task or is an array, it deletes the old
        /// declaration and builds a new object at the chosen place. The data and value then go to a
        /// TpsCtrlRapidDataWrite dialog, which performs the write, and Write_Close finishes.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (!IsValidName(this, _txtName.Text.Trim()))
                    return;

                // New data that got a rank but is still a plain RapidData is rebuilt as
                // RapidArrayData with the selected dimensions, keeping its type and parent, and
                // its value text is read again from the new object.
                if ((_newRadidData) && ((_cbDim.SelectedIndex != 0) && !(_rapidData is RapidArrayData)))
                {
                    String type = _rapidData.RapidDataInfo.DataType;
                    String parentURL = _rapidData.ParentUrl;
                    _rapidData.Dispose();
                    _rapidData = new RapidArrayData(type, parentURL, (int[])((ComboItem)_cbDim.SelectedItem).Tag);
                    _rapidData.ParentUrl = parentURL;
                    if (_rapidData.RapidDataInfo.IsValueType)
                    {
                        _rapid_data_value = _rapidData.Read(RapidData.ValueType.Declaration);
                    }
                    else
                    {
                        _rapid_data_value = String.Empty; //We can't get the value of a non value data type at this point.
                    }
                }

                if (_declarationOk())
                {
                    // Syncs persistents of the target module, taken from the parent that
                    // _declarationOk has just set.
                    SyncPers(_rapidData.ParentUrl);

                    // The label ends with the original task from Init, so this is true when the
                    // data stays in its task; for example, a label ending in "T1" with T1
                    // selected. Scalar data staying in its task is written without rebuilding.
                    if (_lbCurrTask.Text.EndsWith(_cbTasks.SelectedItem.ToString()) && !(_rapidData is RapidArrayData))
                    {
                        // We don't need to delete RD

                    }
                    else //Delete old RD
                    {
                        if (!_newRadidData)//IF new RD we shouldn't delete
                        {
                            RapidData oldRapidData = null;
                            bool oldDeleted = false;
                            try
                            {
                                String oldParentUrl = "";

                                if (_rapidData is RapidArrayData)
                                {
                                    oldRapidData = new RapidArrayData(_rapidData.RapidDataInfo);
                                }
                                else
                                {
                                    oldRapidData = new RapidData(_rapidData.RapidDataInfo);
                                }
                                // The copy's parent is set to the module from its RapidDataInfo
                                // before deletion, and that module is synced right after.
                                oldRapidData.ParentUrl = oldRapidData.RapidDataInfo.ModuleUrl;
                                oldParentUrl = oldRapidData.ParentUrl;
                                // From here on the old declaration is gone, which the catch below
                                // checks through oldDeleted.
                                oldRapidData.Delete(true);
                                oldDeleted = true;
                                SyncPers(oldParentUrl);

                                // The replacement starts from the data type only and takes the
                                // scope flags, name and kind that _declarationOk put on
                                // _rapidData.
                                RapidData rd;
                                if (_rapidData is RapidArrayData)
                                {
                                    // An array is placed at the selected routine, or at the module
                                    // when <None> is chosen, with the dimensions from the selected
                                    // rank item.
                                    rd = new RapidArrayData(_rapidData.RapidDataInfo.DataType,
                                        String.Format("{0}/{1}", DclBase.ControllerUrl, (this._cbRoutines.SelectedIndex > 0 ? (String)((ComboItem)_cbRoutines.SelectedItem).Tag : (String)((ComboItem)_cbModules.SelectedItem).Tag)),
                                        (int[])((ComboItem)_cbDim.SelectedItem).Tag);
                                    rd.ParentUrl = this._cbRoutines.SelectedIndex > 0 ? (String)((ComboItem)_cbRoutines.SelectedItem).Tag : (String)((ComboItem)_cbModules.SelectedItem).Tag;
                                }
                                else
                                {
                                    rd = new RapidData(_rapidData.RapidDataInfo.DataType, _rapidData.ParentUrl);
                                    rd.ParentUrl = _rapidData.ParentUrl;
                                }
                                rd.Local = _rapidData.Local;
                                rd.Name = _rapidData.Name;
                                rd.Shared = _rapidData.Shared;
                                rd.SymbolType = _rapidData.SymbolType;
                                _rapidData.Dispose();
                                _rapidData = rd;
                                // The new array object supplies a fresh declaration value;
                                // non-value types again get empty text.
                                if (_rapidData is RapidArrayData)
                                {
                                    if (_rapidData.RapidDataInfo.IsValueType)
                                    {
                                        _rapid_data_value = _rapidData.Read(RapidData.ValueType.Declaration);
                                    }
                                    else
                                    {
                                        _rapid_data_value = String.Empty;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionHelp.HandleException(this, "ActionItem_Click", ex, " Could not delete old RapidData! ");
                                // The old declaration was not deleted, so nothing is written.
                                if (!oldDeleted)
                                    return;
                            }
                            finally
                            {
                                // The temporary copy is disposed whether the deletion succeeded or
                                // not.
                                if (oldRapidData != null)
                                    oldRapidData.Dispose();
                                oldRapidData = null;
                            }
                        }
                    }

                    //Check if initial value should be written when its a declaration
                    RapidData.ValueType valueType = RapidData.ValueType.Declaration;
                    // For existing scalar persistents whose value the user has not edited, the
                    // init value replaces the declaration value as the text to write; the write
                    // type stays Declaration.
                    if (_rapidData.SymbolType == SymbolType.Persistent && !_declValChangedByUser && 
                        !_newRadidData && !(_rapidData is RapidArrayData))
                    {
                        if (_rapidData.RapidDataInfo.IsValueType)
                        {
                            _rapid_data_value = _rapidData.Read(RapidData.ValueType.Init);
                        }
                        else
                        {
                            _rapid_data_value = String.Empty;
                        }
                    }

                    // The write dialog receives the data, the value text and the Declaration type;
                    // Write_Close reacts to its result.
                    TpsCtrlRapidDataWrite dataWrite = new TpsCtrlRapidDataWrite(_rapidData, _rapid_data_value, valueType);
                    dataWrite.Closed += new EventHandler(Write_Close);
                    dataWrite.ShowMe(this);
                }
                else
                {
                    // Failed declaration checks only report the problem; the dialog stays open for
                    // correction.
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("VIEWRDA_TXT_DATADECINVAL"),
                        _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
                        MessageBoxIcon.Error, MessageBoxButtons.OK);
                }
            }
            catch
            {
                // Any unexpected exception shows the same error, and the answer to it cancels the
                // dialog.
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(onUnexpectedErrorAnswer), _tpsRM.GetString("VIEWRDA_TXT_DATADECINVAL"),
                    _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
                    MessageBoxIcon.Error, MessageBoxButtons.OK);
            }
        }
        #region ComboItem
        /// <summary>
        /// Pairs display text with an arbitrary tag for the combo boxes. ToString supplies the text
        /// shown, and setSelectedIndex matches on Text. Callers read the Tag as a SymbolType, scope
        /// number, URL string, TaskInfo or dimension array, depending on the box.
        /// </summary>
        internal class ComboItem : IComparable
        {
            #region Members
            private object _tag;
            private String _text;
            #endregion
            #region ComboItem
            public ComboItem(String text)
            {
                _text = text;
            }
            #endregion
            #region ComboItem
            public ComboItem(String text, object tag)
            {
                _tag = tag;
                _text = text;
            }
            #endregion
            #region Text
            public String Text
            {
                get { return this._text; }
                set { _text = value; }
            }
            #endregion
            #region Tag
            public object Tag
            {
                get { return this._tag; }
                set { _tag = value; }
            }
            #endregion
            #region ToString
            public override String ToString()
            {
                return _text;
            }
            #endregion
            #region IComparable Members

            /// <summary>
            /// Orders items by Text using the culture-sensitive String.CompareTo; anything that is
            /// not a ComboItem raises ArgumentException.
            /// </summary>
            int IComparable.CompareTo(Object o)
            {
                if (o is ComboItem)
                {
                    ComboItem ci = (ComboItem)o;
                    return _text.CompareTo(ci.Text);
                }
                else
                {
                    throw new ArgumentException("Object isn't of type ScopeInfo");
                }
            }
            #endregion
        }
        #endregion
    }
}
