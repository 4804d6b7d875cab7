/*
 * Each of the six classes extends one table row type from the DB namespace and adds a single
 * query. The query returns the rows of that table whose ESstationCode column equals the given
 * station code. Each row is typed as the model class itself, so callers get model objects rather
 * than bare rows.
 */
using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class ESEquipmentModel : es_equipment
    {
        /// <summary>
        /// The object this is called on only gives access to the inherited Select. The column name
        /// is a literal, so it has to match the table's column exactly. The same pattern repeats in
        /// the five classes below.
        /// </summary>
        public List<ESEquipmentModel> GetESEquipmentModel(string stationCode)
        {
            return Select<ESEquipmentModel>("ESstationCode", stationCode);
        }
    }

    public class ESSiteModel : es_site
    {
        public List<ESSiteModel> GetESSiteModel(string stationCode)
        {
            return Select<ESSiteModel>("ESstationCode", stationCode);
        }
    }

    public class ESIndoorModel : es_indoor
    {
        public List<ESIndoorModel> GetESIndoorModel(string stationCode)
        {
            return Select<ESIndoorModel>("ESstationCode", stationCode);
        }
    }

    public class ESDitchModel : es_ditch
    {
        public List<ESDitchModel> GetESDitchModel(string stationCode)
        {
            return Select<ESDitchModel>("ESstationCode", stationCode);
        }
    }

    public class ESDitchNodeModel : es_ditch_node
    {
        public List<ESDitchNodeModel> GetESDitchNodeModel(string stationCode)
        {
            return Select<ESDitchNodeModel>("ESstationCode", stationCode);
        }
    }

    public class ESCableModel : es_cable
    {
        public List<ESCableModel> GetESCableModel(string stationCode)
        {
            return Select<ESCableModel>("ESstationCode", stationCode);
        }
    }
}
