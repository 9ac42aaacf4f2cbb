/*
 * Extends MeasurementData with arm-selection fields for reports. Building one from a
 * MeasurementData copies the base data through EntityHelper. Clone reuses that constructor and
 * then sets the three arm fields itself.
 */
using static AbpiMdApp.Extensions;
using ProtoBuf;
using System;

namespace AbpiMdApp.Report
{
	[Serializable]
	[ProtoContract]
	public class ReportMeasurementData : MeasurementData, ICloneable
	{
		public ReportMeasurementData(MeasurementData source)
			: base()
		{
			// Copies the source's MeasurementData members into this new instance.
			EntityHelper<MeasurementData, ReportMeasurementData>.Copy(source, this);
		}

		public ReportMeasurementData()
			: base()
		{
		}

		/// <summary>
		/// These arm fields have no ProtoMember attribute, so protobuf-net leaves them out when it
		/// serializes this contract.
		/// </summary>
		private bool isLeftArmMeasurement;
		public bool IsLeftArmMeasurement
		{
			get
			{
				return isLeftArmMeasurement;
			}

			set
			{
				isLeftArmMeasurement = value;
			}
		}

		private bool isRightArmMeasurement;
		public bool IsRightArmMeasurement
		{
			get
			{
				return isRightArmMeasurement;
			}

			set
			{
				isRightArmMeasurement = value;
			}
		}

		private string armUsed;
		public string ArmUsed
		{
			get
			{
				return armUsed;
			}

			set
			{
				armUsed = value;
			}
		}

		public object Clone()
		{
			// The copy constructor handles the base data; the initializer carries over the
			// report-only fields.
			return new ReportMeasurementData(this)
			{
				IsLeftArmMeasurement = this.IsLeftArmMeasurement,
				IsRightArmMeasurement = this.IsRightArmMeasurement,
				ArmUsed = this.ArmUsed,
			};
		}
	}
}
