/*
 * Builds 3D cable-ditch solids for the active substation file and cuts them out of that file's
 * foundation solid. For each ditch row it reads the ditch's node rows and splits them into left
 * and right centerline point lists, which become straight or arc paths. From these paths it sweeps
 * a base slab, end faces, side walls, cover seats, a ditch-volume solid and, along temporary
 * alignments, rack cells. After all ditches are built, each ditch's solids are united with those
 * of one intersecting ditch and subtracted from the foundation element, which is then replaced.
 * The whole run happens once from OnInstall, and any exception ends it with an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Bentley.GeometryNET;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.CifNET.LinearGeometry;

using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.PlatformNET.ItemType;
using KSJ.SDK.MstnNet;
using KSJ.SDK.DomainModel;
using KSJ.SDK.DomainModel.Feature;

using milavan.BIMDesign.Core;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.DB;

/*************
 * 放置变电所沟槽
 * *************/

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// Key-in command that does its work in a single pass when installed, with no data-point
    /// stages, so the state-machine overrides below are left empty.
    /// </summary>
    class PlaceESDitchCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Shared by KeyIn and the static KeyInCommand, so the command is registered and invoked by
        /// code through the same string.
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESDitch";
        /// <summary>
        /// 构造函数
        /// </summary>
        public PlaceESDitchCommand() : base("PlaceESDitch")
        {
        }

        /// <summary>
        /// 命令重启之前的操作
        /// </summary>
        protected override void OnBeforeRestartCommand()
        {
        }

        /// <summary>
        /// 命令关键字
        /// </summary>
		protected override string KeyIn
		{
			get { return COMMAND_STRING; }
		}
        /// <summary>
        /// 命令字字符串
        /// </summary>
		public static string KeyInCommand
		{
			get
			{
				return COMMAND_STRING;
			}
		}

        /// <summary>
        /// 命令退出之前的操作
        /// </summary>
		protected override void OnExit()
		{
        }

        /// <summary>
        /// 处理命令初始化
        /// </summary>
        /// <param name="unparsedParams">命令初始化参数</param>
        protected override void ProcessInstallParams(string unparsedParams)
        {
        }

        /// <summary>
        /// 移动命令状态，进入下一个状态
        /// </summary>
        protected override void MoveToNextState()
        {//按下Reset键时被调用，为命令状态机提供向下一个状态转移的信号
        }

        /// <summary>
        /// 在外部调用KeyIn执行
        /// </summary>
        protected override bool OnInstall()
        {
            // Prerequisites must be set before the model is read and written in PersistForState.
            base.SetPrerequisites(true);

            // All placement happens synchronously here, before Exit, so the command collects no
            // user input.
            PersistForState();

            // Exit runs right after the build, so one key-in produces one complete rebuild of the
            // ditches.
            Exit();

            return true;
        }

        /// <summary>
        /// 执行命令逻辑，重新启用一下命令操作
        /// </summary>
        private void PersistForState()
        {
            // One try block covers every ditch, so a failure part way leaves the earlier ditches'
            // elements in the model and skips the foundation subtraction.
            try
            {
                // With no active rail point there is nothing to build, and the method returns
                // silently.
                NavRailPointObject activeRailPoint = ProjectManager.Instance.ActiveRailPoint;
                if (activeRailPoint == null)
                    return;
                // The electric file linked to the active DGN supplies milavanCode, the key that
                // every database query below filters by.
                NavFileObject theElectricFile = activeRailPoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.Zdb);
                // An empty code would select no rows, so the run stops here instead.
                if (theElectricFile == null || string.IsNullOrEmpty(theElectricFile.milavanCode))
                    return;

                List<Element> elements = Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList();
                List<string> strLog = new List<string>();

                // Ditch rows drive the main loop: one pass per row, in the order returned.
                List<ESDitchModel> ditchModels = new ESDitchModel().GetESDitchModel(theElectricFile.milavanCode);

                int count = 0;

                // Stays null unless an item type with Code "基础-1" exists; the subtraction at the
                // end needs this element.
                Element foundationRefElement = null;
                List<ElectricPrjItemType> itemTypes = new List<ElectricPrjItemType>();
                // Each item-type instance in the active model is wrapped and detached, then kept
                // in itemTypes for lookups by Code.
                foreach ( var instance in KSJItemType.FindAllInstance<ElectricPrjItemType>(Session.Instance.GetActiveDgnModel()) )
                {
                    ElectricPrjItemType ditem = new ElectricPrjItemType(instance);
                    ditem.Detach();
                    itemTypes.Add(ditem);
                }
                // If several instances share the code, Find takes the first.
                ElectricPrjItemType foundation = itemTypes.Find(x => x.Code == "基础-1");
                if (foundation != null)
                    foundationRefElement = foundation.ItemTypeElement;
                // Returning before StartProgressBar means no progress bar is opened when no
                // foundation exists.
                if (foundationRefElement == null)
                    return;
                // The bar's range is the ditch count; UpdateProgressBar reports count, which also
                // rises for ditches skipped below.
                KSJProgressBar.StartProgressBar("正在放置变电所沟槽……", 0, ditchModels.Count);


                ESIndoorModel aIndoorModel = new ESIndoorModel();
                // Indoor rows are loaded once; only the first row's EquipmentCode is used, for
                // every ditch that names a room.
                List<ESIndoorModel> indoorModels = aIndoorModel.GetESIndoorModel(theElectricFile.milavanCode);
                List<Element> allDitchElements = new List<Element>();
                // Maps each ditch's DitchNameNo to its walls, end faces and volume solid for the
                // intersection step; a repeated DitchNameNo makes Add throw, which the catch
                // reports.
                Dictionary<string, List<Element>> aDictionary = new Dictionary<string, List<Element>>();

                // All node rows are loaded once and filtered per ditch, instead of querying for
                // each ditch.
                List<ESDitchNodeModel> allNodes = new ESDitchNodeModel().GetESDitchNodeModel(theElectricFile.milavanCode);

                foreach (ESDitchModel ditchModel in ditchModels)
                {
                    count++;

                    // Node order in this list is the order the path points follow, so consecutive
                    // nodes become consecutive segments.
                    List<ESDitchNodeModel> nodes = allNodes.FindAll(x => x.DitchNameNo == ditchModel.DitchNameNo);
                    if (nodes.Count == 0)
                        continue;

                    distribute_station_ditch_type ditchType = new distribute_station_ditch_type();
                    // GetModel fills ditchType from the type row numbered DitchTypeNo;
                    // wall_height, baseboard_thickness, cover_base_height and cover_thickness are
                    // read with .Value later, so a missing one throws.
                    ditchType.GetModel(ditchModel.DitchTypeNo);
                    if (ditchType == null)
                        continue;

                    Element foundationElement = null;
                    // Room-relative placement is used only when the ditch names a room and indoor
                    // rows exist; otherwise node coordinates are taken as absolute.
                    if ( !string.IsNullOrEmpty(ditchModel.DitchRoom) && indoorModels.Count > 0 )
                    {
                        // The element found here holds the cell named by DitchRoom, whose base
                        // point becomes the origin for this ditch's nodes.
                        ElectricPrjItemType eItem = itemTypes.Find(x => x.Code == indoorModels[0].EquipmentCode );
                        if (eItem != null)
                            foundationElement = eItem.ItemTypeElement;
                    }

                    List<DPoint3d> leftPoint3ds = new List<DPoint3d>();
                    List<DPoint3d> rightPoint3ds = new List<DPoint3d>();

                    List<string> leftRs = new List<string>();
                    List<string> rightRs = new List<string>();

                    List<Element> elementRails = new List<Element>();
                    bool beginLeft = false;
                    bool beginRight = false;
                    int leftCount = -1;
                    // Walks the nodes once to collect the begin/end flags and sort each point into
                    // the left or right list.
                    foreach ( ESDitchNodeModel node in nodes )
                    {
                        leftCount++;
                        // BeginEnd 1 on any node requests a head end face, and 2 a tail end face;
                        // both faces are later built from the left path.
                        if (node.BeginEnd == 1)
                            beginLeft = true;
                        if (node.BeginEnd == 2)
                            beginRight = true;

                        // Default point is Mid plus Offset with zero Z; for example MidX 10 and
                        // OffsetX 0.5 give X 10.5.
                        DPoint3d nodePoint = new DPoint3d( node.MidX + node.OffsetX, node.MidY + node.OffsetY );
                        if ( foundationElement != null )
                        {
                            // Inside a room the same sums are added to the room cell's base point,
                            // and Z comes from that base point.
                            DPoint3d basePoint = MSUtil.GetBasePointOfCellByCellName(foundationElement, ditchModel.DitchRoom);
                            nodePoint = new DPoint3d(basePoint.X + node.MidX + node.OffsetX, basePoint.Y + node.OffsetY + node.MidY, basePoint.Z);
                        }

                        // Only node numbers with exactly three '-' separated parts are used; the
                        // middle part "1" means left, any other value right, so "A-1-2" goes left
                        // and "A-2-2" goes right.
                        string[] nodeStr = node.NodeNo.Split(new char[] { '-' });
                        if (nodeStr.Length == 3)
                        {
                            //左侧
                            if (nodeStr[1] == "1")
                            {
                                leftPoint3ds.Add(nodePoint);
                                // SideType and radius are packed as "SideType~radius" so the
                                // segment loop can read both back for the node that starts a
                                // segment.
                                leftRs.Add(node.SideType.ToString() + "~" + node.radius.ToString());
                            }
                            else
                            {
                                rightPoint3ds.Add(nodePoint);
                                rightRs.Add(node.SideType.ToString() + "~" + node.radius.ToString());
                            }
                        }
                    }

                    // Built from segment geometry: arc segments add their stroked vertices,
                    // straight ones add their two end points.
                    List<DPoint3d> leftPathPoints = new List<DPoint3d>();
                    List<LinearElement> linearss = new List<LinearElement>();
                    // Segment i runs from node i to node i+1, so n left nodes give n-1 segments,
                    // and a single node gives none.
                    for (int i = 0; i < leftPoint3ds.Count - 1; i++)
                    {
                        // Strings that do not split into exactly two parts produce no segment,
                        // leaving a gap in the point list.
                        string[] strs = leftRs[i].Split(new char[] { '~' });
                        if (strs.Length == 2)
                        {
                            double r = 0;
                            double.TryParse(strs[1], out r);
                            // A radius that is zero, negative or unparsable leaves r at 0 or below
                            // and the segment becomes a straight line.
                            if ( r > 0 )
                            {
                                int sign = 0;
                                // SideType above zero selects Hand.Right, while zero, negative or
                                // unparsable selects Hand.Left, choosing which way the arc bulges.
                                int.TryParse(strs[0], out sign);
                                Hand hand = Hand.Left;
                                if (sign > 0)
                                    hand = Hand.Right;

                                // The arc is defined by its two end nodes and radius r, so r must
                                // be at least half the chord for such an arc to exist.
                                CircularArc aCircularArc = CircularArc.Create4(leftPoint3ds[i], leftPoint3ds[i + 1], r, hand);
                                // Stroking in 0.1 steps turns the arc into points; adjacent
                                // segments share an end point that Distinct removes later.
                                leftPathPoints.AddRange(aCircularArc.StrokeByStep(0.1, StrokingByStepMethod.ByIncrement).GetVertices().ToList());

                                if ( !(leftPoint3ds[0].Y > rightPoint3ds[0].Y || leftPoint3ds[0].X > rightPoint3ds[0].X) )
                                    continue;

                                linearss.Add(aCircularArc);
                            }
                            else
                            {
                                Line aLine = new Line(leftPoint3ds[i], leftPoint3ds[i + 1]);
                                leftPathPoints.Add(leftPoint3ds[i]);
                                leftPathPoints.Add(leftPoint3ds[i + 1]);

                                if (!(leftPoint3ds[0].Y > rightPoint3ds[0].Y || leftPoint3ds[0].X > rightPoint3ds[0].X))
                                    continue;

                                linearss.Add(aLine);
                            }
                        }
                    }
                    // Distinct drops exactly repeated points, such as one segment's end equal to
                    // the next segment's start, and keeps first-seen order.
                    leftPathPoints = leftPathPoints.Distinct().ToList();

                    List<DPoint3d> rightPathPoints = new List<DPoint3d>();
                    // Same segment build as the left side, applied to the right nodes with their
                    // own SideType and radius.
                    for (int i = 0; i < rightPoint3ds.Count - 1; i++)
                    {
                        string[] strs = rightRs[i].Split(new char[] { '~' });
                        if (strs.Length == 2)
                        {
                            double r = 0;
                            double.TryParse(strs[1], out r);
                            if (r > 0)
                            {
                                int sign = 0;
                                int.TryParse(strs[0], out sign);
                                Hand hand = Hand.Left;
                                if (sign > 0)
                                    hand = Hand.Right;

                                CircularArc aCircularArc = CircularArc.Create4(rightPoint3ds[i], rightPoint3ds[i + 1], r, hand);
                                rightPathPoints.AddRange(aCircularArc.StrokeByStep(0.1, StrokingByStepMethod.ByIncrement).GetVertices().ToList());

                                if (!(leftPoint3ds[0].Y < rightPoint3ds[0].Y || leftPoint3ds[0].X < rightPoint3ds[0].X))
                                    continue;

                                linearss.Add(aCircularArc);
                            }
                            else
                            {
                                Line aLine = new Line(rightPoint3ds[i], rightPoint3ds[i + 1]);
                                rightPathPoints.Add(rightPoint3ds[i]);
                                rightPathPoints.Add(rightPoint3ds[i + 1]);

                                if (!(leftPoint3ds[0].Y < rightPoint3ds[0].Y || leftPoint3ds[0].X < rightPoint3ds[0].X))
                                    continue;

                                linearss.Add(aLine);
                            }
                        }
                    }
                    rightPathPoints = rightPathPoints.Distinct().ToList();

                    // These polylines serve only as the base for the offset slab outline.
                    LineString3d lineString3d = LineString3d.Create1(leftPathPoints.ToArray());
                    LineString3d lineString3d2 = LineString3d.Create1(rightPathPoints.ToArray());

                    //偏移
                    LinearElement firstLinear = lineString3d.GetOffsetElement(-0.22);
                    // The left line is offset by -0.22 and the right by +0.22, one offset for each
                    // side.
                    LinearElement endLinear = lineString3d2.GetOffsetElement(0.22);
                    // Outline of the slab: the left offset in its own direction followed by the
                    // right offset reversed, so the points go around one closed loop.
                    List< DPoint3d > moveShapes = new List< DPoint3d >();
                    moveShapes.AddRange( firstLinear.StrokeByStep(0.1, StrokingByStepMethod.ByIncrement).GetVertices().ToList() );

                    List<DPoint3d> endMoveShapes = endLinear.StrokeByStep(0.1, StrokingByStepMethod.ByIncrement).GetVertices().ToList();
                    // Reversal makes the outline continue from the far end of the left offset back
                    // along the right one instead of crossing over.
                    endMoveShapes.Reverse();
                    moveShapes.AddRange(endMoveShapes);

                    // The outline's first point is the reference for moving the outline and for
                    // the sweep direction.
                    DPoint3d firstPoint = moveShapes[0];
                    DPoint3d aPoint = firstPoint;
                    // Example: outline at Z 0, wall_height 1.0 and baseboard_thickness 0.2 give
                    // aPoint at Z -1.0 and bottomPoint at Z -1.2.
                    aPoint.Z -= ditchType.wall_height.Value;
                    DPoint3d bottomPoint = aPoint;
                    bottomPoint.Z -= ditchType.baseboard_thickness.Value;
                    // Vertical sweep path from the bottom of the walls down through the slab
                    // thickness.
                    Element element = KSJApplication.CreateLineElement2(aPoint, bottomPoint);
                    Element shape = KSJApplication.CreateShapeElement1(moveShapes);
                    // The move is straight down by wall_height, because aPoint and firstPoint
                    // differ only in Z.
                    MSUtil.Move(shape, (DPoint3d)(aPoint - firstPoint));
                    // The sweep gives the base slab; it is not added to elementRails, so it takes
                    // no part in the intersection unions.
                    Element element1 = KSJApplication.SweepProfileAlongPath3(shape, element); //沟槽切割线
                    if (element1 != null)
                    {
                        element1.AddToModel();
                        LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                        if (level != null)
                            KSJElementUtil.SetLevelToElement(level, element1);
                    }

                    // Head end face: a plate across the ditch at the first left path point, 0.12
                    // thick along the path; needs at least two left path points.
                    if (beginLeft)
                    {
                        //首段的端面
                        DVector3d directS = (leftPathPoints[1] - leftPathPoints[0]);
                        // The direction is flipped when the path runs in -X or -Y, as for the
                        // walls; the second condition repeats leftPathPoints[0] through First().
                        if (leftPathPoints[1].X < leftPathPoints[0].X || 
                            leftPathPoints[1].Y < leftPathPoints.First().Y)
                            directS = leftPathPoints[0] - leftPathPoints[1];
                        // Unit length lets the 0.12 offsets below be measured in model units.
                        directS.NormalizeInPlace(); //纵向方向
                        // Rotating the along-path direction 90° counterclockwise in XY gives the
                        // across-ditch direction used for the plate width.
                        DVector3d directR = directS.Rotate90CCWXY();//横向方向
                        DPoint3d basePoint = leftPathPoints.First();
                        // The plate starts at the bottom of the slab, wall_height plus
                        // baseboard_thickness below the path point.
                        basePoint.Z = basePoint.Z - (ditchType.wall_height.Value + ditchType.baseboard_thickness.Value);
                        // Shifting 0.12 across puts one plate edge at the outer face of the left
                        // wall.
                        basePoint = DPoint3d.Add(basePoint, directR, 0.12);

                        // Height from slab bottom to cover top, with the 0.05 cover-seat drop
                        // taken off; for example 1.0 + 0.2 + 0.1 - 0.05 + 0.08 = 1.33.
                        double w = ditchType.wall_height.Value + ditchType.baseboard_thickness.Value +
                            ditchType.cover_base_height.Value - 0.05 + ditchType.cover_thickness.Value;

                        // Profile corners go up, across and down, so the rectangle is w high and
                        // inside_width plus two 0.12 walls wide, for example 0.8 + 0.24 = 1.04.
                        DPoint3d tPoint3 = DPoint3d.Add(basePoint, DVector3d.UnitZ, w); 
                        DPoint3d tPoint2 = DPoint3d.Add(tPoint3, -directR, 0.12 * 2 + ditchType.inside_width); 
                        DPoint3d tPoint4 = DPoint3d.Add(tPoint2, DVector3d.UnitZ, -w); 

                        // Sweep path starts at the path point itself, not at the lowered profile
                        // corner.
                        DPoint3d tPoint5 = leftPathPoints[0];
                        // The negative step points away from the ditch body, so the head plate
                        // sits just before the first point.
                        DPoint3d tPoint6 = DPoint3d.Add(tPoint5, directS, -0.12);

                        Element lengthElementSide = KSJApplication.CreateLineElement2(tPoint5, tPoint6);
                        Element shapeElementSide = KSJApplication.CreateShapeElement1(new List<DPoint3d>() 
                        { basePoint, tPoint3, tPoint2, tPoint4, basePoint });
                        // Sweeping the cross-section along the 0.12 line gives the solid plate.
                        Element cutSideElement = KSJApplication.SweepProfileAlongPath3(shapeElementSide, lengthElementSide);
                        if (cutSideElement != null)
                        {
                            // End faces join elementRails so they are united with the walls in the
                            // intersection step.
                            elementRails.Add(cutSideElement);
                            cutSideElement.AddToModel();
                            LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                            if (level != null)
                                KSJElementUtil.SetLevelToElement(level, cutSideElement);
                        }
                    }

                    // Tail end face, built like the head face but at the last left path point.
                    if (beginRight)
                    {
                        //尾段的端面
                        DVector3d directS = leftPathPoints.Last() - leftPathPoints[leftPathPoints.Count - 2];
                        // This flip test reads the first two points, not the last two, so the tail
                        // face follows the same orientation rule as the head face and the walls.
                        if (leftPathPoints[1].X < leftPathPoints[0].X ||
                            leftPathPoints[1].Y < leftPathPoints.First().Y)
                            directS = leftPathPoints[leftPathPoints.Count - 2] - leftPathPoints.Last();
                        directS.NormalizeInPlace(); //纵向方向
                        DVector3d directR = directS.Rotate90CCWXY();//横向方向
                        // The tail face is placed at the end of the left path even though its flag
                        // comes from BeginEnd 2.
                        DPoint3d basePoint = leftPathPoints.Last();
                        basePoint.Z = basePoint.Z - (ditchType.wall_height.Value + ditchType.baseboard_thickness.Value);
                        basePoint = DPoint3d.Add(basePoint, directR, 0.12);

                        double w = ditchType.wall_height.Value + ditchType.baseboard_thickness.Value +
                            ditchType.cover_base_height.Value - 0.05 + ditchType.cover_thickness.Value;

                        DPoint3d tPoint3 = DPoint3d.Add(basePoint, DVector3d.UnitZ, w);
                        DPoint3d tPoint2 = DPoint3d.Add(tPoint3, -directR, 0.12 * 2 + ditchType.inside_width);
                        DPoint3d tPoint4 = DPoint3d.Add(tPoint2, DVector3d.UnitZ, -w);

                        DPoint3d tPoint5 = leftPathPoints.Last();
                        // A positive step here makes the tail plate extend past the last point,
                        // mirroring the head plate.
                        DPoint3d tPoint6 = DPoint3d.Add(tPoint5, directS, 0.12);

                        Element lengthElementSide = KSJApplication.CreateLineElement2(tPoint5, tPoint6);
                        Element shapeElementSide = KSJApplication.CreateShapeElement1(new List<DPoint3d>()
                        { basePoint, tPoint3, tPoint2, tPoint4, basePoint });
                        Element cutSideElement = KSJApplication.SweepProfileAlongPath3(shapeElementSide, lengthElementSide);
                        if (cutSideElement != null)
                        {
                            elementRails.Add(cutSideElement);
                            cutSideElement.AddToModel();
                            LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                            if (level != null)
                                KSJElementUtil.SetLevelToElement(level, cutSideElement);
                        }
                    }

                    // Walls need a path of at least two points; a side with fewer gets no wall or
                    // cover seat.
                    if (leftPathPoints.Count > 1)
                    {
                        // The whole left polyline is the sweep path, so the wall follows every arc
                        // and straight segment.
                        Element pathElement = KSJApplication.CreateLineElement1(leftPathPoints);
                        DVector3d directS = leftPathPoints[1] - leftPathPoints[0]; //纵向方向
                        // The direction is flipped when the first segment runs in -X or -Y, so the
                        // rotated across vector below keeps a consistent side whichever way the
                        // nodes run.
                        if (leftPathPoints[1].X < leftPathPoints[0].X ||
                            leftPathPoints[1].Y < leftPathPoints[0].Y || 
                            leftPathPoints[1].Y < leftPathPoints.First().Y)
                            directS = leftPathPoints[0] - leftPathPoints[1];
                        directS.NormalizeInPlace();
                        // Counterclockwise rotation sets the side of the path the left wall is
                        // built on.
                        DVector3d directR = directS.Rotate90CCWXY(); //横向方向

                        //第一段
                        DPoint3d basePoint1 = leftPathPoints.First();
                        // Wall profile: 0.12 across from the path, then wall_height down, then
                        // 0.12 back, so its inner corner lies straight below the path point.
                        DPoint3d tPoint = DPoint3d.Add(basePoint1, directR, 0.12);
                        DPoint3d tPoint1 = tPoint + DPoint3d.FromXYZ(0, 0, -ditchType.wall_height.Value);

                        DPoint3d tPoint2 = DPoint3d.Add(tPoint1, directR, -0.12);
                        // The profile is swept along the full left path to form the left wall
                        // solid.
                        Element shape1 = KSJApplication.SweepProfileAlongPath3(
                            KSJApplication.CreateShapeElement1(new List<DPoint3d>() { 
                                basePoint1, 
                                tPoint, tPoint1, tPoint2, 
                                basePoint1 }), 
                            pathElement);
                        if (shape1 != null)
                        {
                            // The wall joins elementRails; the cover seat built next does not.
                            elementRails.Add(shape1);
                            shape1.AddToModel();
                            LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                            if (level != null)
                                KSJElementUtil.SetLevelToElement(level, shape1);
                        }
                        //第一段的盖板
                        basePoint1.Z -= 0.05;
                        // Cover-seat profile starts 0.05 below the path line and rises
                        // cover_base_height; with 0.1 it spans -0.05 to +0.05 relative to the
                        // path.
                        tPoint = DPoint3d.Add(basePoint1, directR, 0.12);
                        tPoint1 = tPoint + DPoint3d.FromXYZ(0, 0, ditchType.cover_base_height.Value);
                        tPoint2 = DPoint3d.Add(tPoint1, directR, -0.12);
                        shape1 = KSJApplication.SweepProfileAlongPath3(
                            KSJApplication.CreateShapeElement1(new List<DPoint3d>(){
                                basePoint1,
                                tPoint, tPoint1, tPoint2,
                                basePoint1}),
                            pathElement);
                        // The cover seat is added to the model on the cable-ditch level but kept
                        // out of the intersection solids.
                        if (shape1 != null)
                        {
                            shape1.AddToModel();
                            LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                            if (level != null)
                                KSJElementUtil.SetLevelToElement(level, shape1);
                        }
                    }

                    // Right wall and cover seat mirror the left ones along the right path.
                    if (rightPathPoints.Count > 1)
                    {
                        // The full right polyline is the sweep path for both right-side solids.
                        Element endPointE = KSJApplication.CreateLineElement1(rightPathPoints);
                        DVector3d directS = rightPathPoints[1] - rightPathPoints[0]; //纵向方向
                        if (rightPathPoints[1].X < rightPathPoints[0].X ||
                            rightPathPoints[1].Y < rightPathPoints.First().Y)
                            directS = rightPathPoints[0] - rightPathPoints[1];
                        directS.NormalizeInPlace();
                        // Clockwise rotation puts the right wall on the opposite side from the
                        // left wall.
                        DVector3d directR = directS.Rotate90CWXY(); //横向方向

                        //右侧
                        DPoint3d basePoint1 = rightPathPoints.First();
                        // Same 0.12-wide, wall_height-deep profile as on the left, placed on the
                        // clockwise side.
                        DPoint3d tPoint = DPoint3d.Add(basePoint1, directR, 0.12);
                        DPoint3d tPoint1 = tPoint + DPoint3d.FromXYZ(0, 0, -ditchType.wall_height.Value);

                        DPoint3d tPoint2 = DPoint3d.Add(tPoint1, directR, -0.12);
                        Element shape1 = KSJApplication.SweepProfileAlongPath3(
                            KSJApplication.CreateShapeElement1(new List<DPoint3d>() {
                                basePoint1,
                                tPoint, tPoint1, tPoint2,
                                basePoint1}),
                            endPointE);
                        if (shape1 != null)
                        {
                            elementRails.Add(shape1);
                            shape1.AddToModel();
                            LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                            if (level != null)
                                KSJElementUtil.SetLevelToElement(level, shape1);
                        }
                        //右侧的盖板
                        basePoint1.Z -= 0.05;
                        // Right cover seat: same 0.05 drop and cover_base_height as on the left.
                        tPoint = DPoint3d.Add(basePoint1, directR, 0.12);
                        tPoint1 = tPoint + DPoint3d.FromXYZ(0, 0, ditchType.cover_base_height.Value);
                        tPoint2 = DPoint3d.Add(tPoint1, directR, -0.12);
                        shape1 = KSJApplication.SweepProfileAlongPath3(
                            KSJApplication.CreateShapeElement1(new List<DPoint3d>(){
                                basePoint1,
                                tPoint, tPoint1, tPoint2,
                                basePoint1}),
                            endPointE);
                        if (shape1 != null)
                        {
                            shape1.AddToModel();
                            LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                            if (level != null)
                                KSJElementUtil.SetLevelToElement(level, shape1);
                        }
                    }

                    #region 支架

                    // Rack cells go on their own level, which is created if missing, unlike the
                    // ditch levels, which are only looked up.
                    LevelHandle objectLevel = LevelUtil.FindOrCreateLevelByName("变电所电缆沟支架", GeneralUtil.ActiveModel);
                    if (!string.IsNullOrEmpty(ditchModel.RackTypeLeft))
                    {
                        // The rack type is a path relative to the template folder: its last part
                        // names the cell and the rest names the library folder, so "X\Y" gives
                        // folder "<template>\X" and cell "Y".
                        string defaultLibrary = EBDSystem.Instance.DgnlibTempaltePath + "\\" + ditchModel.RackTypeLeft;
                        string resName = Path.GetFileName(defaultLibrary);
                        defaultLibrary = Path.GetDirectoryName(defaultLibrary);
                        // The library folder is attached before any cell is created from it.
                        KSJCell.AttachLibrary(defaultLibrary);
                        // Distance along the left alignment where the first rack goes.
                        double len = ditchModel.RackStartLeft;

                        // A temporary alignment named "SubL" on the left path gives station-based
                        // points and tangents; it is deleted after the racks are placed.
                        LinearEntity2dInPlan aLine = AlignmentUtil.CreateAlignmentByPointsAndElements(base.ActiveObjectSpace, base.Model, leftPathPoints, "SubL", @"Alignment\Geom_Baseline");
                        int c = 0;
                        // Racks are placed from the start offset every RackDistLeft until the
                        // alignment length is reached; for example, a start of 0.5, step 1.0 and
                        // length 3.2 gives racks at 0.5, 1.5 and 2.5. A step of zero or less
                        // places the first rack only.
                        while (len < aLine.PlanGeometry.Length)
                        {
                            // Each rack is created at the origin with identity orientation and
                            // unit scale so it can be rotated about the origin before being moved.
                            Element element2 = KSJCell.CreateCellFromLib(resName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1.0, 1.0, 1.0), true, defaultLibrary);
                            if (element2 != null)
                            {
                                c++;
                                // 3D point on the alignment at the current station.
                                DPoint3d point = AlignmentUtil.GetPointAtThreeDSpace(aLine, len);
                                double d = 0;
                                // Only TangentDirection of this linear point is used, to turn the
                                // rack square to the path.
                                LinearPoint point3D = AlignmentUtil.GetLinearPointAtThreeDSpace(aLine, len, 0, out d);
                                // Lowering by wall_height minus the install height puts the rack
                                // that far above the top of the slab; for example wall 1.0 and
                                // install 0.3 lower it by 0.7.
                                point.Z -= ditchType.wall_height.Value - ditchModel.InstallHeightLeft; //支架的中心面到底板的距离
                                // When the path ends further -X or further +Y than it starts, the
                                // rack is turned the other way, -90° instead of +90° from the
                                // tangent.
                                if (leftPathPoints.Last().X < leftPathPoints.First().X ||
                                    (leftPathPoints.Last().Y > leftPathPoints.First().Y))
                                    MSUtil.Rotate(element2, RotationMode.AROUND_Z, DPoint3d.Zero, -Math.PI / 2 + point3D.TangentDirection);
                                else
                                {
                                    MSUtil.Rotate(element2, RotationMode.AROUND_Z, DPoint3d.Zero, Math.PI / 2 + point3D.TangentDirection);
                                }
                                // The move comes after the rotation because the rotation is about
                                // the origin; moving first would swing the rack around the origin.
                                MSUtil.Move(element2, point);


                                // The element is in the model before the item type is attached to
                                // it.
                                element2.AddToModel();
                                new ElectricPrjItemType(element2)
                                {
                                    // The counter grows only for racks actually created, so Ids
                                    // and Codes stay gapless even when a cell cannot be made; Ids
                                    // name the ditch, as the counter restarts for each ditch.
                                    Id = theElectricFile.milavanCode + "-" + ditchModel.DitchNameNo + "-ZJL-" + c.ToString(),
                                    Classification = "电缆",
                                    Code = ditchModel.DitchNameNo + "-L-" + c.ToString(),
                                    Name = "支架",
                                    ESNum = "1",
                                    ESUnit = "个",
                                }.Attach();
                                // The level is set after the item type is attached, on the rack
                                // level found or created above.
                                KSJElementUtil.SetLevelToElement(objectLevel, element2);
                            }
                            // The station advances even when the cell is not created, so a missing
                            // cell leaves a gap instead of stopping the loop.
                            len += ditchModel.RackDistLeft;
                            // Stepping by zero or less would never reach the alignment length, so
                            // the loop stops after one rack.
                            if (ditchModel.RackDistLeft <= 0)
                                break;
                        }

                        // The temporary alignment is removed so only the racks remain.
                        KSJDomainModelManager.DeleteKSJObject(base.ActiveObjectSpace, aLine);
                    }

                    // Right racks follow the same steps with the right path, the right start,
                    // spacing and install height, and "SubR", "ZJR" and "-R-" in names.
                    if (!string.IsNullOrEmpty(ditchModel.RackTypeRight))
                    {
                        // Folder and cell name are split from the right rack type path as on the
                        // left.
                        string defaultLibrary = EBDSystem.Instance.DgnlibTempaltePath + "\\" + ditchModel.RackTypeRight;
                        string resName = Path.GetFileName(defaultLibrary);
                        defaultLibrary = Path.GetDirectoryName(defaultLibrary);
                        KSJCell.AttachLibrary(defaultLibrary);
                        double len = ditchModel.RackStartRight;

                        // Temporary right alignment; it is deleted after the loop.
                        LinearEntity2dInPlan aLine = AlignmentUtil.CreateAlignmentByPointsAndElements(base.ActiveObjectSpace, base.Model,
                            rightPathPoints, "SubR", @"Alignment\Geom_Baseline");
                        int c = 0;
                        while (len < aLine.PlanGeometry.Length)
                        {
                            Element element2 =
                                KSJCell.CreateCellFromLib(resName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1.0, 1.0, 1.0), true, defaultLibrary);
                            if (element2 != null)
                            {
                                c++;
                                DPoint3d point = AlignmentUtil.GetPointAtThreeDSpace(aLine, len);
                                double d = 0;
                                LinearPoint point3D = AlignmentUtil.GetLinearPointAtThreeDSpace(aLine, len, 0, out d);
                                // Uses install_height_right, measured from the top of the slab
                                // like the left install height.
                                point.Z -= ditchType.wall_height.Value - ditchModel.install_height_right;  //支架的中心面到底板的距离
                                // Rotation side is chosen from the right path's own start and end
                                // points.
                                if (rightPathPoints.Last().X < rightPathPoints.First().X ||
                                    (rightPathPoints.Last().Y > rightPathPoints.First().Y))
                                    MSUtil.Rotate(element2, RotationMode.AROUND_Z, DPoint3d.Zero, -Math.PI / 2 + point3D.TangentDirection);
                                else
                                {
                                    MSUtil.Rotate(element2, RotationMode.AROUND_Z, DPoint3d.Zero, Math.PI / 2 + point3D.TangentDirection);
                                }
                                MSUtil.Move(element2, point);

                                element2.AddToModel();
                                new ElectricPrjItemType(element2)
                                {
                                    // Left and right racks of one ditch differ by ZJL/ZJR in Id
                                    // and L/R in Code.
                                    Id = theElectricFile.milavanCode + "-" + ditchModel.DitchNameNo + "-ZJR-" + c.ToString(),
                                    Classification = "电缆",
                                    Code = ditchModel.DitchNameNo + "-R-" + c.ToString(),
                                    Name = "支架",
                                    ESNum = "1",
                                    ESUnit = "个",
                                }.Attach();
                                KSJElementUtil.SetLevelToElement(objectLevel, element2);
                            }
                            len += ditchModel.RackDistRight;
                            if (ditchModel.RackDistRight <= 0)
                                break;
                        }

                        // Deleting the temporary alignment leaves only the placed racks.
                        KSJDomainModelManager.DeleteKSJObject(base.ActiveObjectSpace, aLine);
                    }

                    #endregion

                    // Ditch-volume outline: the left path in order, then the right path back to
                    // the start.
                    List<DPoint3d> allGroundPoint3ds = new List<DPoint3d>();
                    allGroundPoint3ds.AddRange(leftPathPoints);
                    // The right points are reversed in place to close the outline; rightPathPoints
                    // is not used again afterwards, so this does not affect the racks above.
                    rightPathPoints.Reverse();
                    // With the right points reversed the outline closes without crossing between
                    // the two paths.
                    allGroundPoint3ds.AddRange(rightPathPoints);

                    //接地槽暂时不考虑第一段和尾段
                    DPoint3d firstPointGround = allGroundPoint3ds[0];
                    // Sweep runs from the outline down by wall_height, giving the open space
                    // between the walls.
                    DPoint3d aPointGround = firstPointGround;
                    aPointGround.Z -= ditchType.wall_height.Value;
                    // Unlike the slab path, this line starts at the outline itself, so the solid
                    // spans the path level to wall_height below.
                    Element elementGround = KSJApplication.CreateLineElement2(firstPointGround, aPointGround);
                    Element shapeGround = KSJApplication.CreateShapeElement1(allGroundPoint3ds);
                    // The ditch-volume solid is the one tagged with its volume for quantity
                    // takeoff.
                    Element groundElement = KSJApplication.SweepProfileAlongPath3(shapeGround, elementGround); //沟槽切割线
                    if (groundElement != null)
                    {
                        groundElement.AddToModel();
                        LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                        if (level != null)
                            KSJElementUtil.SetLevelToElement(level, groundElement);
                        // Its item type records the computed volume as ESNum in cubic meters.
                        ElectricPrjItemType pItem = new ElectricPrjItemType(groundElement);
                        double v = KSJElement.CalcElementVolume(groundElement);
                        // This Id is built from ESstationCode, not milavanCode.
                        pItem.Id = ditchModel.ESstationCode + "-" + ditchModel.DitchNameNo + "-电缆沟";
                        pItem.Classification = "场地";
                        pItem.Code = ditchModel.DitchNameNo;
                        pItem.Name = "电缆沟";
                        // Three decimals, so a volume of 2.5 is stored as "2.500".
                        pItem.ESNum = v.ToString("f3");
                        pItem.ESUnit = "立方米";
                        pItem.Attach();

                        // The volume solid is part of the ditch's union for the intersection step.
                        elementRails.Add(groundElement);
                        allDitchElements.Add(groundElement);
                    }
                    
                    // Progress is reported only for ditches that reach this point.
                    KSJProgressBar.UpdateProgressBar(count, ditchModel.DitchNameNo);
                    // Each built ditch registers its solids here, even if none were created.
                    aDictionary.Add(ditchModel.DitchNameNo, elementRails);
                }

                // The bar is closed before the unions and subtraction, which report no progress.
                KSJProgressBar.EndProgressBar();

                //地沟交叉项，地沟交叉的部分使用基础总体求和运算
                List<Element> ditchLinkElements = new List<Element>();
                // For each built ditch: unite its own solids, then add those of the first ditch it
                // names as intersected.
                foreach ( var items in aDictionary )
                {
                    // Keys come from ditchModels, so the ditch row is found by the same name.
                    ESDitchModel dModel = ditchModels.Find(x => x.DitchNameNo == items.Key);
                    // DitchIntersected holds ditch names separated by '/'; empty parts are skipped
                    // below.
                    string[] ss = dModel.DitchIntersected.Split(new char[] { '/' });
                    if (ss.Length == 0)
                        continue;

                    // First throws if the ditch produced no solids, which the catch reports.
                    Element ss1 = items.Value.First();
                    // Solids are united one by one into ss1.
                    for (int i = 1; i < items.Value.Count; i++)
                    {
                        ss1 = KSJApplication.SolidUnion(ss1, items.Value[i]);
                    }

                    List<Element> elements1 = new List<Element>();

                    Element ss2 = null;
                    // Only the first non-empty name is used, since the loop breaks after handling
                    // it.
                    foreach (string aStr in ss)
                    {
                        if (string.IsNullOrEmpty(aStr))
                            continue;

                        // A name with no built ditch throws KeyNotFoundException, which ends the
                        // run through the catch.
                        ss2 = aDictionary[aStr][0];
                        for (int i = 1; i < aDictionary[aStr].Count; i++)
                        {
                            ss2 = KSJApplication.SolidUnion(ss2, aDictionary[aStr][i]);
                        }
                        if (ss2 == null)
                            break;
                        
                        // One united solid per intersecting ditch is added to ss1 below.
                        elements1.Add(ss2);
                        break;
                    }


                    // Uniting only happens if the ditch's own union produced a solid.
                    if (ss1 != null)
                    {
                        foreach (Element element in elements1)
                        {
                            ss1 = KSJApplication.SolidUnion(ss1, element);
                        }
                    }

                    // One united solid per ditch is added, whether or not it has an intersecting
                    // ditch.
                    ditchLinkElements.Add(ss1);
                }

                List<Element> subtractElements = new List<Element>();
                // Subtraction is attempted only when at least one ditch was built.
                if (ditchLinkElements.Count > 0)
                    subtractElements.AddRange(ditchLinkElements);

                if (subtractElements.Count > 0)
                {
                    //基础除去交叉部分
                    Element ets = KSJApplication.SolidSubtract2(foundationRefElement, subtractElements);
                    // The cut foundation is added to the model and tagged before the old
                    // foundation is deleted; if the subtraction returns null, the old foundation
                    // stays in the model.
                    if (ets != null)
                    {
                        ets.AddToModel();
                        LevelHandle level = LevelUtil.FindLevelByName("变电所场地");
                        if (level != null)
                            KSJElementUtil.SetLevelToElement(level, ets);
                        // The new foundation takes Code "基础-1", so the next run finds it as the
                        // foundation again.
                        ElectricPrjItemType pItem = new ElectricPrjItemType(ets);
                        // Volume after the ditches are cut out, written to three decimals like the
                        // ditch volumes.
                        double v = KSJElement.CalcElementVolume(ets);
                        // Id comes from the active rail point code, unlike the ditch Ids.
                        pItem.Id = ProjectManager.Instance.ActiveRailPointCode + "基础";
                        pItem.Classification = "场地";
                        pItem.Code = "基础-1";
                        pItem.Name = "基础";
                        pItem.ESNum = v.ToString("f3");
                        pItem.ESUnit = "立方米";
                        pItem.Attach();

                        // Deleting after the replacement is added means the model does not end up
                        // without a foundation.
                        foundationRefElement.DeleteFromModel();
                    }
                }

                // Fits all views so the new solids are in sight.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");

                //写log文件
                if (strLog.Count > 0)
                {
                    string fullName = GeneralUtil.ComApp.ActiveDesignFile.FullName;
                    fullName = Path.ChangeExtension(fullName, "txt");

                    FileStream aFileStream = new FileStream(fullName, FileMode.Create);
                    StreamWriter sw = new StreamWriter(aFileStream, Encoding.Default);
                    foreach (string item in strLog)
                    {
                        sw.WriteLine(item);
                    }

                    //清空缓冲区
                    sw.Flush();
                    //关闭流
                    sw.Close();
                    aFileStream.Close();

                    System.Diagnostics.Process.Start(fullName);
                }                  
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining ditches; elements already added to the model
                // stay there.
                KSJProgressBar.EndProgressBar();
                // The exception message is shown with a fixed title; nothing placed before the
                // failure is removed.
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", ex.Message, true);
            }
        }
    }
}
