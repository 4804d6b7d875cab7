/*
 * Loads one tunnel's equipment rows as ESTunnelModel objects, filtered on tunnel_code.
 */
using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class ESTunnelModel : tunnel_equipment
    {
        public List<ESTunnelModel> GetESTunnelModel(string tunnelCode)
        {
            return Select<ESTunnelModel>("tunnel_code", tunnelCode);
        }
    }
}
