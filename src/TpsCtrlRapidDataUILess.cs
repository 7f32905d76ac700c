using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;

namespace DRAVEVIO.Robotics.Tps.Controls
{
  //*****DOC_API CONTROLS_START_____API*****		

  #region ========== CONTROL CLASS(S) ==========
	
  #region ========== Class TpsCtrlRapidDataUILess ==========

  /// <summary>
  /// Provides methods for working with a <see cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidData">RapidData </see>object, without user interactions.
  /// </summary>
  public abstract class TpsCtrlRapidDataUILess : IDisposable
  {
    #region ========== EVENTS ==========

    /// <summary>Occurs when the <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataUILess"></see> object is closed.</summary>
    public event EventHandler Closed
    {
      // Handlers are combined by hand into _evtClosed. Any failure is passed to GenerateException
      // and not allowed to escape.
      add
      {
        try
        {
          _evtClosed = (EventHandler)Delegate.Combine(_evtClosed, value);
        }
        catch (Exception eException)
        {
          ExceptionHelp.GenerateException(this, "add_Closed", eException);
        }
      }
      remove
      {
        try
        {
          _evtClosed = (EventHandler)Delegate.Remove(_evtClosed, value);
        }
        catch (Exception eException)
        {
          ExceptionHelp.GenerateException(this, "remove_Closed", eException);
        }
      }
    }

    #endregion

    #region ========== PUBLIC (PROPERTIES) ==========

    /// <summary>Gets the dialog box result.</summary>
    /// <value>One of the <see cref="System.Windows.Forms.DialogResult"></see> values.</value>
    public DialogResult DialogResult
    {
      get
      {
        return _result;
      }
    }

    #endregion

    #region ========== PROTECTED (METHODS) ==========

    /// <summary>Close the <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataUILess"></see> object.</summary>
    /// <param name="e">The <see cref="System.EventArgs"></see> object that contains the event data.</param>
    protected virtual void OnClosed(EventArgs e)
    {
      try
      {
        if (_evtClosed != null)
        {
          // Handlers run before the data is disposed, so they can still read _rapidData during the
          // Closed event.
          _evtClosed(this, e);
        }
        // The object disposes only the RapidData it built itself in Init(RapidDataInfo). An
        // instance handed in through Init(RapidData) stays owned by the caller.
        if (_rapidData != null && _rapidDataCreated)
        {
          // _rapidData is set to null so a second close, or Dispose afterwards, does not dispose
          // the same object twice.
          _rapidData.Dispose();
          _rapidData = null;
        }
      }
      catch (GeneralException geException)
      {
        ExceptionHelp.ReThrowException(this, "OnClosed", geException);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "OnClosed", eException);
      }
    }

    /// <summary>
    /// Performs object action.
    /// </summary>
    /// <param name="retry">If true, object will be forced to perform the action.</param>
    protected virtual void DoAction(bool retry)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataUILess"></see> class.</summary>
    /// <param name="rapidDataInfo">See <see cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidDataInfo">RapidDataInfo</see>.</param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="rapidDataInfo"></paramref> is null.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para>The <paramref name="rapidDataInfo"></paramref> is not valid.</para>
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ConnectionLostException">
    /// Controller has been unplugged.
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ObjectDeletedException">
    /// The specified rapid data no longer exists.
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ExecutionProgramException">
    /// A ransferring is going on between instantiated RAPID program and the specified rapid data.
    /// Or the opreation on rapid data is denied by motion task, and the rapid data is in motion task and status is ON.
    /// </exception>
    protected void Init(RapidDataInfo rapidDataInfo)
    {
      try
      {
        _rapidData = new RapidData(rapidDataInfo);
        _rapidDataCreated = true;

        _tpsRM = new TpsResourceManager();
      }
      catch (GeneralException geException)
      {
        // Either the constructor failed, leaving _rapidData null, or creating the resource manager
        // failed after it. In the second case the new RapidData is released so it does not leak.
        if (_rapidData != null)
        {
          _rapidData.Dispose();
          _rapidData = null;
        }
        ExceptionHelp.ReThrowException(this, "Init", geException);
      }
      catch (Exception eException)
      {
        if (_rapidData != null)
        {
          _rapidData.Dispose();
          _rapidData = null;
        }
        ExceptionHelp.GenerateException(this, "Init", eException);
      }
    }

    /// <summary>Initializes a new instance of the <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataUILess"></see> class.</summary>
    /// <param name="rapidData">See <see cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidData">RapidData</see>.</param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="rapidData"></paramref> is null.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para>The <paramref name="rapidData"></paramref> is not valid.</para>
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ConnectionLostException">
    /// Controller has been unplugged.
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ObjectDeletedException">
    /// The specified rapid data no longer exists.
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ExecutionProgramException">
    /// A ransferring is going on between instantiated RAPID program and the specified rapid data.
    /// Or the opreation on rapid data is denied by motion task, and the rapid data is in motion task and status is ON.
    /// </exception>
    protected void Init(RapidData rapidData)
    {
      try
      {
        _rapidData = rapidData;
        // Marks the data as borrowed, so OnClosed and Dispose leave it alive.
        _rapidDataCreated = false;

        _tpsRM = new TpsResourceManager();
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "Init", eException);
      }
    }

    #endregion

    #region ========== PRIVATE (METHODS), EVENT HANLDER ==========

    private void ShowResetPPMsg(MessageBoxEventHandler handler)
    {
      try
      {
        // Splits the parent URL on '/' and takes the third segment as the task name. A URL with
        // fewer than three segments throws IndexOutOfRangeException, and the catch below reports
        // it. Without data the task of an earlier prompt, if any, is named.
        if (_rapidData != null)
        {
          String parentUrl = _rapidData.ParentUrl;
          String[] urlParts = parentUrl.Split('/');
          _tInfo = new TaskInfo(urlParts[2]);
        }
        String str = String.Format(
            _tpsRM.GetString("VIEWRDA_TXT_RESETPP"), _tInfo != null ? _tInfo.Name : String.Empty);
        String strHeader = _tpsRM.GetString("VIEWRDA_TXT_WARNING");
        GTPUMessageBox.Show(
            _parent,
            handler,
            str,
            strHeader,
            MessageBoxIcon.Question,
            MessageBoxButtons.YesNo);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "ShowResetPPMsg", eException);
      }
    }

    private void ShowInvalidValueMsg(MessageBoxEventHandler handler)
    {
      try
      {
        string str = _tpsRM.GetString("VIEWRDA_TXT_INITVALOOR");
        string caption = _tpsRM.GetString("VIEWRDA_TXT_RDATAHANDLINGERRORTITLE");
        GTPUMessageBox.Show(
            _parent,
            handler,
            str,
            caption,
            MessageBoxIcon.Error,
            MessageBoxButtons.OK);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "ShowInvalidValueMsg", eException);
      }
    }

    /// <summary>
    /// Shows <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataUILess">TpsCtrlRapidDataUILess</see>.
    /// </summary>
    /// <param name="newParent">The parent control.</param>
    public virtual void ShowMe(Control newParent)
    {
      try
      {
        _parent = newParent;

        // A null _rapidData reaches this point only when a subclass calls Init(RapidData) with
        // null, or when ShowMe runs again after closing. In that case only the reset prompt is
        // shown, and its answer becomes the result.
        if (_rapidData == null)
        {
          ShowResetPPMsg(ResetPP_CloseReturn);
          return;
        }

        try
        {
          DoAction(false);

          _result = DialogResult.OK;
          OnClosed(new CancelEventArgs());
        }
        catch (GeneralException geException)
        {
          switch ((ReturnCodeRobAPI)geException.HResult)
          {
            // AlreadyExists skips the prompt. It acts as if the user had already answered Yes and
            // retries the action with retry set to true straight away.
            case ReturnCodeRobAPI.AlreadyExists:
              ResetPP_Close(null, new MessageBoxEventArgs(DialogResult.Yes, String.Empty, null));
              break;
            case ReturnCodeRobAPI.CouldNotConvertData:
            case ReturnCodeRobAPI.InvalidValue:
              ShowInvalidValueMsg(InvalidValue_Close);
              break;
            // OperationDenied lets the user choose to force the action. Yes retries with retry set
            // to true, and No closes with Cancel.
            case ReturnCodeRobAPI.OperationDenied:
              ShowResetPPMsg(ResetPP_Close);
              break;
            default:
              ShowErrorMsg();
              break;
          }
          // The error is traced after the message box is shown. It is not rethrown, so callers
          // learn the outcome only from DialogResult and the Closed event.
          ExceptionHelp.TraceHandledSystemExceptions(this, "ShowMe", geException);
        }
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "ShowMe", eException);
      }
    }

    private void ResetPP_Close(object sender, MessageBoxEventArgs me)
    {
      try
      {
        if (me.DialogResult == DialogResult.Yes)
        {
          try
          {
            // Any failure on the forced retry shows the generic error box. Error_Close then sets
            // the result to Cancel and closes.
            DoAction(true);
          }
          catch (Exception)
          {
            ShowErrorMsg();
            return;
          }

          _result = DialogResult.OK;
          OnClosed(new CancelEventArgs());
          return;
        }

        _result = DialogResult.Cancel;
        OnClosed(new CancelEventArgs());
      }
      catch (Exception eException)
      {
        ExceptionHelp.HandleException(this, "ResetPP_Close", eException);
      }
    }

    private void InvalidValue_Close(object sender, MessageBoxEventArgs me)
    {
      try
      {
        // The invalid-value box has only an OK button, so Cancel is the only result this path can
        // produce.
        if (me.DialogResult == DialogResult.OK)
        {
          _result = DialogResult.Cancel;
          OnClosed(new CancelEventArgs());
        }
      }
      catch (Exception eException)
      {
        ExceptionHelp.HandleException(this, "InvalidValue_Close", eException);
      }
    }
    private void ResetPP_CloseReturn(object sender, MessageBoxEventArgs me)
    {
      try
      {
        // The dialog's answer is copied straight through. Yes or No from the reset prompt becomes
        // the DialogResult with no action performed.
        _result = me.DialogResult;
        OnClosed(new CancelEventArgs());
      }
      catch (Exception eException)
      {
        ExceptionHelp.HandleException(this, "ResetPP_CloseReturn", eException);
      }
    }

    private void ShowErrorMsg()
    {
      try
      {
        String text
            = _tpsRM.GetString("VIEWRDA_TXT_CHANGES_ERROR");
        String header
            = _tpsRM.GetString("VIEWRDA_TXT_ERROR");
        GTPUMessageBox.Show(
            _parent,
            Error_Close,
            text,
            header,
            MessageBoxIcon.Error,
            MessageBoxButtons.OK);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "ShowErrorMsg", eException);
      }
    }

    private void Error_Close(object sender, MessageBoxEventArgs me)
    {
      try
      {
        _result = DialogResult.Cancel;
        OnClosed(new CancelEventArgs());
      }
      catch (Exception eException)
      {
        ExceptionHelp.HandleException(this, "Error_Close", eException);
      }
    }

    #endregion

    #region ========== PUBLIC (METHODS) ==========

    /// <summary>
    /// Performs application-defined tasks associated with freeing, 
    /// releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      if (_rapidData != null && _rapidDataCreated)
      {
        _rapidData.Dispose();
        _rapidData = null;
      }
    }

    #endregion

    #region PROTECTED (FIELDS)

    protected RapidData _rapidData;
    /// <summary>
    /// This defaults to Cancel, so a close that never reached success reports Cancel.
    /// </summary>
    protected DialogResult _result = DialogResult.Cancel;
    protected System.Windows.Forms.Control _parent;
    private EventHandler _evtClosed;
    private TaskInfo _tInfo;
    protected TpsResourceManager _tpsRM;
    #endregion

    #region PRIVATE (FIELDS)

    private bool _rapidDataCreated = false;

    #endregion

  }

  #endregion

  #region ========== Class TpsCtrlRapidDataDelete ==========

  /// <summary>
  /// Provides methods for working with a <see cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidData">RapidData </see>object, without user interactions.
  /// </summary>
  public class TpsCtrlRapidDataDelete : TpsCtrlRapidDataUILess
  {
    #region ========== CONSTRUCTOR(S) ==========

    /// <summary>Initializes a new instance of the <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataDelete"></see> class.</summary>
    /// <param name="rapidDataInfo">See <see cref="DRAVEVIO.Robotics.Dcl.Rapid.RapidDataInfo">RapidDataInfo</see>.</param>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="rapidDataInfo"></paramref> is null.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para>The <paramref name="rapidDataInfo"></paramref> is not valid.</para>
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ConnectionLostException">
    /// Controller has been unplugged.
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ObjectDeletedException">
    /// The specified rapid data no longer exists.
    /// </exception>
    /// <exception cref="DRAVEVIO.Robotics.Dcl.ExecutionProgramException">
    /// A ransferring is going on between instantiated RAPID program and the specified rapid data.
    /// Or the opreation on rapid data is denied by motion task, and the rapid data is in motion task and status is ON.
    /// </exception>
    public TpsCtrlRapidDataDelete(RapidDataInfo rapidDataInfo)
    {
      try
      {
        Init(rapidDataInfo);
      }
      catch (GeneralException geException)
      {
        ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataDelete", geException);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataDelete", eException);
      }
    }

    #endregion

    #region ========== PROTECTED (METHODS) ==========

    /// <summary>
    /// Performs object action.
    /// </summary>
    /// <param name="retry">If true, object will be forced to perform the action.</param>
    protected override void DoAction(bool retry)
    {
      try
      {
        // When there is no data, nothing is deleted and no error is raised, so the base ShowMe
        // then reports OK.
        if (_rapidData != null)
        {
          // retry is false on the first try. It is true after the user accepts a program-pointer
          // reset, or after an AlreadyExists code.
          string moduleUrl = _rapidData.RapidDataInfo.ModuleUrl;
          _rapidData.Delete(retry);
          // A forced delete runs from the reset prompt, after Confirm_Close's sync has passed.
          if (retry)
          {
            SyncPers(moduleUrl);
          }
        }
      }
      catch (GeneralException geException)
      {
        ExceptionHelp.ReThrowException(this, "DoAction", geException);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "DoAction", eException);
      }
    }

    #endregion

    #region ========== PUBLIC (METHODS) ==========

    /// <summary>
    /// Shows <see cref="DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidDataDelete"></see>.
    /// </summary>
    /// <param name="newParent">The parent control.</param>
    public override void ShowMe(Control newParent)
    {
      try
      {
        _parent = newParent;

        // The deletion prompt comes first. Nothing is removed unless the user answers Yes.
        String str = String.Format(
              _tpsRM.GetString("VIEWRDA_TXT_DELETE_DATA"), _rapidData.Name);

        String strHeader = _tpsRM.GetString("VIEWRDA_TXT_WARNING");
        GTPUMessageBox.Show(
            _parent,
            Confirm_Close,
            str,
            strHeader,
            MessageBoxIcon.Warning,
            MessageBoxButtons.YesNo);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "ShowMe", eException);
      }
    }

    #endregion

    #region ========== PRIVATE (METHODS), EVENT HANLDER ==========

    private void Confirm_Close(object sender, MessageBoxEventArgs me)
    {
      try
      {
        if (me.DialogResult == DialogResult.Yes)
        {
          // The module URL is read before base.ShowMe runs. base.ShowMe can delete the data and
          // dispose it through OnClosed, after which _rapidData is null or unusable.
          string moduleUrl = _rapidData.RapidDataInfo.ModuleUrl;
          // The delete attempt and OnClosed run inside this call, and any reset prompt opens in it.
          // SyncPers then runs right after it returns, even if the delete failed; a forced delete
          // from the reset prompt syncs in DoAction.
          base.ShowMe(_parent);
          SyncPers(moduleUrl);
          return;
        }

        // No, or any other answer, closes with Cancel, and the data is left untouched.
        _result = DialogResult.Cancel;
        OnClosed(new CancelEventArgs());
      }
      catch (Exception eException)
      {
        ExceptionHelp.HandleException(this, "Confirm_Close", eException);
      }
    }

    private void SyncPers(string moduleUrl)
    {
      try
      {
        // A null URL and an empty URL raise different exception types. The catch below turns both
        // into GenerateException.
        if (moduleUrl == null)
        {
          throw new ArgumentNullException(" moduleUrl is null! ");
        }
        else if (moduleUrl == string.Empty)
        {
          throw new ArgumentException(" moduleUrl is empty! ");
        }
        using (Rapid rapid = new Rapid())
        {
          // Persistent data is resynchronized only while program execution is stopped. Otherwise
          // it is skipped without any error.
          if (rapid.Execution == ExecutionStatus.Stopped)
          {
            // Only a module URL that begins with "RAPID" gets the controller URL and a slash put
            // in front of it. Any other value is passed to ModuleInfo.CreateFromUrl exactly as
            // given.
            string fullName = moduleUrl;
            if (fullName.StartsWith("RAPID"))
            {
              fullName = string.Format("{0}/{1}", DclBase.ControllerUrl, moduleUrl);
            }
            using (Module module = new Module(ModuleInfo.CreateFromUrl(fullName)))
            {
              // The sync runs only when the module reports that its persistent data is out of
              // sync.
              if (!module.SyncPersStatus)
              {
                using (Controller ctrl = new Controller())
                {
                  bool requestMaster = false;
                  try
                  {
                    // Motion mastership is needed for SyncPers. The flag makes sure only
                    // mastership that was actually granted gets released, even if SyncPers throws.
                    ctrl.RequestMaster(MastershipResource.MotionRuntime);
                    requestMaster = true;
                    module.SyncPers();
                  }
                  finally
                  {
                    if (requestMaster)
                    {
                      ctrl.ReleaseMaster(MastershipResource.MotionRuntime);
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (GeneralException geException)
      {
        ExceptionHelp.ReThrowException(this, "SyncPers", geException);
      }
      catch (Exception eException)
      {
        ExceptionHelp.GenerateException(this, "SyncPers", eException);
      }
    }

    #endregion

  }

  #endregion

  #endregion

  //*****DOC_API CONTROLS_END_____API*****
}
