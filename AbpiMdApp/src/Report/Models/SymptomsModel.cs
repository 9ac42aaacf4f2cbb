/*
 * Defines symptom keys and a model that fills an observable collection with one entry per key, all
 * marked absent. Each entry can also hold free text and left/right flags for four body regions.
 * Entries follow the key list's order, so Gangrene comes second, not in the order the keys are
 * declared.
 */
using AbpiMdApp.Report.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AbpiMdApp.Report.Models
{
	public static class Symptoms
	{
		public static readonly string IntermittentCloudication = "Symptom_IntermittentCloudication";
		public static readonly string RestPain = "Symptom_RestPain";
		public static readonly string Numbness = "Symptom_Numbness";
		public static readonly string Ulceration = "Symptom_Ulceration";
		public static readonly string Gangrene = "Symptom_Gangrene";
	}

	public class SymptomsModel
	{
		private List<string> SymptomKeys
		{
			get
			{
				return new List<string>
				{
					Symptoms.IntermittentCloudication,
					Symptoms.Gangrene,
					Symptoms.Numbness,
					Symptoms.RestPain,
					Symptoms.Ulceration
				};
			}
		}

		public ObservableCollection<Symptom> SymptomCollection { get; set; } = new ObservableCollection<Symptom>();

		public SymptomsModel()
		{
			foreach (string code in SymptomKeys)
			{
				SymptomCollection.Add(new Symptom { Name = code, Present = false });
			}
		}

		/// <summary>
		/// A plain object without change notification, so bindings do not learn when its flags
		/// change.
		/// </summary>
		public class Symptom
		{
			public bool Present { get; set; }
			public string Name { get; set; }
			public string OtherString { get; set; }
			public bool Buttocks_Left { get; set; }
			public bool Buttocks_Right { get; set; }
			public bool Thigh_Left { get; set; }
			public bool Thigh_Right { get; set; }
			public bool Calf_Left { get; set; }
			public bool Calf_Right { get; set; }
			public bool Foot_Left { get; set; }
			public bool Foot_Right { get; set; }
			/// <summary>
			/// Computed on each read. If only Calf_Right is true, the result is true; if all eight
			/// flags are false, it is false.
			/// </summary>
			public bool IsSelected => Buttocks_Left || Buttocks_Right || Thigh_Left || Thigh_Right || Calf_Left || Calf_Right || Foot_Left || Foot_Right;
		}
	}
}
