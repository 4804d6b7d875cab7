/*
 * Turns the tunnel rows of one rail point into the shared model-base list. Each row becomes a
 * TunnelModel that carries the tunnel code as milavanCode, plus the name, the route code and the
 * row itself.
 */
using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class TunnelModel : milavanModelBase
    {
        public string RouteCode { get; set; }

        public tunnel Tunnel { get; set; }

        /// <summary>Rows of tunnel with this rail_point_code; code = tunnel_code.</summary>
        public override List<milavanModelBase> GetModelBases(string railPointCode)
        {
            List<milavanModelBase> models = new List<milavanModelBase>();
            foreach (tunnel row in tunnel.GetList(new tunnel().GetList(ProjectDb.Filter("rail_point_code", railPointCode))))
            {
                models.Add(new TunnelModel { milavanCode = row.tunnel_code, Name = row.tunnel_name, RouteCode = row.route_code, Tunnel = row });
            }
            return models;
        }
    }
}
