/*
 * Exposes the patient fields of a pending test request for display, each read again from
 * InputRequest on every get.
 */
using System;
using GDTParser.V21;

namespace AbpiMdApp.GDT
{
    /// <summary>
    /// The pending test request as the GDT pop-up shows it.
    /// </summary>
    public class NewTestRequestObjectViewModel
    {
        public NewTestRequestObject InputRequest { get; set; }

        /// <summary>
        /// Null while InputRequest is null, as are the other pass-through properties.
        /// </summary>
        public string PatientName => InputRequest?.PatientName;

        public string PatientFirstName => InputRequest?.PatientFirstName;

        public DateTime? PatientDateOfBirth => InputRequest?.PatientDateOfBirth;

        public string PatientSex
        {
            get
            {
                // A null request or any value other than "1" or "2" falls to the localized
                // "Undefined" text.
                switch (InputRequest?.PatientSex)
                {
                    case "1": return Localization.Get("Male");
                    case "2": return Localization.Get("Female");
                    default: return Localization.Get("Undefined");
                }
            }
        }

        public string PatientNumberOrLabel => InputRequest?.PatientNumber;
    }
}
