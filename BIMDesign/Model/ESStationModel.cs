/*
 * Offers a rail point's substations as models for the create-model dialog, each coded by its
 * substation code.
 */
using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class ESStationModel : milavanModelBase
    {
        /// <summary>Rows of es_station with this rail_point_code; the code is ESstationCode.</summary>
        public override List<milavanModelBase> GetModelBases(string railPointCode)
        {
            List<milavanModelBase> models = new List<milavanModelBase>();
            // No matching substation gives an empty list, so the dialog shows no items.
            foreach (es_station row in es_station.GetList(new es_station().GetList(ProjectDb.Filter("rail_point_code", railPointCode))))
            {
                models.Add(new ESStationModel { milavanCode = row.ESstationCode, Name = row.ESstationName });
            }
            return models;
        }
    }
}
