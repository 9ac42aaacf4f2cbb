/*
 * Holds one ICD diagnosis code, stored by protobuf-net as field 1, and derives a lookup key from
 * it. The static list offers the selectable codes, with "NONE" first. Equality and hashing use
 * only the code string, so two instances with the same code match in comparisons, dictionaries and
 * sets.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace AbpiMdApp.Report.Models
{
	[Serializable]
	[ProtoContract]
	public class ICDDiagnosisModel
	{
		[ProtoMember(1, IsRequired = false)]
		public string Code { get; set; }
		/// <summary>
		/// The key is the code with an "ICD_" prefix and dots turned into underscores: "E11.59"
		/// gives "ICD_E11_59". A null Code yields just "ICD_", because concatenating null adds
		/// nothing.
		/// </summary>
		public string Description { get => "ICD_" + Code?.Replace(".", "_"); }
		public static readonly List<string> ICDCodesList = new List<string>
		{
			ICDCodes.None,
			ICDCodes.E09_59,
			ICDCodes.E10_59,
			ICDCodes.E11_59,
			ICDCodes.E13_59,
			ICDCodes.I70_219,
			ICDCodes.I70_229,
			ICDCodes.I70_25,
			ICDCodes.I70_269,
			ICDCodes.I70_299,
			ICDCodes.I72_4,
			ICDCodes.I73_9,
		};
		public static class ICDCodes
		{
			public static readonly string E09_59 = "E09.59";
			public static readonly string E10_59 = "E10.59";
			public static readonly string E11_59 = "E11.59";
			public static readonly string E13_59 = "E13.59";
			public static readonly string I70_219 = "I70.219";
			public static readonly string I70_229 = "I70.229";
			public static readonly string I70_25 = "I70.25";
			public static readonly string I70_269 = "I70.269";
			public static readonly string I70_299 = "I70.299";
			public static readonly string I72_4 = "I72.4";
			public static readonly string I73_9 = "I73.9";
			public static readonly string None = "NONE";
		}

		public override string ToString()
		{
			// For "NONE" only the key "ICD_NONE" is returned; otherwise the code comes before its
			// key, as in "I73.9 ICD_I73_9".
			return (Code != ICDCodes.None) ? Code + " " + Description : Description;
		}

		public override bool Equals(object obj)
		{
			ICDDiagnosisModel ICD = obj as ICDDiagnosisModel;
			if (ICD == null) return false;
			// Ordinal string comparison, so two null codes count as equal.
			return string.Equals(Code, ICD.Code);
		}

		public override int GetHashCode()
		{
			// A null code hashes to 0, which matches Equals treating two null codes as equal.
			return Code?.GetHashCode() ?? 0;
		}
	}	
}
