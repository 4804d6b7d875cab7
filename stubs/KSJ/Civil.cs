// Replacement of the KSJ SDK's civil helpers: corridor feature lines, broken-chain stations and the domain-model space.
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.DgnPlatformNET;
using KSJ.SDK.DomainModel.Feature;

namespace KSJ.SDK.CivilCorridor
{
    public static class CorridorUtil
    {
        public static LinearEntity3d GetFeatureLineFromName(Corridor corridor, string name)
        {
            return corridor.FeatureLines.Find(f => f.Name == name);
        }
    }

    public static class AlignmentDLUtil
    {
        /// <summary>The distance along the alignment of a station string such as "DK0+120".</summary>
        public static double GetDisFromBreakS(LinearEntity2dInPlan alignment, string station)
        {
            return StationEquationTools.GetDistanceFromStationString(alignment, station);
        }
    }
}

namespace KSJ.SDK.DomainModel.Feature
{
    /// <summary>The space that holds a model's civil objects.</summary>
    public class KSJObjectSpace
    {
        public KSJObjectSpace(DgnModel model)
        {
            Model = model;
        }

        public DgnModel Model { get; private set; }
    }
}

namespace KSJ.SDK.DomainModel
{
    public static class KSJDomainModelManager
    {
        public static void DeleteKSJObject(KSJObjectSpace objectSpace, LinearEntity entity)
        {
            objectSpace.Model.Civil.Alignments.Remove(entity as LinearEntity2dInPlan);
        }
    }
}
