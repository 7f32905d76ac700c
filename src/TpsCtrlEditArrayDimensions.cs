/*
 * Lets the user edit the sizes of up to three array dimensions. A caller fills the dialog through
 * Dimensions, DataName and DataType, and the Dimensions setter enables one row per size in a
 * two-column list. Activating a row lays a text box over its size cell and shows a numeric pad
 * that writes into that box. Each text change is copied straight into the row, and closing the pad
 * with Cancel restores the saved text. On the action button every enabled row is parsed and
 * checked before the base handler runs, after which Dimensions returns the parsed sizes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using TextBox = System.Windows.Forms.TextBox;
using View = System.Windows.Forms.View;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Control for editing array dimensiens
	/// </summary>
	internal class TpsCtrlEditArrayDimensions : GTPUMasterDialog_Input1
	{
		/// <summary>
		/// Resource manager
		/// </summary>
		private TpsResourceManager _tpsRM = null;
		/// <summary>
		/// List with the dimensions
		/// </summary>
		private ListView _listView = null;
		/// <summary>
		/// Numpad for data editing
		/// </summary>
		private TpsCtrlNumPadWrapper _numPad = null;
		/// <summary>
		/// Editor laid over the size cell of the activated row; whether it is visible decides
		/// whether the list and both buttons are enabled.
		/// </summary>
		private TextBox _textBox = null;
		/// <summary>
		/// Cell text saved when an edit starts and written back if the pad closes with Cancel.
		/// </summary>
		private string _numpadRestoreValue;
		/// <summary>
		/// Number of sizes last given to the Dimensions setter, which sets the length of the array
		/// the getter returns.
		/// </summary>
		private int _dim;

		/// <summary>
		/// DataName Property
		/// </summary>
		public string DataName
		{
			set
			{
				// The resource string is a format pattern that takes the data name as its only
				// argument.
				LabelDescription.Text = string.Format(_tpsRM.GetString("VIEWRDA_TXT_DIMDEFACT"), value);
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public TpsCtrlEditArrayDimensions() : base()
		{
			// _tpsRM must be created before _createControls runs, because that method reads every
			// caption and the icon from it.
			try
			{
				// Get the resource manager
				_tpsRM = new TpsResourceManager();

				// Initialise the control
				InitializeComponent();
				// Create the control.
				_createControls();
				_numpadRestoreValue = string.Empty;

				Name = "EdArrDim";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlEditArrayDimensions", ex);
			}
		}

		/// <summary>
		/// DataType
		/// </summary>
		public string DataType
		{
			set
			{
				this.Text = value;
			}
		}
        
		/// <summary>
		/// Dimensions of previously "dimensioned" data.
		/// </summary>
		public int[] Dimensions 
		{
			get 
			{
				int[] values;
				int index;
				try
				{
					// Reads the Tag of each enabled row, not its cell text, so edits appear here
					// only after _validateValues has stored them. Disabled rows follow the enabled
					// ones, so index never writes past _dim; with two dimensions the result is
					// {Tag of first row, Tag of second row}.
					values = new int[_dim];
					index = 0;
					// Go through all the items in the list
					foreach (ListViewItem item in _listView.Items)
					{
						if(item.Enabled)
						{
							values[index] = (int)item.Tag;
						}
						index++;
					}
					return values;
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_Dimensions", ex);
				}
				return null;
			}
			set 
			{
				try 
				{
					// Every row is cleared and disabled first, so rows from an earlier, longer
					// array don't stay active. Only three rows exist, so value is expected to hold
					// one to three sizes; {4, 5} enables the first two rows, showing 4 and 5.
					_listView.SuspendLayout();
					foreach (ListViewItem item in _listView.Items)
					{
						item.SubItems[1].Text = String.Empty;
						item.Enabled = false;
					}
					_dim = value.Length;
					for(int i = 0;i< value.Length;i++)
					{
						ListViewItem lvi = _listView.Items[i];
						lvi.Enabled = true;
						lvi.SubItems[1].Text = value[i].ToString();
						lvi.Tag = value[i];
					}
					_listView.ResumeLayout();
					_listView.Invalidate();
				}
				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "set_Dimensions", ex);
				}
			}
		}

		private bool _validateValues()
		{

			// Update the tags with the new values
			try
			{
				// itemNo is raised before each row is parsed, so when parsing fails it holds the
				// 1-based position of the bad row.
				int itemNo = 0;

				// Try to convert
				try
				{
					foreach (ListViewItem item in _listView.Items)
					{
						itemNo++;
						if(item.Enabled)
						{
							// A non-numeric cell makes int.Parse throw and a zero size is thrown
							// explicitly; both land in the catch below. Tags of rows before the
							// failing one have already been overwritten by then.
							item.Tag = int.Parse(item.SubItems[1].Text);

							if((int)item.Tag == 0)
							{
								throw new Exception();
							}
						}
					}
				}
				catch
				{
					// Create a string showing the dimensions
					string position = _tpsRM.GetString("VIEWRDA_TXT_FIRST");
					// Picks the caption of the bad row for the message; a second row reading "0"
					// leaves itemNo at 2 and names the second dimension. Case 1 keeps the default
					// first caption.
					switch (itemNo)
					{
						case 2:
							position = _tpsRM.GetString("VIEWRDA_TXT_SECOND");
							break;
						case 3:
							position = _tpsRM.GetString("VIEWRDA_TXT_THIRD");
							break;
					}
					GTPUMessageBox.Show(this, null, string.Format(_tpsRM.GetString("VIEWRDA_TXT_DIMINVAL"), position), 
						_tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE"), MessageBoxIcon.Error, MessageBoxButtons.OK);
					return false;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_validateValues", ex);
			}
			return true;
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try 
			{
				// Hides the editor, then runs the base action only when every enabled row holds a
				// nonzero integer.
				_textBox.Visible = false;
				if(_validateValues())
				{
					base.ActionItem_Click(sender, e);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			try 
			{
				_textBox.Visible = false;
				base.CancelItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "CancelItem_Click", ex);
			}
		}

		private void _numPad_Closed(object sender, EventArgs e)
		{
			try
			{
				// Cancel rolls the row back to the text saved when the edit started, because
				// TextChanged has already copied each change into the cell.
				if(_numPad.DialogResult == DialogResult.Cancel)
				{
					_listView.SelectedItem.SubItems[1].Text = _numpadRestoreValue;
				}
				// With both hidden, the buttons and the list are enabled again and the pad goes
				// back behind the other controls.
				_textBox.Visible = _numPad.Visible = false;

				ActionItem.Enabled = !_textBox.Visible;
				CancelItem.Enabled = !_textBox.Visible;
				_listView.Enabled = !_textBox.Visible;

				_numPad.SendToBack();
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_numPad_Closed", ex);
			}
		}

		private void _onTextboxTextChanged(object sender, EventArgs e)
		{
			try
			{
				if(_listView.SelectedIndex != -1)
				{
					// Mirrors the editor text into the size cell of the selected row as it
					// changes.
					_listView.SelectedItem.SubItems[1].Text = _textBox.Text;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onTextboxTextChanged", ex);
			}
		}

		private void _onListView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				ListViewItem item = _listView.SelectedItem;
				// Ignored while an edit is open, so a second activation can't overwrite the saved
				// restore value.
				if(item != null && !_textBox.Visible)
				{
					Rectangle itemBounds = item.Bounds;

					// Places the editor over the second column of the row: 2 pixels right of the
					// first column, at the row's top, and 2 pixels narrower than the column.
					_textBox.Location = new Point(_listView.Columns[0].Width + 2, itemBounds.Top);
                    _textBox.Size = new Size(_listView.Columns[1].Width - 2, itemBounds.Height);
					if(!_textBox.Visible)
					{
						_textBox.Visible = true;
					}
					_textBox.Text = item.SubItems[1].Text;
					_numpadRestoreValue = _textBox.Text;
					_textBox.SelectAll();
					_textBox.BringToFront();
					_textBox.Focus();

					_numPad.BringToFront();
					_numPad.Visible = _textBox.Visible;

					// While editing, the list and both buttons are disabled, so the edit ends
					// through the pad's Closed handler.
					ActionItem.Enabled = !_textBox.Visible;
					CancelItem.Enabled = !_textBox.Visible;
					_listView.Enabled = !_textBox.Visible;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_onListView_ItemActivate", ex);
			}
		}

		/// <summary>
		/// Create the controls.
		/// </summary>
		private void _createControls() 
		{
			try 
			{
                _listView = new ListView();
                _listView.Name = "EdArrDimLV";
                _listView.View = View.Details;
                _listView.Size = MainPanel.Size;
                _listView.ForeColor = Color.Green;

				_textBox = new TextBox();
                _textBox.Size = new Size(150, 32);
				_textBox.Font = _listView.Font;
				_textBox.Visible = false;
				_textBox.TextChanged += new EventHandler(_onTextboxTextChanged);
				
				_numPad = new TpsCtrlNumPadWrapper();
				// The pad writes into _textBox, which passes each change on to the row through
				// TextChanged.
				_numPad.Target = _textBox;
				_numPad.Closed += new EventHandler(_numPad_Closed);
				_numPad.EnableSign = false;
				_numPad.EnablePoint = false;

                ColumnHeader clmHdr = new ColumnHeader();
                clmHdr.Width = 150;
				clmHdr.Text = _tpsRM.GetString("VIEWRDA_TXT_DIM");
				_listView.Columns.Add(clmHdr);

                clmHdr = new ColumnHeader();
                // The second column fills the width left after the pad, the first column and a
                // 20-pixel margin; a 640-wide list and a 250-wide pad give 640 - 250 - 150 - 20 =
                // 220.
                clmHdr.Width = _listView.Width - _numPad.Width - _listView.Columns[0].Width - 20;
                clmHdr.Text = _tpsRM.GetString("VIEWRDA_TXT_DATADECSIZE");
                _listView.Columns.Add(clmHdr);

                // All three rows start disabled with text "0" and Tag 0, and the Dimensions setter
                // enables the ones in use.
                ListViewItem lvi = new ListViewItem(_tpsRM.GetString("VIEWRDA_TXT_FIRST"));
				lvi.SubItems.Add("0");
				lvi.Tag = 0;
				lvi.Enabled = false;
				_listView.Items.Add(lvi);

				lvi = new ListViewItem(_tpsRM.GetString("VIEWRDA_TXT_SECOND"));
				lvi.SubItems.Add("0");
				lvi.Tag = 0;
				lvi.Enabled = false;
				_listView.Items.Add(lvi);

				lvi = new ListViewItem(_tpsRM.GetString("VIEWRDA_TXT_THIRD"));
				lvi.SubItems.Add("0");
				lvi.Tag = 0;
				lvi.Enabled = false;
				_listView.Items.Add(lvi);

				_listView.ItemActivate+=new EventHandler(_onListView_ItemActivate);

				MainPanel.Controls.Add(_listView);
				MainPanel.Controls.Add(_textBox);
				// The pad is added to the dialog itself rather than to MainPanel, and it starts
				// behind the other controls and hidden, matching the hidden editor.
				Controls.Add(_numPad);
				_numPad.SendToBack();
				_numPad.Visible = _textBox.Visible;

				Icon = _tpsRM.GetImage("tpu-rapidData16.png");
				//Set visible false
				LabelItem.Visible = false;
				LabelItemType.Visible = false;

				// Set the instruction text.
				LabelAction.Text = _tpsRM.GetString("VIEWRDA_TXT_DIMDEFINSTR");
				ActionItemEnabled = true;
				CancelItemEnabled = true;
				ActionItem.Enabled = true;
				CancelItem.Enabled = true;

				// Instantiate the menu to avoid it shows up.
				Menu = new MainMenu();
			} 
			catch (Exception ex) 
			{
				ExceptionHelp.HandleException(this, "_createControls", ex);
			}
		}

		protected override void Dispose( bool disposing ) 
		{
			try
			{
				// The IsDisposed guard keeps a repeated Dispose from disposing the child controls
				// or the base a second time; each field is nulled once its control is disposed.
				if(!IsDisposed) 
				{
					if ( disposing ) 
					{
						if(_listView != null)  _listView.Dispose();
						_listView = null;

						if(_numPad != null) _numPad.Dispose();
						_numPad = null;

						if(_textBox != null) _textBox.Dispose();
						_textBox = null;
					}

					base.Dispose( disposing );
				}
			} 
			catch (Exception ex) 
			{
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}
		}

		#region Designer code
		private void InitializeComponent() 
		{
		}
		#endregion

	}
}
