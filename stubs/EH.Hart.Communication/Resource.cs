// Stand-in for the outside EH.Hart.Communication library: the unit codes of the HART common
// tables with their texts. Codes 170-219 depend on the device variable classification.
using System.Collections.Generic;

namespace EH.Hart.Communication.Resource
{
    public class DeviceVariableClassificationElement
    {
        public DeviceVariableClassificationElement(byte classification, byte unitsCode, string description)
        {
            Classification = classification;
            UnitsCode = unitsCode;
            Description = description;
        }

        public byte Classification { get; private set; }
        public byte UnitsCode { get; private set; }
        public string Description { get; private set; }
    }

    public class DeviceVariableClassificationElementList : List<DeviceVariableClassificationElement>
    {
        /// <summary>
        /// This stub lists only part of the HART common unit table. A code absent from this list or
        /// from ByClassification, such as 54, gives null from either Find method.
        /// </summary>
        private static readonly string[] Universal =
        {
            "1=inH2O", "2=inHg", "3=ftH2O", "4=mmH2O", "5=mmHg", "6=psi", "7=bar", "8=mbar", "9=g/cm2", "10=kg/cm2",
            "11=Pa", "12=kPa", "13=torr", "14=atm", "15=ft3/min", "16=gal/min", "17=l/min", "18=ImpGal/min", "19=m3/h",
            "20=ft/s", "21=m/s", "22=gal/s", "23=Mgal/d", "24=l/s", "25=Ml/d", "26=ft3/s", "27=ft3/d", "28=m3/s", "29=m3/d",
            "30=ImpGal/h", "31=ImpGal/d", "32=°C", "33=°F", "34=°R", "35=K", "36=mV", "37=Ohm", "38=Hz", "39=mA",
            "40=gal", "41=l", "42=ImpGal", "43=m3", "44=ft", "45=m", "46=bbl", "47=in", "48=cm", "49=mm", "50=min",
            "51=s", "52=h", "53=d", "57=%", "58=V", "59=pH", "60=g", "61=kg", "62=t", "63=lb", "66=mS/cm", "67=µS/cm",
            "68=N", "69=Nm", "70=g/s", "71=g/min", "72=g/h", "73=kg/s", "74=kg/min", "75=kg/h", "91=g/cm3", "92=kg/m3",
            "130=ft3/h", "131=m3/min", "138=l/h", "139=ppm", "237=MPa", "238=inH2O (4°C)", "239=mmH2O (4°C)",
            "250=Not Used", "251=None", "252=Unknown", "253=Special"
        };

        /// <summary>Pairs of classification and code in the classification-dependent range.</summary>
        private static readonly string[] ByClassification =
        {
            "65:170=Pa abs", "65:171=kPa abs", "65:172=bar abs", "66:170=m3/min", "66:171=l/s", "81:170=mg/l", "81:171=%sat"
        };

        public void Initialize()
        {
            Clear();
            foreach (var entry in Universal)
            {
                var parts = entry.Split(new[] { '=' }, 2);
                Add(new DeviceVariableClassificationElement(0, byte.Parse(parts[0]), parts[1]));
            }
            foreach (var entry in ByClassification)
            {
                var parts = entry.Split(new[] { '=' }, 2);
                var key = parts[0].Split(':');
                Add(new DeviceVariableClassificationElement(byte.Parse(key[0]), byte.Parse(key[1]), parts[1]));
            }
        }

        public bool IsUnitCodeUniversal(byte unitsCode)
        {
            return unitsCode < 170 || unitsCode > 219;
        }

        public DeviceVariableClassificationElement FindDeviceVariableClassificationElement(byte classification, byte unitsCode)
        {
            return Find(e => e.UnitsCode == unitsCode && (IsUnitCodeUniversal(unitsCode) || e.Classification == classification));
        }

        public DeviceVariableClassificationElement FindDeviceVariableClassificationElement(byte unitsCode)
        {
            return Find(e => e.UnitsCode == unitsCode);
        }
    }
}
