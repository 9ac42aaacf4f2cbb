/*
 * Defines "RF_"-prefixed keys for patient risk factors and a model that fills an observable
 * collection with one unchecked entry per key. The model's key list holds eight of the nine keys;
 * PreviousCVDorCAD is not included. Each RiskFactor is a plain object without change notification,
 * so only adding or removing entries is observable.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AbpiMdApp.Report.Models
{
	public static class RiskFactors
	{
		public static readonly string Smoking = "RF_Smoking";
		public static readonly string HighCholesterol = "RF_HighCholesterol";
		public static readonly string HeartDisease = "RF_HeartDisease";
		public static readonly string Diabetes = "RF_Diabetes";
		public static readonly string IncreasedBodyweight = "RF_IncreasedBodyweight";
		public static readonly string PreviousCVDorCAD = "RF_PreviousCVDorCAD";
		public static readonly string HighBloodPressure = "RF_HighBloodPressure";
		public static readonly string PreviousCVEvent = "RF_PreviousCVEvent";
		public static readonly string Above65 = "RF_AgeAbove65";
	}


	public class RiskFactorsModel
	{
		/// <summary>
		/// A new list is built on every read. Its order sets the order of entries in the
		/// collection.
		/// </summary>
		private List<string> RiskFactorKeys
		{
			get
			{
				return new List<string>
				{
					RiskFactors.Smoking,
					RiskFactors.HighCholesterol,
					RiskFactors.HeartDisease,
					RiskFactors.Diabetes,
					RiskFactors.IncreasedBodyweight,
					RiskFactors.PreviousCVEvent,
					RiskFactors.HighBloodPressure,
					RiskFactors.Above65,
				};
			}
		}
		public ObservableCollection<RiskFactor> RiskFactorCollection { get; set; } = new ObservableCollection<RiskFactor>();

		public RiskFactorsModel()
		{
			foreach (string code in RiskFactorKeys)
			{
				// Each entry's Name is the key itself, and Present starts as false.
				RiskFactorCollection.Add(new RiskFactor { Name = code, Present = false });
			}
		}

		public class RiskFactor
		{
			public bool Present { get; set; }
			public string Name { get; set; }
		}
	}
}
