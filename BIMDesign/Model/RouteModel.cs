/*
 * Wraps route rows as models and keeps each source row in Route, so fields without a model
 * counterpart stay reachable.
 */
using System.Collections.Generic;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    public class RouteModel : milavanModelBase
    {
        public route Route { get; set; }

        /// <summary>Rows of route with this rail_point_code; code = route_code, Name = route_name.</summary>
        public List<RouteModel> GetRouteModels(string railPointCode)
        {
            List<RouteModel> models = new List<RouteModel>();
            // Each call builds a new list from a fresh read and leaves this object's own fields
            // untouched.
            foreach (route row in route.GetList(new route().GetList(ProjectDb.Filter("rail_point_code", railPointCode))))
            {
                models.Add(new RouteModel { milavanCode = row.route_code, Name = row.route_name, Route = row });
            }
            return models;
        }
    }
}
