/*
 * Holds a request's numeric identifiers, descriptive strings, a timestamp and a numeric value, and
 * renders them as an XML document with one Service element under root, carrying one attribute per
 * field.
 */
using System;
using System.Security;

using Logging;

namespace ELRINEX
{
    public class RalletixRequest
    {
        public enum SectorType : uint
        {
            Law = 0,
            Private = 1,
            Apartment = 2
        }
        public UInt32 FirmaId = 0;
        public UInt32 SectorId = 0;
        public UInt32 AccountId = 0;
        public String Consumer;
        public String Adress;
        public String Objects;
        public String Place;
        public String SerialNumber;
        public String Modem;
        public String ModemType;
        public DateTime DtDate;
        public Double NPok = 0.0;

        public string toStringXML()
        {
            // This is a composite format template, so any literal brace added to it must be
            // doubled; the doubled quotes become single quotes in the verbatim string.
            string _return =
@"<?xml version=""1.0""  ?>
        <root>
             <Service 
                    FirmaId=""{0}"" 
                    SectorId=""{1}"" 
                    AccountId=""{2}"" 
                    Consumer=""{3}"" 
                    Adress=""{4}"" 
                    Objects=""{5}"" 
                    Place=""{6}"" 
                    SerialNumber=""{7}"" 
                    Modem=""{8}"" 
                    ModemType=""{9}"" 
                    DtDate=""{10}"" 
                    NPok=""{11}"" 
               />
        </root>";
            // Only the string fields pass through SecurityElement.Escape, so characters such as
            // ampersands or quotes cannot break the attribute values; NPok rounds to one decimal
            // place in the current culture, so 12.34 gives "12.3" and 7 gives "7.0".
            _return = String.Format(_return,
                FirmaId,
                SectorId,
                AccountId,
                SecurityElement.Escape(Consumer),
                SecurityElement.Escape(Adress),
                SecurityElement.Escape(Objects),
                SecurityElement.Escape(Place),
                SecurityElement.Escape(SerialNumber),
                SecurityElement.Escape(Modem),
                SecurityElement.Escape(ModemType),
                DtDate.ToString("dd.MM.yyyy HH:mm:ss"),
                String.Format("{0:0.0}", NPok));
            return _return;
        }
    }
}
