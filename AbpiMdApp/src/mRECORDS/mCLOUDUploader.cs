/*
 * Turns a measurement into an anonymous JSON body and posts it with the login's bearer token,
 * blocking until the reply arrives; every failure, from a timeout to a missing patient or PWVData,
 * ends as false.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// Sends measurements to the cloud, on behalf of the logged-in user's working group.
    /// </summary>
    public static class mCLOUDUploader
    {
        /// <summary>
        /// Posts the measurement's results, patient and points; true when the cloud stored it.
        /// </summary>
        public static bool TryUploadMeasurement(mRECORDSLoginViewModel login, MeasurementData measurement)
        {
            try
            {
                // A fresh client per upload, built from ServerUrl with a 30-second timeout and
                // disposed afterwards.
                using (var client = mRECORDSLoginViewModel.CreateClient(TimeSpan.FromSeconds(30)))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.UserToken);
                    // Named members become the JSON names as written, unnamed ones take the name
                    // of the property they copy; ownerId is null when no group is chosen, and each
                    // point becomes a three-number array in the order brachial, left ankle, right
                    // ankle.
                    var body = new
                    {
                        ownerId = login.WorkingGroupViewModel.SelectedWorkingGroup?.OwnerId,
                        id = measurement.Id,
                        measureStart = measurement.MeasureStart,
                        deviceSerial = measurement.DeviceSerial,
                        patient = new
                        {
                            measurement.Patient.FirstName,
                            measurement.Patient.LastName,
                            measurement.Patient.IdNumber,
                            measurement.Patient.DateOfBirth,
                            gender = measurement.Patient.Gender?.Value,
                            measurement.Patient.Height
                        },
                        results = new
                        {
                            brachial = measurement.EndBrachialPressure,
                            leftAnkle = measurement.EndLeftAnklePressure,
                            rightAnkle = measurement.EndRightAnklePressure,
                            measurement.LeftAbpi,
                            measurement.RightAbpi,
                            measurement.HeartRate,
                            errors = measurement.MeasurementErrors,
                            cfPWV = measurement.PWVData.PWVValue,
                            baPWV = measurement.PWVData.baPWVValue
                        },
                        points = measurement.MeasurementPoints.Select(p => new[] { p.BrachialPressure, p.LeftAnklePressure, p.RightAnklePressure })
                    };
                    // .Result blocks the caller; only a success status counts as stored, any other
                    // status also gives false.
                    return client.PostAsJsonAsync("api/measurements", body).Result.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
