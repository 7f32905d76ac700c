using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using System;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Control used for declaration of new RapidData
    /// </summary>
    public class TpsCtrlRapidDataAdd : TpsCtrlRapidDataEditDeclaration
    {
        /// <summary>
        /// Names the source of errors raised from the static methods, which have no control
        /// instance to pass.
        /// </summary>
        private const string FILENAME = "TpsCtrlRapidData/TpsCtrlRapidDataAdd.cs";

        /// <summary>
        ///  control constructor.
        /// </summary>
        public TpsCtrlRapidDataAdd()
            : base()
        {
            // Marks the base edit control as declaring new data rather than editing existing data.
            _newRadidData = true;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="bDisableInitialVal">Internal use only, not for end user.</param>
        public TpsCtrlRapidDataAdd(bool bDisableInitialVal)
            : base(bDisableInitialVal)
        {
            _newRadidData = true;
        }
        
        /// <summary>
        /// Initiate the control with the needed parameters for the new RapidData to create
        /// </summary>
        /// <param name="dataType">Type of data</param>
        /// <param name="parentUrl">"Url of the Parent symbol. 
        /// This is the Url of the module where symbol shall be inserted. 
        /// "" - if symbol shall be global on system or a task.</param>
        /// <param name="datatypeUrl">Url of the data.</param>
        public void Init(string dataType, string parentUrl, string datatypeUrl)
        {
            try
            {
                // TextPos.Empty leaves the declaration position in the parent unset.
                Init(dataType, parentUrl, datatypeUrl, TextPos.Empty);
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
        /// <summary>
        /// Initiate the control with the needed parameters for the new RapidData to create
        /// </summary>
        /// <param name="dataType">Type of data</param>
        /// <param name="parentUrl">"Url of the Parent symbol. 
        /// This is the Url of the module where symbol shall be inserted. 
        /// "" - if symbol shall be global on system or a task.</param>
        /// <param name="datatypeUrl">Url of the data.</param>
        /// <param name="posDeclOrgData">Position of declaration origin. 
        /// This is the position in parent symbol where data shall be declared. 
        /// "" - if symbol shall be global on system or a task.</param>
        public void Init(string dataType, string parentUrl, string datatypeUrl, TextPos posDeclOrgData)
        {
            try
            {
                this.Text = _tpsRM.GetString("VIEWRDA_TXT_ADDDATADEC");
                _rapidData = new RapidData(dataType, parentUrl, datatypeUrl, posDeclOrgData);
                // The parent url is assigned again after construction so that ParentUrl is sure to
                // hold the given value.
                _rapidData.ParentUrl = parentUrl;
                Init(_rapidData, parentUrl);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "Init 1", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init 1", ex);
            }
        }
        /// <summary>
        /// Finds a module that is valid for declarations
        /// </summary>
        /// <param name="suggestedUrl">A module Url.</param>
        /// <returns>The url of the valid module. String.Empty if there is no valid module.</returns>
        public static string GetValidDeclaringModule(string suggestedUrl)
        {
            string validModuleUrl = string.Empty;
            try
            {
				string start;
				// A relative url is given the controller url in front so that both forms split
				// into the same parts below.
				if (suggestedUrl.IndexOf(DclBase.ControllerUrl) == -1)
				{
					start = DclBase.ControllerUrl + "/" + suggestedUrl;
				}
				else
				{
					start = suggestedUrl;
				}
				
				// Trimming first keeps a leading or trailing '/' from adding an empty first or
				// last part. Parts 1 to 3 are then read as a task and module path, and parts 0 to
				// 2 as the task.
				string[] urlParts = start.Trim('/').Split('/');
				// With fewer than four parts there is no module to check, so only the task search
				// below runs.
				if (urlParts.Length >= 4)
				{
					// The module is looked up without the controller part, so the url does not
					// begin with '/'.
					string moduleUrl = string.Format("{0}/{1}/{2}", urlParts[1], urlParts[2], urlParts[3]);
					Rapid rapid = new Rapid();
					try
					{
						// A module that is read-only or view-only cannot take a new declaration,
						// so it is not returned.
						ModuleInfo module = new ModuleInfo(rapid.GetRobSymbolDynamic(moduleUrl));
						if (!module.IsReadOnly && !module.IsViewOnly)
						{
							validModuleUrl = start;
						}
					}
					catch (GeneralException)
					{
						// A suggested module that does not exist is left to the task search below.
					}
					finally
					{
						if (rapid != null)
							rapid.Dispose();
					}
				}
				// Reached when the suggested module was missing, not writable, or too short to
				// name a module; it needs at least a controller and a task.
				if (validModuleUrl == string.Empty && urlParts.Length >= 3)
                {
                    // Unlike the module lookup above, this url keeps the leading '/' and the first
                    // part.
                    string fromTask = string.Format("/{0}/{1}/{2}", urlParts[0], urlParts[1], urlParts[2]);
                    validModuleUrl = _getFirstValidWriteableModule(fromTask);
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(FILENAME, "GetValidDeclaringModule", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(FILENAME, "GetValidDeclaringModule", ex);
            }
            return validModuleUrl;
        }
        /// <summary>
        /// Returns the url of the first system module in the task that is neither read-only nor
        /// view-only, or else the first such task module, or String.Empty. System modules are
        /// always preferred, even when a writable task module comes earlier in the list.
        /// </summary>
        private static string _getFirstValidWriteableModule(string taskUrl)
        {
            string validModuleUrl = string.Empty;
            try
            {
                RobSymbolDynamic[] symList;
                Rapid rapid = new Rapid();
                try
                {
                    SearchPropertiesLimited searchProperties = new SearchPropertiesLimited();
                    searchProperties.Method = SymbolSearchMethod.SearchInTaskIncludeUsedModules;
                    searchProperties.Line = 0;
                    searchProperties.Column = 0;
                    searchProperties.StackFrame = 0;
                    searchProperties.Recursive = false;
                    searchProperties.OnlyUsed = false;
                    searchProperties.AliasEqualToBase = false;
                    searchProperties.EqualInReferenceContext = true;

                    // Both read-only and read-write symbols are asked for, so that every module is
                    // listed; writability is judged later from ModuleInfo.
                    searchProperties.ReadOnly = true;
                    searchProperties.ReadWrite = true;
                    searchProperties.LoopVariable = false;
                    searchProperties.Builtin = true;
                    searchProperties.Installed = true;
                    searchProperties.LocalVisibility = true;
                    searchProperties.GlobalVisibility = true;

                    searchProperties.Output = SymbolSearchOutput.Url | SymbolSearchOutput.Type | SymbolSearchOutput.Scope | SymbolSearchOutput.SearchPatternMatch;
                    // Only module declarations are asked for, yet the Type check below is still
                    // done on each symbol.
                    searchProperties.Types = SymbolType.ModuleDec;

                    // One search result serves both passes, so the modules are queried only once
                    // per call.
                    symList = rapid.SearchSymbolsAndGetProperties(searchProperties, String.Empty, String.Empty, taskUrl);

                    foreach (RobSymbolDynamic sym in symList)
                    {
                        if (sym.Type == SymbolType.ModuleDec)
                        {
                            ModuleInfo mod = new ModuleInfo(rapid.GetRobSymbolDynamic(sym.Url));
                            if ((mod.Type == ModuleType.SystemModule) && (!mod.IsReadOnly) && (!mod.IsViewOnly))
                            {
                                validModuleUrl = mod.Url;
                                break;
                            }
                        }
                    }
                    if (validModuleUrl == string.Empty)
                    {
                        // Second pass, used only when no writable system module was found.
                        foreach (RobSymbolDynamic sym in symList)
                        {
                            if (sym.Type == SymbolType.ModuleDec)
                            {
                                ModuleInfo mod = new ModuleInfo(rapid.GetRobSymbolDynamic(sym.Url));
                                if ((mod.Type == ModuleType.TaskModule) && (!mod.IsReadOnly) && (!mod.IsViewOnly))
                                {
                                    validModuleUrl = mod.Url;
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (rapid != null)
                        rapid.Dispose();
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(FILENAME, "_getFirstValidWriteableModule", exc);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(FILENAME, "_getFirstValidWriteableModule", ex);
            }
            return validModuleUrl;
        }
    }
}
