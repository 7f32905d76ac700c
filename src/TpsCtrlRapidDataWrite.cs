using System;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	///    Writes a new value to a RAPID data object.
	///    
	///	This control calls into the Write method of the RAPID data object and
	///	passes any errors on through ExceptionHelp.
	/// </summary>
	public class TpsCtrlRapidDataWrite : TpsCtrlRapidDataUILess
	{
		private string _newValue;
		private RapidData.ValueType _valueType;

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="rapidData">The rapid data object that will get the new value.</param>
		/// <param name="newValue">The new value that is to be set.</param>
		/// <param name="valueType">This shows weather the rapid variable is a value or a persistent.</param>
		public TpsCtrlRapidDataWrite(RapidData rapidData, string newValue, RapidData.ValueType valueType)
		{
			// The constructor only stores the arguments; nothing reaches the controller until
			// DoAction runs.
			try
			{
				Init(rapidData);
				_newValue = newValue;
				_valueType = valueType;
			}
			catch (GeneralException ex)
			{
				// GeneralException is passed through as is, and any other exception is wrapped, so
				// callers always see the helper's exception type.
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataWrite", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataWrite", ex);
			}
		}
			
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="rapidDataInfo">The rapid data object that will get the new value.</param>
		/// <param name="newValue">The new value that is to be set.</param>
		/// <param name="valueType">This shows weather the rapid variable is a value or a persistent.</param>
		public TpsCtrlRapidDataWrite(RapidDataInfo rapidDataInfo, string newValue, RapidData.ValueType valueType)
		{
			// Same as the RapidData constructor, but Init takes the data info.
			try
			{
				Init(rapidDataInfo);
				_newValue = newValue;
				_valueType = valueType;
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidDataWrite", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidDataWrite", ex);
			}
		}

		#region Methods

		/// <summary>
		/// This function will alter the value of the RapidData variable.
		/// </summary>
		/// <param name="retry">This parameter specifies whether RapidDataWrite will
		/// retry to perform the write operation. I most occasions this parameter is 
		/// set to false.</param>
		protected override void DoAction(bool retry)
		{
			try
			{
				// With no data object, nothing is written and no error is raised.
				if(_rapidData != null)
				{
					// A retry writes the data object again without the new value or value type, so
					// it relies on a previous non-retry write having staged them.
					if(retry)
					{
						_rapidData.Write(true);
					}
					else
					{
						_rapidData.Write(_newValue, _valueType);
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "DoAction", ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "DoAction", ex);
			}
		}
		#endregion
	}
}
