/*
 * Declares the abstract base that ProcessAdaptionsHelper instantiates by reflection from a
 * configured assembly and class name and casts each created instance to, plus an internal
 * interface exposing a declaration setup and the edited value.
 */
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	///    Contains data for TpsProcessAdaptions.
	/// </summary>
	public abstract class TpsProcessAdaptions {
		
		public enum ConvertOperation 
		{
			FromSIUnits,
			ToSIUnits,
		}

		public abstract void SetActiveScope( string task, string dataType);
		public abstract bool FilterDataItem(RapidDataDefinition rdd);
		public abstract string FilterValueString(RapidDataDefinition rdDefinition);
		public abstract string FilterValueString(RapidDataInfo rdInfo);
		/// <summary>
		/// The op value selects whether the conversion goes into or out of SI units.
		/// </summary>
		public abstract string ConvertData(RapidDataDefinition rdd, ConvertOperation op);
		public abstract string GetUnit(RapidDataDefinition rdd);
	}
	internal interface ITpsCtrlRapidDataEditValueInternal 
	{
		void InitDecl(RapidDataInfo rInfo, string displayName);
		string NewValue { get; }
	}
}
