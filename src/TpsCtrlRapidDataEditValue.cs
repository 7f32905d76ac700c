/*
 * Shows one RAPID data value as an indented list of rows and lets the user edit its numeric,
 * string and bool parts, then validates and either writes the value to the controller or hands it
 * back as a string. One of the init methods (Initialize, Init, InitDecl, InitDeclEx) creates
 * _rData. _DisplayRapidDataValue then reads and parses the value, and _GatherRapidData flattens
 * the parsed definition tree into list rows whose Tag is the definition node they edit. Activating
 * a row sets _mode through _setMode, and _UpdateGui then opens the numeric pad, the alpha pad or
 * the TRUE/FALSE items; the pad close handlers write into the row's definition and return to
 * NormalMode. ActionItem_Click validates the root row against its module, then writes persistent
 * data under mastership, stores session data in _newValue, or for inline data only stores the
 * string. _mode, _active_listitem, _rData and the optional process-adaption handle _procAdaptBase
 * are shared by all of these steps.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;	
using DRAVEVIO.Robotics.Dcl;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using TextBox = System.Windows.Forms.TextBox;


namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Editor dialog for a single RAPID value; it must be initialized through Initialize, Init,
	/// InitDecl or InitDeclEx before ShowMe, because the GUI update methods dereference _rData and
	/// _active_listitem.
	/// </summary>
	public class TpsCtrlRapidDataEditValue : GTPUMasterDialog_Input1, ITpsCtrlRapidDataEditValueInternal, ITacActivation
	{
		/// <summary>
		/// Builds the fixed parts of the dialog: resources, the optional process-adaption helper,
		/// the labels, the command bar, the list view and the hidden numeric pad. No data is loaded
		/// here.
		/// </summary>
		public TpsCtrlRapidDataEditValue()
		{
			try
			{
				_tpsRM    = new TpsResourceManager();                
				// If the helper cannot be created, _procAdapHlp stays null. Every later
				// process-adaption step is then skipped: the extra unit column, unit conversion
				// and row filtering.
				try
				{
					_procAdapHlp = new ProcessAdaptionsHelper();			
				}
				catch
				{
					_procAdapHlp = null;
				}
				Icon = _tpsRM.GetImage("tpu-rapidData16.png");
				Text = _tpsRM.GetString("VIEWRDA_TXT_DATATITLE");	
				LabelDescription.Text = "";            
				LabelItemType.Text    = _tpsRM.GetString("VIEWRDA_TXT_DATAITEM");
				LabelAction.Text      = _tpsRM.GetString("VIEWRDA_TXT_DATAACTION");			
				// The numeric-pad textbox is a child of the form, not of MainPanel, so this offset
				// is later added to a row's Bounds.Top to place the textbox over that row.
				_lvYOffset = MainPanel.Top - Top;					
				_dclController			= new Controller();			
				// _initCmdBar reads _bInlineRapidData, which is still false here, so the third
				// menu item is always created as Undo. Initialize blanks it again later.
				_initCmdBar();
				_initListview();
				_initNumPad();
				Name = "PrgDataEdVal";
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"TpsCtrlRapidDataEditValue",e);
			}
		}

		/// <summary>
		/// Holds the root value string set by ActionItem_Click for persistent or inline data. It
		/// stays empty in session mode and whenever validation fails.
		/// </summary>
		public string NewValueAsString
		{
			get
			{
				return _writtenValue;
            }
        }
        /// <summary>
        /// Set only when ActionItem_Click validates a session value successfully, in the Basic
        /// format of RapidDataDefinition; otherwise it is an empty string.
        /// </summary>
        String ITpsCtrlRapidDataEditValueInternal.NewValue
        {
            get
            {
                return _newValue;
            }
        }
        /// <summary>
        /// Element indexes for array data. They must be assigned before Init for an array, because
        /// reads, writes and the displayed name suffix all use _indexes.
        /// </summary>
        public int[] Indexes
        {
            get
            {
                return _indexes;
            }
            set
            {
                _indexes = value;
            }
        }

		/// <param name="rapidDataValue">Cannot be null</param>
		/// <param name="dataType">Cannot be null</param>
		/// <param name="name">Cannot be null</param>
		public void Initialize(string rapidDataValue, string dataType, string name)
		{
			// Builds the editor from a literal value string and a type name instead of a
			// controller variable. Null checks run before any GUI state changes, so a null
			// argument leaves the dialog untouched.
			if ( rapidDataValue == null )
			{
				throw new ArgumentNullException("rapidDataValue","Initialize");
			}
            if ( dataType == null )
            {
                throw new ArgumentNullException("dataType", "Initialize");
            }
            if ( name == null )
            {
                throw new ArgumentNullException("name", "Initialize");
            }
            try
            {
                LabelItem.Text = name; 
				// Inline mode makes ActionItem_Click skip validation and writing and only copy the
				// root string into _writtenValue.
				_bInlineRapidData = true;
				// There is no stored variable to reload, so the Undo item created by the
				// constructor is blanked and disabled.
				Menu.MenuItems[2].Text		= string.Empty;
				Menu.MenuItems[2].Enabled   = false;

				// Initialize may be called repeatedly on the same dialog; the previous RapidData
				// is disposed before it is replaced.
				if (_rData != null)
				{
					_rData.Dispose();
				}

				_rData = new RapidData(dataType);
				RapidDataDefinition rdd = _rData.GetDataTypeDefinition();
				_listview.Items.Clear();

				_listview.SuspendLayout();
				ArrayList items = new ArrayList();			
				// A value string that does not match the type makes FillFromString throw, which
				// ends up in the generic handler and leaves the list empty.
				rdd.FillFromString(rapidDataValue);
				
				// Must be set before _GatherRapidData, because each leaf row's Enabled state is
				// computed from _dataWritable.
				_dataWritable = true;
				_GatherRapidData(rdd, ref items, 0);
				foreach (ListViewItem item in items)
				{
					_listview.Items.Add(item);
				}
				// The first row is always the root value; it becomes the row that edits are
				// applied to.
				_active_listitem = _listview.Items[0];
				_listview.ResumeLayout();
				_listview.Invalidate();
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"Initialize", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Initialize", e);
			}
		}
            
		/// <summary>
		/// Convenience overload that opens the editor for the first row right away
		/// (editActiveAtStartup = true).
		/// </summary>
		public void Init(RapidDataInfo rInfo)
		{
			try
			{
				Init(rInfo,true);				
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"Init", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Init", e);
			}
		}
		/// <summary>
		/// Loads a controller variable for persistent-value editing. It is also called again by
		/// onRefreshClick for Undo and reactivation, which is why the existing RapidData is
		/// disposed first.
		/// </summary>
		public void Init(RapidDataInfo rInfo, bool editActiveAtStartup)
		{
			try
			{
                if (_rData != null)
                {
                    _rData.Dispose();
                }

				// Array variables need RapidArrayData so that reads and writes can address the
				// single element given by _indexes.
				if(rInfo.IsArray)
				{
					_rData = new RapidArrayData(rInfo);
				}
				else
				{
					_rData = new RapidData(rInfo);
				}				

				// Process data types get narrower columns and an extra unit column. The unit header
				// is added once, though Undo and reactivation call Init again.
				if (_procAdapHlp != null &&  _procAdapHlp.ContainsType(_rData.RapidDataInfo.DataType) && _listview.Columns.Count == 3)
				{
					// The fixed widths 210 + 180 + 150 + 100 add up to 640 pixels across the four
					// columns.
					_colName.Width = 210;
					_colValue.Width = 180;
					_colDataType.Width = 150;			
					ColumnHeader colUnit = new ColumnHeader();
					colUnit.Width = 100;
					colUnit.Text = _tpsRM.GetString("VIEWRDA_TXT_UNIT");
					_listview.Columns.Add(colUnit);
				}
				
				_stDisplayName = _rData.RapidDataInfo.Name;
				// PersistentValue makes _DisplayRapidDataValue mark the data "N/A" if the read
				// fails, and makes ActionItem_Click write to the controller.
				_valuetype = RapidData.ValueType.PersistentValue;
				// Built-in data, or data in a module that is NoView, ReadOnly, ViewOnly or
				// Encoded, is shown with disabled rows.
				_dataWritable= _isDataEditable(_rData);

				// The no-argument overload reads the current value from the controller before the
				// rows are built.
				_DisplayRapidDataValue();
				LabelDescription.Text = string.Empty;
				string displayName = _stDisplayName;
				// Array elements show the element suffix from TpsCtrlRapidDataArrayElements after
				// the variable name in the header label.
				if(_rData is RapidArrayData)
				{
					displayName += TpsCtrlRapidDataArrayElements.GetString(_indexes);					
				}
				LabelItem.Text = displayName;
				// The root row is disabled when it is a record branch, or when the data is not
				// writable or is N/A; in those cases nothing is preselected and the dialog stays
				// in NormalMode. Example: a writable num variable has an enabled root row, so
				// _setMode picks SetNumMode and ShowMe opens the numeric pad.
				if (_listview.Items[0].Enabled)
				{
					_listview.SelectedIndex = 0;				
					_active_listitem = _listview.Items[0];
					if (editActiveAtStartup)
					{
						_setMode((RapidDataDefinition)_listview.Items[0].Tag);
					}
					else
					{
						_mode = GuiMode.NormalMode;
					}
				}
				else
				{
					_mode = GuiMode.NormalMode;               
				}
				// OK is offered only when a write is possible and a real value was read.
				ActionItem.Enabled = _dataWritable && !_bValueNotApplicable;
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"Init", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Init", e);
			}
		}

		/// <summary>
		/// Shows the dialog and then runs _UpdateGui, so a pad chosen by Init opens over the
		/// visible dialog with the current row positions.
		/// </summary>
		public void ShowMe(Control newParent)
		{
			try
			{
				base.ShowMe(newParent);
				this.Update();
				_UpdateGui();
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"ShowMe", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"ShowMe", e);
            }
        }
        /// <summary>
        /// Sets up editing of a session value for the declaration dialog. It sets no ParentUrl, so
        /// onRefreshClick restores that URL after calling it.
        /// </summary>
        void ITpsCtrlRapidDataEditValueInternal.InitDecl(RapidDataInfo rInfo, string displayName)
        {
            try
            {
                if (_rData != null)
                {
                    _rData.Dispose();
                }
                _rData = new RapidData(rInfo);
                _stDisplayName = displayName;
                _valuetype = RapidData.ValueType.SessionValue;
                // Session values are treated as writable without the module-attribute check used
                // by Init.
                _dataWritable = true;
                LabelDescription.Text = string.Empty;
                LabelItem.Text = _stDisplayName;
                _DisplayRapidDataValue();
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "InitDecl", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitDecl", e);
            }
        }
        // Callled from Declarations view
        internal void InitDeclEx(RapidData rData, string displayName, bool bNewData)
        {
            // Overload with an empty fill value, which makes _DisplayRapidDataValue read the
            // session value from the controller.
            try
            {
                InitDeclEx(rData, displayName, bNewData, string.Empty);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "InitDeclEx", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitDeclEx", e);
            }
        }
        /// <summary>
        /// Declaration-view setup. The dialog creates and owns its own RapidData built from the
        /// caller's info and ParentUrl, so disposing it here never touches the caller's object.
        /// </summary>
        internal void InitDeclEx(RapidData rData, string displayName, bool bNewData, string value)
        {
            try
            {
                this._calledFromDeclView = true;
                if (_rData != null)
                {
                    _rData.Dispose();
                }
                _rData = new RapidData(rData.RapidDataInfo);
                _rData.ParentUrl = rData.ParentUrl;
                // A new declaration has nothing stored to reload, so item 2 is blank and disabled;
                // existing data gets a Refresh item instead.
                if (bNewData)
                {
                    Menu.MenuItems[2].Text = string.Empty;
                    Menu.MenuItems[2].Enabled = false;
                }
                else
                {
                    Menu.MenuItems[2].Text = _tpsRM.GetString("COMMON_TXT_REFRESH");
                    Menu.MenuItems[2].Enabled = true;
                }
                // The unit header is added once, though the declaration dialog reuses this view.
                if (_procAdapHlp != null && _procAdapHlp.ContainsType(_rData.RapidDataInfo.DataType) && _listview.Columns.Count == 3)
                {
                    _colName.Width = 210;
                    _colValue.Width = 180;
                    _colDataType.Width = 150;
                    ColumnHeader colUnit = new ColumnHeader();
                    colUnit.Width = 100;
                    colUnit.Text = _tpsRM.GetString("VIEWRDA_TXT_UNIT");
                    _listview.Columns.Add(colUnit);
                }
                // _newData and _calledFromDeclView both suppress the work-object notice sent at
                // the end of ActionItem_Click.
                this._newData = bNewData;
                _stDisplayName = displayName;
                _valuetype = RapidData.ValueType.SessionValue;
                _dataWritable = true;
                LabelDescription.Text = string.Empty;
                LabelItem.Text = _stDisplayName;
                // A non-empty value fills the rows directly without a controller read; an empty
                // value falls back to reading the session value.
                _DisplayRapidDataValue(value);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "InitDeclEx", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "InitDeclEx", e);
            }
        }


        /// <summary>
        /// Called when the view becomes active again. The variable is looked up again by its URL,
        /// because it may have been deleted in the meantime.
        /// </summary>
        void ITacActivation.Activate()
        { 
			try
			{
                // CreateFromUrl gives fresh symbol information; SymbolType.Undefined means the
                // symbol is gone.
                RapidDataInfo fixedInfo = RapidDataInfo.CreateFromUrl(_rData.RapidDataInfo.CompleteUrl);
                
                // The Rapid Data may no longer exist. Give the user the option to exit the view.
                if (fixedInfo.SymbolType == SymbolType.Undefined)
                {
			         // Acknowledging the message closes the dialog with DialogResult.OK through
			         // _onDataNoLongerExistAnswer.
			         GTPUMessageBox.Show(this,
                        new MessageBoxEventHandler(_onDataNoLongerExistAnswer),
                         string.Format(_tpsRM.GetString("VIEWRDA_TXT_DELBYOTHERCL"), _rData.Name),
                         _tpsRM.GetString("VIEWRDA_TXT_DATADEL"),
                         MessageBoxIcon.Error,
                         MessageBoxButtons.OK);
                }
                else
                {
                    // For data that still exists, the rows are rebuilt from the controller, which
                    // replaces any unsaved edits.
                    onRefreshClick(null, null);
                }
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"Activate", ge);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"Activate", e);
			}		
		}
		
		/// <summary>
		/// Called when the view loses activation. The active editor is closed and the dialog goes
		/// back to NormalMode.
		/// </summary>
		void ITacActivation.Deactivate()
		{
			try
			{
				// Depending on the current mode, close the additional input view.
				switch (_mode)
				{
					// The alpha pad is a separate view and has to be closed explicitly. The
					// numeric pad is hidden by _UpdateGui once _mode is NormalMode.
					case GuiMode.SetStringMode:
						_alphapad.CloseMe();
						break;
					case GuiMode.SetNumMode:
						break;
					default:
						break;
				}	
				_mode = GuiMode.NormalMode;
				_UpdateGui();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"Deactivate", e);
			}		
		}
		/// <summary>
		/// Decides whether rows may be edited. Built-in data is never editable; otherwise the
		/// owning module's attributes decide. If an exception is handled without being rethrown,
		/// the result is false.
		/// </summary>
		private bool _isDataEditable(RapidData rData)
		{			
			try
			{
				if( rData.RapidDataInfo.IsBuiltIn)
				{
					return(false);
				}
				return _isModuleEditable(rData.ParentUrl);
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_isDataEditable", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_isDataEditable", e);
			}		
			return(false);
		}		

		/// <summary>
		/// Cuts the parent URL down to its first four segments to address the module. Example:
		/// "/a/b/c/d/e/" is trimmed to "a/b/c/d/e", split into five parts, and rebuilt as
		/// "/a/b/c/d".
		/// </summary>
		private bool _isModuleEditable(string parentUrl)
		{
			try
			{
				string url = parentUrl.Trim('/');
				string[] urlParts = url.Split('/');
				// A URL with fewer than four segments makes the indexing throw, which leads to the
				// generic handler and a false result.
				url = string.Format("/{0}/{1}/{2}/{3}", urlParts[0], urlParts[1], urlParts[2], urlParts[3]);			
				using (Module module = new Module(ModuleInfo.CreateFromUrl(url)))
				{
					ModuleAttributes attribs = module.Attributes;
					// The module is editable only if none of NoView, ReadOnly, ViewOnly or Encoded
					// is set.
					return ((!attribs.NoView) && (!attribs.ReadOnly) && (!attribs.ViewOnly) && (!attribs.Encoded));
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_isModuleEditable", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_isModuleEditable", e);
			}		
			return(false);	
		}
		
		/// <summary>
		/// Supplies a list of choices for the alpha pad. It returns true only when that list is
		/// non-empty; the list and the button text default to empty.
		/// </summary>
		private bool _UseApadList(out string[] list, out string btnText)
		{
			list = new string[] {};
			btnText = string.Empty;

			try
			{			
				// The type name is compared in lower case, so "WObjData" and "wobjdata" select the
				// same branch.
				switch (_rData.RapidDataInfo.DataType.ToLower())
				{
					case "wobjdata":
						// Row text carries indentation and a " :=" suffix, so it is trimmed and
						// tested with StartsWith. Example: "  ufmec :=" becomes "ufmec :=", which
						// matches.
						if (_active_listitem.Text.Trim().ToLower().StartsWith("ufmec"))
						{
							using (Motion m = new Motion())
							{
								// Each mechanical unit name becomes one choice, in the order the
								// Motion collection returns them.
								list = new string[m.MechUnits.Count];
								for (int i=0; i < m.MechUnits.Count; i++)
								{
									list[i] = m.MechUnits[i].Name;
								}
							}
							btnText = _tpsRM.GetString("VIEWRDA_TXT_MECHUNITS");
						}
						break;

					case "tasks":
						using (Rapid rapid = new Rapid())
						{
							ArrayList taskNames = new ArrayList();							
							// Only tasks whose Motion flag is true are offered. Each Task object
							// is disposed right after the check.
							foreach (TaskInfo info in rapid.Tasks)
							{
								using (Task task = new Task(info))
								{
									if(task.Motion)
									{
										taskNames.Add(task.Name);
                                    }
                                }
							}
							list = new string[taskNames.Count];
							for (int i=0; i < taskNames.Count; i++)
							{
								list[i] = (string)taskNames[i];
							}
							btnText = _tpsRM.GetString("VIEWRDA_TXT_MOTIONTASKS");
						}
						break;
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_UseApadList", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_UseApadList", e);
			}		
			return (list.Length > 0);
        }

        /// <summary>
        /// Shows or hides the numeric pad depending on _mode. It is called on every _UpdateGui, so
        /// leaving SetNumMode by any path hides the pad and re-enables the list.
        /// </summary>
        private void _UpdateNumpad()
        {
            try
            {
                DclConsole.WriteLine("*** TpsCtrlRapidDataEditValue->GuiMode = " + _mode.ToString());
                if (_mode == GuiMode.SetNumMode)
                {
                    _numpadTextbox.Font = _listview.Font;
                    // Columns[1] is the value column; the textbox is made 3 pixels narrower than
                    // that column and as tall as the active row.
                    _numpadTextbox.Size = new Size(_listview.Columns[1].Width - 3, _active_listitem.Bounds.Height);
                    // Example: column 0 is 210 wide, the row top is 40 and _lvYOffset is 30, so
                    // the textbox is placed at (217, 73) over the value cell.
                    _numpadTextbox.Location = new Point(_listview.Columns[0].Width + 7, _active_listitem.Bounds.Top + _lvYOffset + 3);
                    _numpadTextbox.Text = _active_listitem.SubItems[1].Text;
					// The shown text is saved so that _applyNumpadValue can restore it when
					// parsing reports an overflow.
					_oldRapidDataDefinitionNumValue = _numpadTextbox.Text;
                    _numpad.Target = _numpadTextbox;
                    // The Closed handler is attached when the pad opens and removed in the hide
                    // branch below, so it only fires while the pad is in use.
                    _numpad.Closed += new EventHandler(_numpad_Closed);
                    _numpad.BringToFront();
                    _numpadTextbox.BringToFront();
                    _numpadTextbox.SelectAll();
                    _numpadTextbox.Focus();
                    _numpad.Visible = _numpadTextbox.Visible = true;
                }
                else if (_numpad != null)
                {
                    // Hide branch for every non-numeric mode: it detaches the handler, pushes both
                    // controls behind the list and makes them invisible.
                    DclConsole.WriteLine("_numpad was not null and should bu hidden!!!");
                    _numpad.Closed -= new EventHandler(_numpad_Closed);
                    _numpadTextbox.SendToBack();
                    _numpad.SendToBack();
                    _numpad.Visible = _numpadTextbox.Visible = false;
                    _listview.Enabled = true;
                }
            }
            catch( Exception e )
            {
                ExceptionHelp.GenerateException(this,"_UpdateNumpad", e);
            }
        }

        /// <summary>
        /// Opens the alpha pad for the active string row. The pad is created once and reused, so
        /// its text, title and picker button are reset on each opening.
        /// </summary>
        private void _UpdateAlphaPad()
        {
            try
            {
                if (_mode == GuiMode.SetStringMode)
                {
                    if (_alphapad == null)
                    {
                        _alphapad = new AlphaPad();
                        _alphapad.Name = "PrgDataEdValApad";
                        _alphapad.Closed += new EventHandler(_OnAlphapad_Closed);
                    }
                    // The shown value includes RAPID double quotes, which are stripped before
                    // editing; _OnAlphapad_Closed adds them back.
                    _alphapad.SelectedText = _active_listitem.SubItems[1].Text.Trim('"');                    
                    // An enabled root row means the whole variable is a string, so the title is
                    // just the variable name; otherwise the component name is appended.
                    if (_listview.Items[0].Enabled)
                    {
                        _alphapad.Text = _rData.Name;
                    }
                    else
                    {
                        // Example: a row text of "  name :=" loses its trailing ':' and '='
                        // characters and then its spaces, which gives "name" and a title such as
                        // "var.name".
                        string itemName = _active_listitem.Text.Trim(":=".ToCharArray());
                        _alphapad.Text = string.Format("{0}.{1}", _rData.Name, itemName.Trim());
                    }
                    //
                    // Allow the user to choose from an existing list of string instead
                    //
                    string[] list;
                    string btnText = string.Empty;
                    // Because the pad is reused, the picker button is removed explicitly when the
                    // current row has no list, instead of being left from a previous row.
                    if (_UseApadList(out list, out btnText))
                    {
                        _alphapad.AddStringSelectorCmdBarItem();
                        _alphapad.InitStringSelectionView(list);
                        _alphapad.StringSelectorCmdBarItemText = btnText;
                        _alphapad.StringSelectorText = _alphapad.Text;
                    }
                    else
                    {
                        _alphapad.RemoveStringSelectorCmdBarItem();
                    }
                    _alphapad.ShowMe(this);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_UpdateAlphaPad", e);
            }
        }

        /// <summary>
        /// Sets the command bar for the current mode. Items 0 and 1 are labelled only for bool rows
        /// in bool mode; items 0 to 3 are disabled while the numeric pad is open or the data is
        /// read-only.
        /// </summary>
        private void _UpdateCmdBar()
        {
            try
            {
                // True/false cmd bar
                RapidDataDefinition valueItem = (RapidDataDefinition)_active_listitem.Tag;
                if (_mode == GuiMode.SetBoolMode && valueItem.BaseDataType.Name == "bool")
                {
                    Menu.MenuItems[0].Text = "TRUE";
                    Menu.MenuItems[1].Text = "FALSE";
                }
                else
                {
                    Menu.MenuItems[0].Text = string.Empty;
                    Menu.MenuItems[1].Text = string.Empty;
                }
                for (int i = 0; i < 4; ++i)
                {
                    Menu.MenuItems[i].Enabled = (_mode != GuiMode.SetNumMode) && _dataWritable;
                }
                if (_mode == GuiMode.SetNumMode)
                {
                    // While the numeric pad is open, item 4 is enabled only for read-only data; in
                    // all other modes it is enabled.
                    Menu.MenuItems[4].Enabled = !_dataWritable;
                }
                else
                {
                    Menu.MenuItems[4].Enabled = true;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_UpdateCmdBar", e);
            }
        }
        
		/// <summary>
		/// Refresh order: command bar, alpha pad (may open), numeric pad (show or hide), then value
		/// texts. Values come last so that a value just written into a Tag appears in the row.
		/// </summary>
		private void _UpdateGui()
		{
			try
			{
				_UpdateCmdBar();
				_UpdateAlphaPad();
				_UpdateNumpad();
				_ApplyNewValues2Gui();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_UpdateGui", e);
			}		
		}

		/// <summary>
		/// Maps the base type of a row to an editor. Numeric types are checked first; records and
		/// all other types get NormalMode, so activating a branch row opens nothing.
		/// </summary>
		private void _setMode(RapidDataDefinition rdd)
		{
			try
			{
				if (RapidData.IsNumericRapidData(rdd.BaseDataType.Name))
				{
					_mode = GuiMode.SetNumMode;
				}
				else if (rdd.BaseDataType.Name == "string")
				{
					_mode = GuiMode.SetStringMode;
				}
				else if (rdd.BaseDataType.Name == "bool")
				{
					_mode = GuiMode.SetBoolMode;
				}
				else 
				{
					_mode = GuiMode.NormalMode;
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_setMode", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_setMode", e);
			}		
		}
		
		/// <summary>
		/// Rewrites only the value column of the existing rows from their Tag definitions, without
		/// rebuilding rows or changing filtering. It uses the same formatting choices as
		/// _GatherRapidData.
		/// </summary>
		private void _ApplyNewValues2Gui()
		{
			try
			{
                _listview.SuspendLayout();
				// Update data values of all items
                foreach (ListViewItem item in _listview.Items)
                {
                    RapidDataDefinition rdd = (RapidDataDefinition)item.Tag;
                    if (_procAdaptBase != null)
                    {
                        // Branch rows under process adaption show the filtered summary string
                        // rather than a converted value.
                        if (rdd.BaseDataType.SymbolType == SymbolType.FixedValueBranch)
                        {
                            item.SubItems[1].Text = _procAdaptBase.FilterValueString(rdd);
                        }
                        else
                        {
                            if (_bValueNotApplicable)
                            {
                                item.SubItems[1].Text = "N/A";
                            }
                            else
                            {
                                // Values are converted from SI units for display;
                                // _applyNumpadValue converts entries back with ToSIUnits.
                                item.SubItems[1].Text = _procAdaptBase.ConvertData(rdd, TpsProcessAdaptions.ConvertOperation.FromSIUnits);
                            }
                        }
                    }
                    else
                    {
                        if (_bValueNotApplicable)
                        {
                            item.SubItems[1].Text = "N/A";
                        }
                        else
                        {
                            // Without process adaption, values use the same "G9" format string as
                            // when the rows were built.
                            item.SubItems[1].Text = rdd.ToString("G9");
						}
                    }
                }
                _listview.ResumeLayout();
                _listview.Invalidate();
            }
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_ApplyNewValues2Gui", e);
			}		
		}
        /// <summary>
        /// Overload with no fill value, so the value is read from the controller.
        /// </summary>
        private void _DisplayRapidDataValue()
        {
            try
            {
                _DisplayRapidDataValue(string.Empty);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "_DisplayRapidDataValue", ge, " No fill value. ");
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "_DisplayRapidDataValue", e, " No fill value. ");
            }
        }
        /// <summary>
        /// Rebuilds all rows. It reads or receives the value, parses it into the definition tree,
        /// refreshes the process-adaption handle, flattens the tree into rows, and makes the root
        /// row active.
        /// </summary>
        private void _DisplayRapidDataValue(string fillValue)
        {
			try
			{
				_listview.Items.Clear();
				_listview.SuspendLayout();
				ArrayList items = new ArrayList();
				RapidDataDefinition rdd = _rData.GetDataTypeDefinition();
				_parentSymbol = rdd;
                string value = fillValue;
                // Only an empty fill value triggers a controller read. When a value is supplied,
                // _bValueNotApplicable keeps whatever state it had before.
                if (value == string.Empty)
                {
                    try
                    {
                        if (_rData is RapidArrayData)
                        {
                            value = ((RapidArrayData)_rData).Read(_valuetype, _indexes);
                        }
                        else
                        {
                            value = _rData.Read(_valuetype);
                        }
                        _bValueNotApplicable = false;
                    }
                    catch (GeneralException)
                    {
                        // This is most likely due to session data not existing.
                        _bValueNotApplicable = _valuetype == RapidData.ValueType.PersistentValue;
                    }
                }
                try
                {
                    // Any parse failure is turned into an ArgumentException that names the type
                    // and the string, and then goes to the generic handler.
                    rdd.FillFromString(value);
                }
                catch (Exception)
                {
                    throw new ArgumentException(string.Format(" Could not fill datatype '{0}' with value string '{1}'", rdd.BaseDataType.Name, value));
                }				
				// The adaption handle is replaced on each rebuild: the old one is disposed, and a
				// new one is taken only if the current data type is a process type. Without the
				// helper, _procAdaptBase is left unchanged.
				if (_procAdapHlp != null)
				{
					if (_procAdaptBase != null)
					{
                        (_procAdaptBase as IDisposable)?.Dispose();
                    }
					if (_procAdapHlp.ContainsType(_rData.RapidDataInfo.DataType))
					{
						_procAdaptBase = _procAdapHlp.GetProcessAdaptionHandle(_rData.RapidDataInfo.DataType);						
						if (_procAdaptBase != null)
						{
							// Set Scope for component (if any)
							string taskName = "", moduleName = "";
							// Persistent info carries its task name; session data takes the task
							// from ParentUrl instead, and the module name parsed there is not
							// used.
							if(_rData.RapidDataInfo.TaskName != "")
							{
								taskName = _rData.RapidDataInfo.TaskName;
							}
							else
							{
								getTaskAndModuleName(_rData.ParentUrl, out taskName, out moduleName);
							}
							
							// The scope is set before _GatherRapidData, because filtering,
							// conversion and units all go through this handle.
							_procAdaptBase.SetActiveScope(taskName, _rData.RapidDataInfo.DataType);
						}
					}
					else
					{
						_procAdaptBase = null;
					}			
				}
				// Recursion starts at the root with indent 0, so items[0] is always the root row
				// when it is inserted.
				_GatherRapidData(rdd, ref items, 0);

				// Change display name on pfopose 'item'
                if (_valuetype == RapidData.ValueType.SessionValue)
                {
                    ((ListViewItem)items[0]).SubItems[0].Text = _stDisplayName + " :=";
                }				
				// Rows are collected in a list first and added in one pass while layout is
				// suspended.
				foreach (ListViewItem item in items)
				{
					_listview.Items.Add(item);
				}
				// For array elements the root row text becomes the variable name plus the element
				// suffix and " :="; this runs after the session rename and replaces it.
				if(_rData is RapidArrayData)
                {
                    _listview.Items[0].Text = _rData.Name + TpsCtrlRapidDataArrayElements.GetString(_indexes) + " :=";
                }				
				// Editing always starts at the root row after a rebuild.
				_active_listitem = _listview.Items[0];
				_listview.ResumeLayout();
				_listview.Invalidate();
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_DisplayRapidDataValue", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_DisplayRapidDataValue", e);
			}		
        }
		
		/// <summary>
		/// Returns one space per nesting level; for example, indent 2 gives "  ". A zero or
		/// negative indent gives an empty string.
		/// </summary>
		private string _Indent2String(int indent)
		{
			try
			{				
				StringBuilder sb = new StringBuilder();
				for(int i = 0; i < indent; i++)
				{
					sb.Append(" ");				
				}
				return (sb.ToString());
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_Indent2String", e);
			}			
			return (string.Empty);
		}		
		/// <summary>
		/// Depth-first, pre-order flattening of the definition tree into rows with columns name,
		/// value, type and an optional unit. Example: a record r with components a and b gives the
		/// rows "r:", " a :=" and " b :=".
		/// </summary>
		private void _GatherRapidData(RapidDataDefinition rdDef, ref ArrayList itemsCol, int indent)
		{
			try
			{
				bool insert = true;
				SymbolType sType = rdDef.BaseDataType.SymbolType;
                // With process adaption, leaf and branch nodes can be hidden through
                // FilterDataItem; without it every node is inserted.
                if (sType == SymbolType.FixedValue && _procAdaptBase != null)
                {
                    insert = _procAdaptBase.FilterDataItem(rdDef);
                }
                if (sType == SymbolType.FixedValueBranch && _procAdaptBase != null)
                {
                    insert = _procAdaptBase.FilterDataItem(rdDef);
                }

				if (insert)
				{
					ListViewItem newItem = new ListViewItem();
					if(sType == SymbolType.FixedValueBranch)
					{
						// Branch rows end with ":" and are always disabled, so only leaves can
						// start an editor.
						newItem.Text = _Indent2String(indent) + rdDef.Name + ":";
						newItem.Enabled = false;
					}
					else if(sType == SymbolType.FixedValue)
					{
						newItem.Text = _Indent2String(indent) + rdDef.Name + " :=";
						// Leaf rows are enabled only when the data is writable and was read
						// successfully.
						newItem.Enabled = _dataWritable && !_bValueNotApplicable;
					}
					else if(sType == SymbolType.VariableDeclaration)
					{
						newItem.Text = _Indent2String(indent) + rdDef.Name + " :=";
						newItem.Enabled = _dataWritable && !_bValueNotApplicable;
					}

					if(_procAdaptBase != null && sType == SymbolType.FixedValueBranch)
					{
						newItem.SubItems.Add(_procAdaptBase.FilterValueString(rdDef));
					}
					else
					{
						if (_bValueNotApplicable)
						{
							newItem.SubItems.Add("N/A");
						}
						else
						{
							if(_procAdaptBase != null)
							{
								newItem.SubItems.Add(_procAdaptBase.ConvertData(rdDef, TpsProcessAdaptions.ConvertOperation.FromSIUnits));
							}
							else
							{								
								newItem.SubItems.Add(rdDef.ToString("G9"));
							}
						}
					}
					
					// The third column shows the name of the node's first DataType entry.
					newItem.SubItems.Add(rdDef.DataType[0].Name);	
					// The unit cell is added only with process adaption, matching the fourth
					// header added by Init and InitDeclEx.
					if(_procAdaptBase != null)
                    {											
						string unit = _procAdaptBase.GetUnit(rdDef);
						newItem.SubItems.Add(unit);							
					}					
					newItem.Tag = rdDef;
					itemsCol.Add(newItem);
				}

				// Children are visited one indentation level deeper; under process adaption a
				// branch is descended into only if FilterDataItem accepts it.
				if(sType == SymbolType.FixedValueBranch)
				{
					if(_procAdaptBase != null)
					{
						bool doInsert = _procAdaptBase.FilterDataItem(rdDef);						
						if(doInsert)
						{					
							indent++;
							foreach (RapidDataDefinition rdd in rdDef.Components)
							{
								_GatherRapidData(rdd, ref itemsCol, indent);
							}
						}
					}
					else //If creating/editing data from wizard la Reflection Set Value
					{
						indent++;
						foreach (RapidDataDefinition rdd in rdDef.Components)
						{
							_GatherRapidData(rdd, ref itemsCol, indent);
						}
					}					
				}					
			}			
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_GatherRapidData", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_GatherRapidData", e);
			}				
		}
		
		/// <summary>
		/// Gets the name of the task and module from a rapid url.
		/// </summary>
		/// <param name="url">The url to search in</param>
		/// <param name="taskName">The name of the current task</param>
		/// <param name="moduleName">The name og the current module</param>
		private void getTaskAndModuleName(string url, out string taskName, out string moduleName)
		{
			// Takes the two URL segments after "RAPID". Example: "/RAPID/T1/M1/x" is cut to
			// "RAPID/T1/M1/x" and split, which gives task "T1" and module "M1". Both stay empty if
			// "RAPID" is not found, and the search is case-sensitive.
			taskName = moduleName = string.Empty;

			try
			{
				int index = url.IndexOf("RAPID");
				
				if (index != -1)
				{
					url = url.Substring(index);
	                
					string[] urlParts = url.Split('/');

					if( urlParts.Length > 1 ){ taskName = urlParts[1]; }
					if( urlParts.Length > 2 ){ moduleName = urlParts[2]; }				
	            }				
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"getTaskAndModuleName", e);
			}
		}

		// If not the module is a user module with at least one PERS variable that has changed since
		// the last call to SyncPers(), then the module will NOT be saved when the system is shutdown
		// correctly. Thus, all such changes will be lost. To really save all Pers variables a call must
		// be made to Module::SyncPers().
		private void SyncPers(Module module)
		{
			try
            {
				// A null module becomes an ArgumentNullException, which passes through the generic
				// handler below.
				if (module == null)
				{
					throw new ArgumentNullException(" Parameter module is null. ");
				}
                using (Rapid rapid = new Rapid())
				{
					// Persistent values are synced only while RAPID execution is started and the
					// module reports that it is not already synced.
					if (rapid.Execution == ExecutionStatus.Started && !module.SyncPersStatus)
					{
                        using (Controller controller = new Controller())
                        {
                            bool bHasMastership = false;
                            try
                            {
                                // Should not be required here since write already is requesting master but
                                // leave it as is for now....
                                controller.RequestMaster(DRAVEVIO.Robotics.Dcl.MastershipResource.Rapid);
                                bHasMastership = true;
                                module.SyncPers();
                            }
                            finally
                            {
                                // Mastership is released only if RequestMaster succeeded, so a
                                // failed request does not trigger a release.
                                if (bHasMastership)
                                {
                                    controller.ReleaseMaster(DRAVEVIO.Robotics.Dcl.MastershipResource.Rapid);
                                }
                        	}
						}
					}
				}
            }
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"SyncPers", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"SyncPers", e);
			}			
		}
		
		/// <summary>
		/// Message-box callback for deleted data: it closes the dialog with an OK result.
		/// </summary>
		private void _onDataNoLongerExistAnswer(object sender, MessageBoxEventArgs e)
		{
			try
			{
				DialogResult = DialogResult.OK; 
				CloseMe();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"_onDataNoLongerExistAnswer", ex);
			}		
		}

		/// <summary>
		/// Forwards the pad's own DialogResult, so closing with OK commits and any other result
		/// cancels.
		/// </summary>
		private void _numpad_Closed(object sender, EventArgs e)
        {            
			try
			{
                DclConsole.WriteLine("**** TpsCtrlRapidEditValue -> _numpad_Closing = " + _numpad.DialogResult.ToString());
                _applyNumpadValue(_numpad.DialogResult);
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this,"_numpad_Closed", ex);
			}
        }
             
		/// <summary>
		/// Commits or cancels numeric-pad input for the active row. Only the OK path in SetNumMode
		/// writes anything, and a cancel leaves the definition unchanged.
		/// </summary>
		private void _applyNumpadValue(DialogResult dRes)
        {
			try
			{
				if(dRes == DialogResult.OK)
                {
					// In ManualFullSpeed nothing is written; acknowledging the warning closes the
					// whole view through _closeView.
					if(_dclController.OperatingMode == Controller.OperatingModeType.ManualFullSpeed)
					{
						GTPUMessageBox.Show(this,
							new MessageBoxEventHandler(_closeView),
							_tpsRM.GetString("COMMON_TXT_INMANAULFULLSPEED"),
							_tpsRM.GetString("COMMON_TXT_INMANAULFULLSPEEDTITLE"),
							MessageBoxIcon.Warning,
							MessageBoxButtons.OK);

						return;
					}

                    if (_mode == GuiMode.SetNumMode)
                    {
                        // The entry is read from the pad's Target textbox. Example: off WinCE,
                        // "1,5" becomes "1.5" before it is stored.
                        String aString = _numpad.Target.Text;
                        //eMC534 ver 5.04.01 and 5.1 returns command with a comma as decimal sign if the language is swedish
                        //the if statement uses indexes intstead of comparing chars to avoid problems with different char sets
                        if (Environment.OSVersion.Platform != PlatformID.WinCE && aString.IndexOf(',') != -1)
                        {
                            aString = aString.Replace(',', '.');
                        }

                        ((RapidDataDefinition)_active_listitem.Tag).Value = aString;
                        // The entered value is in display units; ConvertData with ToSIUnits
                        // produces the SI string, which replaces the stored Value.
                        if (_procAdaptBase != null)
                        {
                            aString = _procAdaptBase.ConvertData((RapidDataDefinition)_active_listitem.Tag, TpsProcessAdaptions.ConvertOperation.ToSIUnits);
                            // Give back temporarily and let the existing cast code check the string instead (by giving it back).
                            ((RapidDataDefinition)_active_listitem.Tag).Value = aString;
                        }
						try
						{
							// The parse is used only as a range check on the stored string; the
							// parsed number is discarded.
							float.Parse(aString, CultureInfo.InvariantCulture);
						}
						catch(OverflowException)
						{
							// exceeds the limit 
							GTPUMessageBox.Show(this,
								null,
								_tpsRM.GetString("NPWRPR_TXT_VALOOR"),
								this.Text,
								MessageBoxIcon.Error,
								MessageBoxButtons.OK);

							// give back temporarily and let the text remain
							((RapidDataDefinition)_active_listitem.Tag).Value = _oldRapidDataDefinitionNumValue;
							// After an overflow the previous text is restored and the dialog stays
							// in SetNumMode, so the pad remains open for correction.
							return;							
						}
						// On success the root row becomes active again and leaving SetNumMode
						// makes _UpdateGui hide the pad and redisplay the values.
						_active_listitem = _listview.Items[0];

                        _mode = GuiMode.NormalMode;
                        _UpdateGui();
                    }
                }
                else
                {
                    // Any non-OK result just leaves numeric mode; nothing was written into the
                    // definition.
                    if (_mode == GuiMode.SetNumMode)
                    {
                        _mode = GuiMode.NormalMode;
                        _UpdateGui();
                    }
                }
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_applyNumpadValue", ge);
			}			
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_applyNumpadValue", e);
			}
		}
		/// <summary>
		/// Message-box callback that closes the dialog, used after the full-speed warning.
		/// </summary>
		private void _closeView(object sender, EventArgs e)
		{
			try
			{
				CloseMe();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"_closeView", ge);
			}			
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"_closeView", ex);
			}		
		}
			
		/// <summary>
		/// Commits alpha-pad input. Example: OK with the text abc stores "\"abc\"" in Value; any
		/// result returns to NormalMode. Closings outside SetStringMode are ignored.
		/// </summary>
		private void _OnAlphapad_Closed(object sender, EventArgs e)
		{
			try
			{
				if (_mode == GuiMode.SetStringMode)
				{
					if (_alphapad.DialogResult == DialogResult.OK)
	                {                        
                        ((RapidDataDefinition)_active_listitem.Tag).Value = "\"" + _alphapad.SelectedText + "\"";						
						_active_listitem = _listview.Items[0];
					}
					_mode = GuiMode.NormalMode;
					_UpdateGui();
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"_OnAlphapad_Closed", ex);
			}
		}
	    /// <summary>
	    /// Switching rows while the numeric pad is open first commits the pending entry as if OK
	    /// had been pressed, then moves editing to the newly selected row.
	    /// </summary>
	    private void _OnListView_ItemActivate(object sender, EventArgs e)
        {
			try
			{
                if (_mode == GuiMode.SetNumMode)
                {
                    _applyNumpadValue(DialogResult.OK);
                }			
				// The selected row becomes the edit target, and its base type decides the next
				// editor.
				_active_listitem = _listview.SelectedItem;
				RapidDataDefinition rdd = (RapidDataDefinition)_active_listitem.Tag;
				_setMode(rdd);
				
				_UpdateGui();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"_OnListView_ItemActivate", ex);
			}
        }
		#region DRAVEVIO Wizard Menu Click Methods
		/// <summary>
		/// Writes the RAPID literal TRUE into the active row; the label appears only in bool mode,
		/// and _UpdateGui redisplays the value.
		/// </summary>
		private void onTrueClick(object sender, EventArgs ce)
        {
			try
			{
				((RapidDataDefinition)_active_listitem.Tag).Value = "TRUE";
				_UpdateGui();
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this,"onTrueClick", e);
			}
		}
		/// <summary>
		/// Writes FALSE into the active row, like onTrueClick.
		/// </summary>
		private void onFalseClick(object sender, EventArgs ce)
        {
			try
			{
				((RapidDataDefinition)_active_listitem.Tag).Value = "FALSE";
				_UpdateGui();
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this,"onFalseClick", e);
			}
		}
        /// <summary>
        /// Undo handler, also used by Activate. It reloads the value from the controller by running
        /// the matching init again, and keeps the list's scroll position and selection.
        /// </summary>
        private void onRefreshClick(object sender, EventArgs ce)
        {
			try
			{
				RapidDataInfo rdInfo = _rData.RapidDataInfo;
				string parentUrl  = _rData.ParentUrl;
				// The init methods create a new RapidData, so the info and ParentUrl are copied
				// out before this one is disposed.
				_rData.Dispose();
				int selItIndex = _listview.SelectedIndex;
				int topItIndex = _listview.TopItemIndex;
				if(_valuetype == RapidData.ValueType.PersistentValue)
				{
					// The persistent reload starts with the root row in edit mode because the
					// one-argument Init is used.
					this.Init(rdInfo);
				}
				else
				{
					((ITpsCtrlRapidDataEditValueInternal)this).InitDecl(rdInfo,_stDisplayName);
					// InitDecl sets no ParentUrl, so the saved one is put back for later task-name
					// lookups and validation.
					_rData.ParentUrl = parentUrl;
				}
				// Scroll and selection are restored only if a row was selected; a reload that
				// shows fewer rows than before can make these indexes out of range.
				if (selItIndex != -1)
				{
					_listview.TopItemIndex = topItIndex;
					_listview.SelectedIndex = selItIndex;
				}
			}
			catch(GeneralException ge)
			{				
				// An index error shows an invalid-data message and closes the dialog after the
				// user acknowledges it; other GeneralExceptions are rethrown.
				if (ge.HResult == DeclIndexOutOfRangeError)
				{
					GTPUMessageBox.Show(this,
						new MessageBoxEventHandler(_closeit),
						_tpsRM.GetString("COMMON_TXT_INVDATA"),
						_tpsRM.GetString("COMMON_TXT_WARNING"),
						MessageBoxIcon.Asterisk,
						MessageBoxButtons.OK);
					return;
				}
				else
					ExceptionHelp.ReThrowException(this,"ActionItem_Click (Data handling error)", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this,"onRefreshClick", e);
			}
        }

        /// <summary>
        /// Message-box callback that closes the dialog after invalid-data messages.
        /// </summary>
        private void _closeit(object sender, EventArgs e)
		{
			try
			{
				CloseMe();
			}
			catch(SystemException se)
			{ 
				ExceptionHelp.HandleException(this,"_closeit", se);
			}
        }
        #endregion
		#region Overridden GtpuWizardDialog.cs Methods
		/// <summary>
		/// OK handler. Inline data is copied to _writtenValue and closed at once. Otherwise the
		/// root value is validated against its module and then written (persistent) or stored in
		/// _newValue (session); the dialog closes through base.ActionItem_Click only when
		/// validation succeeded.
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
        {
			try
			{
				ValidationStatus validateStatus = ValidationStatus.OK;
				if(!_bInlineRapidData)
				{
                    string taskName = string.Empty;
                    string moduleName = string.Empty;
                    string faultString = string.Empty;

                    // Session data finds its task and module by parsing ParentUrl; persistent data
                    // takes them from its symbol info.
                    if (_valuetype == RapidData.ValueType.SessionValue)
                    {
                        getTaskAndModuleName(_rData.ParentUrl, out taskName, out moduleName);
                    }
                    else
                    {
                        taskName = _rData.RapidDataInfo.TaskName;
                        moduleName = _rData.RapidDataInfo.ModuleName;
                    }

                    TaskInfo taskInfo = new TaskInfo(taskName);
                    ModuleInfo moduleInfo = new ModuleInfo(moduleName, taskInfo);

                    _writtenValue = string.Empty;
                    // Only the root row is validated and written, so edits in component rows reach
                    // the controller through the root definition's string.
                    RapidDataDefinition valueItem = ((RapidDataDefinition)_listview.Items[0].Tag);
                    using (Module module = new Module(moduleInfo))
                    {
                        validateStatus = module.ValidateData(valueItem.BaseDataType.Name, valueItem.ToString(), out faultString);
                        if (validateStatus == ValidationStatus.OK)
                        {
                            if (_valuetype == RapidData.ValueType.PersistentValue)
                            {
                                _writtenValue = valueItem.ToString();
                                // Write data.
                                bool bHasMastership = false;
                                Controller dclController = null;
                                try
                                {
                                    dclController = new Controller();
                                    // Mastership is requested here only in ManualReduceSpeed; in
                                    // other operating modes the write runs without a request from
                                    // this method.
                                    if (dclController.OperatingMode == Controller.OperatingModeType.ManualReduceSpeed)
                                    {
                                        dclController.RequestMaster(DRAVEVIO.Robotics.Dcl.MastershipResource.Rapid);
                                        bHasMastership = true;
                                    }
                                    if (_rData is RapidArrayData)
                                    {
                                        ((RapidArrayData)_rData).Write(_writtenValue, _valuetype, _indexes);
                                    }
                                    else
                                    {
                                        _rData.Write(valueItem.ToString(), _valuetype);
                                    }
                                    // After a successful write, SyncPers marks the module for
                                    // saving when RAPID is running.
                                    SyncPers(module);
                                }
                                catch (GeneralException ge)
                                {
                                    // Each known HResult gets its own message. The
                                    // index-out-of-range case closes the dialog; the other cases
                                    // leave it open for another try.
                                    if (ge.HResult == CantRequestMasterError)
                                    {
                                        GTPUMessageBox.Show(this,
                                            null,
                                            _tpsRM.GetString("VIEWRCO_TXT_REQMASTERFAILED"),
                                            _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
                                            MessageBoxIcon.Error,
                                            MessageBoxButtons.OK);
                                    }
                                    else if (ge.HResult == PersistMemoryOverflowError)
                                    {
                                        GTPUMessageBox.Show(this,
                                            null,
                                            _tpsRM.GetString("NPWRPR_TXT_VALOOR"),
                                            _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"),
                                            MessageBoxIcon.Error,
                                            MessageBoxButtons.OK);
                                    }
                                    else if (ge.HResult == DeclIndexOutOfRangeError)
                                    {
                                        GTPUMessageBox.Show(this,
                                            new MessageBoxEventHandler(_closeit),
                                            _tpsRM.GetString("COMMON_TXT_INVDATA"),
                                            _tpsRM.GetString("COMMON_TXT_WARNING"),
                                            MessageBoxIcon.Asterisk,
                                            MessageBoxButtons.OK);
                                        return;
                                    }
                                    else
                                        ExceptionHelp.ReThrowException(this, "ActionItem_Click (Data handling error)", ge);
                                    // Returning after a write error skips base.ActionItem_Click,
                                    // so the dialog stays open; the finally block still releases
                                    // mastership and disposes the controller.
                                    return;
                                }
                                finally
                                {
                                    if (bHasMastership)
                                    {
                                        dclController.ReleaseMaster(DRAVEVIO.Robotics.Dcl.MastershipResource.Rapid);
                                    }
                                    if (dclController != null)
                                    {
                                        dclController.Dispose();
                                    }
                                    dclController = null;
                                }
                            }
                            else
                            {
                                _newValue = valueItem.ToString(RapidDataDefinition.RapidDataFormat.Basic);
                            }
                        }
                        else
                        {
                            string msg = string.Empty;
                            string cap = string.Empty;
                            switch (validateStatus)
                            {
                                case ValidationStatus.ValueInvalid:
                                    // A fault in tload.mass uses the tool-specific message text
                                    // with the display name.
                                    if (faultString == "tload.mass")
                                    {
                                        msg = string.Format(_tpsRM.GetString("VIEWRDA_TXT_INVALIDDATAMSG_TOOL"), _stDisplayName, faultString);
                                    }
                                    else
                                    {
                                        msg = string.Format(_tpsRM.GetString("VIEWRDA_TXT_INVALIDDATAMSG"), valueItem.Name, faultString);
                                        // Backslashes are removed from the formatted message
                                        // before it is shown.
                                        msg = msg.Replace("\\", string.Empty);
                                    }
                                    cap = _tpsRM.GetString("VIEWRDA_TXT_INVALIDDATACAP");
                                    break;
                                case ValidationStatus.SyntaxError:
                                    // An empty fault location is replaced by the root name so that
                                    // the message still names something.
                                    if (faultString == string.Empty)
                                    {
                                        faultString = valueItem.Name;
                                    }
                                    msg = string.Format(_tpsRM.GetString("VIEWRDA_TXT_SYNTAXERRMSG"), faultString);
                                    msg = msg.Replace("\\", string.Empty);
                                    cap = _tpsRM.GetString("VIEWRDA_TXT_SYNTAXERRCAP");
                                    break;
                            }
                            GTPUMessageBox.Show(this,
                                null,
                                msg,
                                cap,
                                MessageBoxIcon.Error,
                                MessageBoxButtons.OK);
                        }
                    }
                }
				else
				{
					// Inline data skips validation; the root string is stored and the dialog
					// closes right away.
					this._writtenValue = ((RapidDataDefinition)_listview.Items[0].Tag).ToString();
					base.ActionItem_Click(sender,e);
                    return;
				}
                // Changes to existing wobjdata outside the declaration view are announced to the
                // jogging settings through a reflector message.
                if (_rData.RapidDataInfo.DataType == "wobjdata" && !_newData && !_calledFromDeclView)
                {
                    TafReflectionMessage reflectionMessage = new TafReflectionMessage("JOGGING_SETTINGS", "WORKOBJECT_DECL_CHANGED", Parent);
                    TafReflector.SendTafReflectorMessage(reflectionMessage);
                }
                if (validateStatus == ValidationStatus.OK)
                {
                    base.ActionItem_Click(sender, e);
                }
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"ActionItem_Click", ex);
			}
		}
		#endregion
		/// <summary>
		/// Creates the numeric pad and its overlay textbox as children of the form, hidden and
		/// behind other controls, until _UpdateNumpad raises them.
		/// </summary>
		private void _initNumPad()
        {
			try
			{
				_numpad = new TpsCtrlNumPadWrapper();
				_numpadTextbox = new TextBox();
                _numpad.ExponentFormatButton = true;
				_numpadTextbox.Visible = false;
				_numpadTextbox.TextAlign = HorizontalAlignment.Left;
				Controls.Add(_numpad);
				Controls.Add(_numpadTextbox);
				_numpad.SendToBack();
				_numpadTextbox.SendToBack();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_initNumPad", e);
			}        
        }

		/// <summary>
		/// Creates the list view with three equal columns that fill MainPanel. Example: a width of
		/// 640 gives 213 pixels per column; process types later resize the columns and add a
		/// fourth.
		/// </summary>
		private void _initListview()
		{
			try
			{                
				_listview = new ListView();
				_listview.Name = "PrgDataEdValLV";
				_listview.View = View.Details;
				_listview.ShowSelection = true;
				_listview.ShowNumberOfItems = true;
				_listview.ForeColor = Color.Green;
				_listview.Size = MainPanel.Size;
                // Activating a row is the only way into an editor, apart from the startup path in
                // Init.
                _listview.ItemActivate += new EventHandler(_OnListView_ItemActivate);

				int colWidth = _listview.Width / 3;
				_colName = new ColumnHeader();
				_colName.Width = colWidth;
				_colName.Text = _tpsRM.GetString("VIEWRDA_TXT_NAMEH");
				_listview.Columns.Add(_colName);
				_colValue = new ColumnHeader();
				_colValue.Width = colWidth;
				_colValue.Text = _tpsRM.GetString("VIEWRDA_TXT_VALUEH");
				_listview.Columns.Add(_colValue);
				_colDataType = new ColumnHeader();
				_colDataType.Width = colWidth;
				_colDataType.Text = _tpsRM.GetString("VIEWRDA_TXT_DECH");
				_listview.Columns.Add(_colDataType);
				MainPanel.Controls.Add(_listview);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_initListview", e);
			}
		}

        /// <summary>
        /// Menu order matters: index 0 is TRUE, 1 is FALSE and 2 is Undo or blank. _UpdateCmdBar,
        /// Initialize and InitDeclEx all address these items by index.
        /// </summary>
        private void _initCmdBar()
        {
			try
			{
				Menu = new MainMenu();
                MenuItem mi = new MenuItem();
				mi.Enabled = false;				
                mi.Click += new EventHandler(onTrueClick);
                Menu.MenuItems.Add(mi);
                mi = new MenuItem();
				mi.Enabled = false;				
                mi.Click += new EventHandler(onFalseClick);
                Menu.MenuItems.Add(mi);
                if(!_bInlineRapidData)
				{
					mi = new MenuItem(_tpsRM.GetString("COMMON_TXT_UNDO"));
					mi.Click += new EventHandler(onRefreshClick);
					Menu.MenuItems.Add(mi);
                }
                else
				{
					mi = new MenuItem(string.Empty);
					mi.Enabled = false;
					Menu.MenuItems.Add(mi);
				}
                CancelItemEnabled = true;
                CancelItem.Text = _tpsRM.GetString("COMMON_TXT_CANCEL");
                ActionItemEnabled = true;
                ActionItem.Text = _tpsRM.GetString("COMMON_TXT_OK");
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"_initCmdBar", e);
			}           
        }
        /// <summary>
        /// Releases the adaption handle, both pads, the data object and the controller once; the
        /// IsDisposed check skips repeated disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
			try
			{
				if (!IsDisposed)
				{
					if (disposing)
					{						
						if (_procAdaptBase != null)
						{
							(_procAdaptBase as IDisposable)?.Dispose();
						}
						_alphapad?.Dispose();
						_alphapad = null;
						_numpadTextbox?.Dispose();
						_numpadTextbox = null;
						_numpad?.Dispose();
						_numpad = null;						
						_rData?.Dispose();
						_rData = null;
						_dclController?.Dispose();
						_dclController = null;
					}
					base.Dispose(disposing);
				}
			}
			catch(GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this,"Dispose", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"Dispose", e);
			}		
		}
		/// <summary>
		/// Which editor is active for _active_listitem; GUI updates and pad close handlers branch
		/// on this value.
		/// </summary>
		private enum GuiMode
        {
            NormalMode,
            SetNumMode,
            SetStringMode,
            SetBoolMode
        }

        /// <summary>
        /// HResult codes compared with GeneralException.HResult in onRefreshClick and
        /// ActionItem_Click to pick the message that is shown.
        /// </summary>
        private const int DeclIndexOutOfRangeError = -1073445879;
        private const int PersistMemoryOverflowError = -1073442803;
        private const int CantRequestMasterError = -1073445862;
        
        /// <summary>
        /// Process-adaption handle for the current data type, or null; it is replaced on every
        /// _DisplayRapidDataValue.
        /// </summary>
        private TpsProcessAdaptions _procAdaptBase = null;
        private ProcessAdaptionsHelper _procAdapHlp = null;
		private RapidData _rData = null;
		private RapidData.ValueType _valuetype;
        /// <summary>
        /// Value text before numeric editing, restored when parsing reports an overflow.
        /// </summary>
        private String _oldRapidDataDefinitionNumValue = String.Empty;
		/// <summary>
		/// Row whose Tag definition receives edits; it is reset to the root row after each rebuild
		/// and each committed edit.
		/// </summary>
		private ListViewItem _active_listitem = null;
		private GuiMode _mode = GuiMode.NormalMode;
        private ListView _listview = null;
        private ColumnHeader _colName;
        private ColumnHeader _colValue;
        private ColumnHeader _colDataType;
        /// <summary>
        /// Vertical offset from the form to MainPanel, used to place the numeric textbox over a
        /// row.
        /// </summary>
        private int _lvYOffset;
        private TextBox _numpadTextbox = null;
		private TpsCtrlNumPadWrapper _numpad = null;
		private AlphaPad _alphapad = null;
		private TpsResourceManager _tpsRM = null;
        private SymbolDefinition _parentSymbol = null;
        private int[] _indexes; // The RAPID Data array index.
        /// <summary>
        /// Controls the Enabled state of leaf rows and of the command bar items.
        /// </summary>
        private Boolean _dataWritable = false;
        private Boolean _bValueNotApplicable = false; // due to rsession/PERS not exist
        private Boolean _bInlineRapidData = false; // Used by sPg., done to avoid splitting up code
        private String _newValue = String.Empty;
		private bool _newData = false; // Used when creating new Declarations (Rapid Tree View). Current Name (Tow_3) but should say new Data (Tow_4)
        private String _writtenValue = String.Empty;		// Result from user.
		private	String _stDisplayName = String.Empty;
		private bool _calledFromDeclView = false;
		/// <summary>
		/// Kept for the operating-mode check before numeric input is committed, and disposed in
		/// Dispose.
		/// </summary>
		private Controller _dclController = null;
    }
}
