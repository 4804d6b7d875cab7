using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class ESPowerStationModel : power_station
    {
        public List<ESPowerStationModel> GetESPowerStationModel(string railPointCode)
        {
            return Select<ESPowerStationModel>("rail_point_code", railPointCode);
        }
    }

    public class ESPStationDitchModel : power_station_ditch
    {
        public List<ESPStationDitchModel> GetESPStationDitchModel(string railPointCode)
        {
            return Select<ESPStationDitchModel>("rail_point_code", railPointCode);
        }
    }

    /// <summary>
    /// The caller passes its power-system file's code, which for an ElectricSystemModel file is
    /// the rail point's code.
    /// </summary>
    public class ESPStationCableModel : power_station_cable
    {
        /// <summary>The row itself; its Update writes changed fields such as is_modified back.</summary>
        public power_station_cable Power_Station_Cable
        {
            get { return this; }
        }

        public List<ESPStationCableModel> GetESPStationCableModel(string railPointCode)
        {
            return Select<ESPStationCableModel>("rail_point_code", railPointCode);
        }
    }
}
