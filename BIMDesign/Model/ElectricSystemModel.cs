using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class ElectricSystemModel : milavanModelBase
    {
        /// <summary>One model whose code is the rail point's code, named after the rail point.</summary>
        public override List<milavanModelBase> GetModelBases(string railPointCode)
        {
            List<milavanModelBase> models = new List<milavanModelBase>();
            rail_point row = new rail_point();
            if (row.GetModel(railPointCode))
            {
                models.Add(new ElectricSystemModel { milavanCode = row.rail_point_code, Name = row.rail_point_name + "电力系统" });
            }
            return models;
        }
    }
}
