/*
 * Builds two standalone XML trees with LINQ to XML: a measurement record and an institution
 * record. GetMeasurementXml nests the device, the start time and the results, including end
 * pressures for left ankle, right ankle and arm and the deflation sample range, then one element
 * per recorded point. GetLocationXml flattens the institution's contact fields. Both stamp the
 * running assembly's version. Neither writes to disk; the caller decides where the returned
 * XElement goes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AbpiMdApp
{
	public class MeasurementExporter
	{
        /// <summary>
        /// Reads EndLeftAnklePressure, EndRightAnklePressure, EndBrachialPressure and
        /// MeasurementPoints without null checks, so each must be set before this is called.
        /// </summary>
        public static XElement GetMeasurementXml(MeasurementData data){
            // AppVersion comes from the executing assembly's version. Serial falls back to
            // "Unknown" when null. Date uses DateTime.ToString() with no format, so its text
            // follows the current culture.
            return new XElement("Measurement",
                                    new XElement("AppVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                                    new XElement("Device",
                                        new XElement("Serial", data.DeviceSerial ?? "Unknown")
                                    ),
                                    new XElement("Date", data.MeasureStart.ToString()),
                                    new XElement("Result",
                                        new XElement("LeftAbpi", data.LeftAbpi),
                                        new XElement("RightAbpi", data.RightAbpi),
                                        new XElement("HeartRate", data.HeartRate),
                                        new XElement("LeftPressure",
                                            new XElement("Systolic", data.EndLeftAnklePressure.SystolicPressure),
                                            new XElement("Diastolic", data.EndLeftAnklePressure.DiastolicPressure),
                                            new XElement("Mean", data.EndLeftAnklePressure.MeanPressure)
                                        ),
                                        new XElement("RightPressure",
                                            new XElement("Systolic", data.EndRightAnklePressure.SystolicPressure),
                                            new XElement("Diastolic", data.EndRightAnklePressure.DiastolicPressure),
                                            new XElement("Mean", data.EndRightAnklePressure.MeanPressure)
                                        ),
                                        new XElement("ArmPressure",
                                            new XElement("Systolic", data.EndBrachialPressure.SystolicPressure),
                                            new XElement("Diastolic", data.EndBrachialPressure.DiastolicPressure),
                                            new XElement("Mean", data.EndBrachialPressure.MeanPressure)
                                        ),
                                        new XElement("Deflation",
                                            new XElement("Start", data.DeflationStartSample),
                                            new XElement("End", data.DeflationEndSample)
                                        )
                                    ),
                                     new XElement("MeasurementPoints",
                                        data.MeasurementPoints.Select(point => {
                                                                    // The XElement constructor enumerates this Select at
                                                                    // once, giving one MeasurementPoint element per
                                                                    // point, in list order, each with Left, Right and
                                                                    // Arm pressures.
                                                                    return new XElement("MeasurementPoint",
                                                                        new XElement("Left", point.LeftAnklePressure),
                                                                        new XElement("Right", point.RightAnklePressure),
                                                                        new XElement("Arm", point.BrachialPressure)
                                                                    );
                                                }
                                            )
                                     )

                                );
        }
        
        /// <summary>
        /// Requires model.Institution to be non-null, since every field is read from it.
        /// </summary>
        public static XElement GetLocationXml(DocumentViewModel model)
        {
            // The three address lines are joined with "/"; a null part becomes an empty string, so
            // Address1 "A", a null Address2 and Address3 "C" give "A//C". A null Email, Web, Fax,
            // Phone or Title produces an empty element, because XElement ignores null content.
            return new XElement("Institution",
                                    new XElement("AppVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                                    new XElement("Data", 
                                            new XElement("Address", model.Institution.Address1 + "/" + model.Institution.Address2 + "/" + model.Institution.Address3)
                                    ),
                                    new XElement("Email", model.Institution.Email),
                                     new XElement("Website", model.Institution.Web),
                                      new XElement("Fax", model.Institution.Fax),
                                       new XElement("Phone", model.Institution.Phone),
                                       new XElement("Title", model.Institution.Title)

                                );
        } 
	}
}
