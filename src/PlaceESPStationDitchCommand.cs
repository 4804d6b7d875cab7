/*
 * Builds 3D cable-trench or conduit geometry in the active model from the trench records of the
 * active rail point. On install, the command runs PersistForState once and then exits.
 * PersistForState loads the trench, equipment and route records. It turns the two end equipment of
 * a trench into points on route alignments through GetMovePoint. It then builds either a walled
 * trench (base slab, walls, caps, covers and racks) or a bundle of hollow pipes, as chosen by the
 * trench type's ditch_tube value. GetMovePoint moves a station and offset onto a main route when
 * the equipment's route is not a main one, using GetRoute to turn a route code into a name.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using KSJ.PublicFunc;
using KSJ.SDK.CivilCorridor;
using KSJ.SDK.DomainModel;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// 按照变电所沟槽断面信息放置沟槽类型
    /// </summary>
    class PlaceESPStationDitchCommand : KSJ.SDK.Command.KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// The command name handed to the base constructor; the key-in text in COMMAND_STRING is a
        /// separate value.
        /// </summary>
        private const string COMMAND_NAME = "PlaceESPStationDitch";
        /// <summary>
        /// Returned by both the KeyIn override and the static KeyInCommand, so both report the same
        /// key-in text.
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESPStationDitch";

        public PlaceESPStationDitchCommand() :
            base(COMMAND_NAME)
        {

        }

        #region 基础接口

        protected override void OnBeforeRestartCommand()
        {
          
        }

        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        public static string KeyInCommand
        {
            get { return COMMAND_STRING; }
        }

        protected override void OnExit()
        {
        }

        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (string.IsNullOrEmpty(unparsedParams))
            { }
        }

        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// All placement happens inside installation: after SetPrerequisites(true), PersistForState
        /// builds every trench in one pass and Exit ends the command, so no point input is ever
        /// taken.
        /// </summary>
        protected override bool OnInstall()
        {
            SetPrerequisites(true);
            PersistForState();
            Exit();

            return true;
        }

        /// <summary>
        /// Loads the records, builds the route lists, then places geometry one trench record at a
        /// time; any exception stops the whole run at the catch below.
        /// </summary>
        private void PersistForState()
        {
            try
            {
                // These three checks return without any message. The file object's code is needed
                // later as the first part of every rack Id.
                NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
                if (railPoint == null)
                    return;
                NavFileObject fileObj = railPoint.GetNavFileObjectFromActiveDgnFile(CivilTypes.电力系统);
                if (fileObj == null)
                    return;
                if (string.IsNullOrEmpty(fileObj.milavanCode))
                    return;


                var errList = new List<string>();

                // Both lists are read for the active rail point; trenches are joined to equipment
                // through equipment_code, so a trench whose end codes match no equipment is
                // skipped.
                List<ESPStationDitchModel> espStationDitchModels = new ESPStationDitchModel().GetESPStationDitchModel(ProjectManager.Instance.ActiveRailPointCode);
                List<ESPowerStationModel> espStationModels = new ESPowerStationModel().GetESPowerStationModel(ProjectManager.Instance.ActiveRailPointCode);

                // The bar's range is the number of trench records; skipped trenches never update
                // it, so its value can jump.
                KSJProgressBar.StartProgressBar("正在放置变电所沟槽……", 0, espStationDitchModels.Count);

                List<string> routeCodeList = new List<string>();
                List<RouteModel> routeModels = new RouteModel().GetRouteModels(ProjectManager.Instance.ActiveRailPointCode);
                List<string> routeNameList = new List<string>();
                List<string> mainRouteCodes = new List<string>();
                // Routes are kept once per name, and the first route of each name wins. Its code
                // goes to routeCodeList only when non-empty, and to mainRouteCodes when is_main is
                // 1. For routes A (code a1, main), A (code a2) and B (no code), the lists are
                // names [A, B], codes [a1] and main [a1].
                foreach (RouteModel routeModel in routeModels)
                {
                    if (!routeNameList.Contains(routeModel.Name))
                    {
                        routeNameList.Add(routeModel.Name);
                        if (!string.IsNullOrEmpty(routeModel.milavanCode))
                        {
                            routeCodeList.Add(routeModel.milavanCode);
                            if (routeModel.Route.is_main == 1)
                            {
                                mainRouteCodes.Add(routeModel.milavanCode);
                            }
                        }
                    }
                }
                // Routes without a code are kept by name but not by code, so the two lists fall
                // out of step; the codes below are found by route name instead.
                if (routeCodeList.Count != routeNameList.Count)
                {
                    System.Windows.Forms.MessageBox.Show("该工点路线编码和路线名称个数不一致");
                }

                // GetMovePoint reads mainRouteCodes[0], so with no main route the run stops here
                // after closing the bar; the count mismatch above only warns and goes on.
                if (mainRouteCodes.Count == 0)
                {
                    System.Windows.Forms.MessageBox.Show("该车站无正线");
                    KSJProgressBar.EndProgressBar();
                    return;
                }

                int i = 0;

                List<ElectricPrjItemType> elePrjItemTypeList = new List<ElectricPrjItemType>();

                foreach (IDgnECInstance dgnECInstance in KSJItemType.FindAllInstance<ElectricPrjItemType>(Session.Instance.GetActiveDgnModel()))
                {
                    ElectricPrjItemType elePrjItemType = new ElectricPrjItemType(dgnECInstance);
                    elePrjItemType.Detach();
                    elePrjItemTypeList.Add(elePrjItemType);
                }

                // i counts every trench record, skipped ones included, so it matches the record's
                // position in the range given to the progress bar.
                foreach (ESPStationDitchModel ditchModel in espStationDitchModels)
                {
                    i++;

                    ditch_tube_type ditchTubeModel = new ditch_tube_type();
                    // The trench type is loaded by DitchTypeNo; its ditch_tube value picks the
                    // walled-trench or pipe branch, and its dimensions drive all geometry below.
                    ditchTubeModel.GetModel(ditchModel.DitchTypeNo);

                    if (ditchTubeModel != null)
                    {
                        // Find returns null when the equipment code is absent; that trench is
                        // skipped.
                        var start = espStationModels.Find(x => x.equipment_code == ditchModel.EquipmentCodeStart);
                        var end = espStationModels.Find(x => x.equipment_code == ditchModel.EquipmentCodeEnd);
                        if (start == null || end == null)
                            continue;

                        // Each end uses the route named on its own equipment record, so the two
                        // ends can lie on different routes.
                        string routeStart = start.route_name;
                        string routeEnd = end.route_name;

                        // Alignments are looked up by name in the active model; if either is
                        // missing or is not a plan alignment, the trench is skipped without a
                        // progress update.
                        LinearEntity2dInPlan linearEntityStart = LinearEntityTools.GetLinearEntityFromName(routeStart, Model) as LinearEntity2dInPlan;
                        LinearEntity2dInPlan linearEntityEnd = LinearEntityTools.GetLinearEntityFromName(routeEnd, Model) as LinearEntity2dInPlan;

                        if (linearEntityStart != null && linearEntityEnd != null)
                        {
                            // dAngle receives the tangent direction from each GetMovePoint call;
                            // the second call overwrites the first.
                            var dAngle = 0.0;
                            // The code comes from the first route with that name, the same one
                            // kept when the lists were built. A name not among the routes leaves
                            // the code empty, and since only non-empty codes reach mainRouteCodes,
                            // GetMovePoint then treats the end as a side route.
                            int iS = routeNameList.IndexOf(routeStart);
                            var routeCodeStart = string.Empty;
                            if (iS != -1)
                            {
                                routeCodeStart = routeModels.Find(x => x.Name == routeStart).milavanCode;
                            }

                            int iE = routeNameList.IndexOf(routeEnd);
                            var routeCodeEnd = string.Empty;
                            if (iE != -1)
                            {
                                routeCodeEnd = routeModels.Find(x => x.Name == routeEnd).milavanCode;
                            }

                            // The equipment's station and lateral offset become a 3D point on its
                            // route, which is then raised by the trench's top level for that end;
                            // a point at Z 10.0 with TopLevelStart 0.5 ends at 10.5.
                            var dPointStart = GetMovePoint(linearEntityStart,
                             start.equipment_offset, start.equipment_station, mainRouteCodes, routeCodeStart, ref dAngle, 0);
                            dPointStart.Z += ditchModel.TopLevelStart;

                            var dPointEnd = GetMovePoint(linearEntityEnd,
                               end.equipment_offset, end.equipment_station, mainRouteCodes, routeCodeEnd, ref dAngle, 0);
                            dPointEnd.Z += ditchModel.TopLevelEnd;

                            //如果沟槽类型ditchTubeModel.ditch_tube == 1 

                            if (ditchTubeModel.ditch_tube == 1)
                            {
                                // Walled trench (ditch_tube equal to 1): the straight line between
                                // the two end points is the centre line, and the base slab, walls,
                                // caps, covers and racks are all measured from it.
                                Line line = new Line(dPointStart, dPointEnd);

                                List<Element> lineElements = new List<Element>();

                                //沟槽盖板方向

                                bool bScope = true;

                                //盖板具体宽度

                                var coverWidth = 0.12;
                                // If wall_thickness is not a number, coverWidth keeps the 0.12
                                // written above.
                                if (double.TryParse(ditchTubeModel.wall_thickness, out double thickness))
                                    coverWidth = thickness;

                                //沟槽右侧盖板顶面的点
                                var rightCovertTopSurface = new List<DPoint3d>();


                                // The two offset lines sit half of inside_width from the centre
                                // line, one at a negative and one at a positive offset; with
                                // inside_width 0.8 they are at -0.4 and +0.4. Stroking every 2
                                // turns each line into points, and Distinct drops repeated
                                // vertices.
                                List<LinearElement> rightOffSetElements = new List<LinearElement>();
                                var rightOffsetLine = line.GetOffsetElement(-ditchTubeModel.inside_width * 0.5);
                                rightCovertTopSurface.AddRange(rightOffsetLine.StrokeByStep(2, StrokingByStepMethod.FromStart).GetVertices().ToList());
                                rightOffSetElements.Add(rightOffsetLine);

                                rightCovertTopSurface = rightCovertTopSurface.Distinct().ToList();

                                ///沟槽左侧盖板顶面的点
                                var leftCovertTopSurface = new List<DPoint3d>();

                                var leftOffsetLine = line.GetOffsetElement(ditchTubeModel.inside_width * 0.5);
                                leftCovertTopSurface.AddRange(leftOffsetLine.StrokeByStep(2, StrokingByStepMethod.FromStart).GetVertices().ToList());
                                rightOffSetElements.Add(line);

                                leftCovertTopSurface = leftCovertTopSurface.Distinct().ToList();

                                //沟槽的方向确定：判断右侧墙的靠近中心线的那个点，与中心线的相对位置
                                LinearPoint lpt = line.ProjectPointOnPerpendicular(rightCovertTopSurface[1]);
                                // The second point of the negative-side offset is projected onto
                                // the centre line: a negative Offset keeps bScope true, any other
                                // value sets it false, and a null projection leaves it true. If
                                // stroking gave fewer than two points, the index throws and the
                                // catch ends the whole run.
                                if (lpt != null)
                                {
                                    if (lpt.Offset < 0)
                                    {
                                        bScope = true;

                                    }
                                    else
                                    {
                                        bScope = false;
                                    }
                                }

                                //生成左右两侧盖板的偏移后的线
                                LineString3d tLineString1 = LineString3d.Create1(rightCovertTopSurface.ToArray());
                                // Polylines through the two point lists are pushed further out by
                                // 0.1 plus coverWidth, each away from the centre line on its own
                                // side. With the default coverWidth of 0.12 that is 0.22, so for
                                // inside_width 0.8 the outer edges lie 0.62 from the centre.
                                LineString3d tLineString2 = LineString3d.Create1(leftCovertTopSurface.ToArray());

                                LinearElement rightCoverElement = tLineString1.GetOffsetElement(-(0.1 + coverWidth));
                                LinearElement leftCoverElement = tLineString2.GetOffsetElement(0.1 + coverWidth);

                                List<DPoint3d> dpts = new List<DPoint3d>();
                                // The base outline runs along one outer line (stroked every 0.1)
                                // and back along the other (stroked every 2, then reversed), so
                                // the points form a single ring around the trench.
                                dpts.AddRange(rightCoverElement.StrokeByStep(0.1, StrokingByStepMethod.FromStart).GetVertices().ToList());


                                List<DPoint3d> onePlantdpts = leftCoverElement.StrokeByStep(2, StrokingByStepMethod.FromStart).GetVertices().ToList();
                                onePlantdpts.Reverse();
                                dpts.AddRange(onePlantdpts);

                                // pt1 is the ring's first point lowered by wall_height, and pt2 is
                                // lowered a further baseboard_thickness; with wall_height 1.0 and
                                // baseboard_thickness 0.2, the path runs from 1.0 to 1.2 below the
                                // top.
                                DPoint3d pt = dpts[0];

                                DPoint3d pt1 = pt;
                                pt1.Z = pt1.Z - (double)ditchTubeModel.wall_height;

                                DPoint3d pt2 = pt1;
                                pt2.Z = pt2.Z - (double)ditchTubeModel.baseboard_thickness;

                                Element ele = KSJApplication.CreateLineElement2(pt1, pt2);

                                Element surface = KSJApplication.CreateShapeElement1(dpts, 0);

                                // Moving the ring by pt1 - pt places it at the start of the
                                // vertical path, so the sweep gives a slab baseboard_thickness
                                // thick whose top is wall_height below the ring.
                                MSUtil.Move(surface, (DPoint3d)(pt1 - pt));

                                Element baseSolid = KSJApplication.SweepProfileAlongPath3(surface, ele);
                                // Each swept solid is added only when the sweep returns an
                                // element, and its level is set only when a level with that name
                                // already exists.
                                if (baseSolid != null)
                                {
                                    baseSolid.AddToModel();

                                    LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                                    if (level != null)
                                        KSJElementUtil.SetLevelToElement(level, baseSolid);
                                }

                                //折线上的点，用于创建盖板
                                var dotsCover = line.StrokeByStep(ditchModel.CoverSectionDist,
                                    StrokingByStepMethod.FromStart).GetVertices().ToList();

                                // The cover points come from stroking the centre line every
                                // CoverSectionDist; N points give N - 1 cover slabs, one per
                                // consecutive pair.
                                for (int k = 0; k < dotsCover.Count - 1; k++)
                                {
                                    DVector3d vecLine = dotsCover[k + 1] - dotsCover[k];
                                    // Z is cleared before normalising, so on a sloping trench the
                                    // side vector is still one long.
                                    vecLine.Z = 0.0;
                                    vecLine.NormalizeInPlace();
                                    // The side vector is flattened and one long; bScope only flips
                                    // it, and because the profile uses both +vecRight and
                                    // -vecRight, the slab's outline is the same either way.
                                    DVector3d vecRight = vecLine.Rotate90CCWXY();
                                    if (bScope)
                                    {
                                        vecRight = vecLine.Rotate90CWXY();
                                    }

                                    // The cover profile is a rectangle whose base is
                                    // cover_base_height above the centre-line point and which is
                                    // cover_thickness tall. It reaches coverWidth plus half of
                                    // inside_width to each side: with 0.12 and 0.8 that is 0.52
                                    // each way, 1.04 across. The fifth point repeats the first to
                                    // close the shape, which is then swept along the segment to
                                    // the next point.
                                    DPoint3d vecRightBase1 = dotsCover[k];
                                    vecRightBase1.Z = vecRightBase1.Z + (double)ditchTubeModel.cover_base_height;

                                    DPoint3d dPointCoverTopRight1 = DPoint3d.Add(vecRightBase1, vecRight, coverWidth + ditchTubeModel.inside_width * 0.5)
                                        + DPoint3d.FromXYZ(0, 0, (double)ditchTubeModel.cover_thickness);
                                    DPoint3d dPointCoverTopRight2 = DPoint3d.Add(vecRightBase1, -vecRight, coverWidth + ditchTubeModel.inside_width * 0.5)
                                        + DPoint3d.FromXYZ(0, 0, (double)ditchTubeModel.cover_thickness);

                                    Element ele1 = KSJApplication.CreateLineElement2(dotsCover[k], dotsCover[k + 1]);
                                    Element coversurface1 = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateShapeElement1(new List<DPoint3d>()
                                    {  DPoint3d.Add(vecRightBase1, vecRight, coverWidth + ditchTubeModel.inside_width * 0.5), dPointCoverTopRight1, dPointCoverTopRight2,
                                        DPoint3d.Add(vecRightBase1, -vecRight,coverWidth + ditchTubeModel.inside_width*0.5),DPoint3d.Add(vecRightBase1, vecRight, coverWidth + ditchTubeModel.inside_width * 0.5) }, 0), ele1);
                                    if (coversurface1 != null)
                                    {
                                        coversurface1.AddToModel();
                                        LevelHandle levelCoverTop = LevelUtil.FindLevelByName("变电所电缆沟盖板");
                                        if (levelCoverTop != null)
                                            KSJElementUtil.SetLevelToElement(levelCoverTop, coversurface1);
                                    }

                                }

                                var rightWallDots = new List<DPoint3d>();

                                var leftWallDots = new List<DPoint3d>();

                                // bScope decides which offset point list feeds which wall; when
                                // false, the two lists are swapped. The rack alignments below use
                                // the same lists: the left racks follow rightWallDots and the
                                // right racks follow leftWallDots.
                                if (!bScope)
                                {
                                    rightWallDots.AddRange(leftCovertTopSurface);
                                    leftWallDots.AddRange(rightCovertTopSurface);

                                }
                                else
                                {
                                    rightWallDots.AddRange(rightCovertTopSurface);
                                    leftWallDots.AddRange(leftCovertTopSurface);

                                }

                                //左侧靠近在车站侧的墙底

                                if (rightWallDots.Count > 1)
                                {

                                    // The wall is swept along the polyline through its points. Its
                                    // section is a rectangle coverWidth wide and wall_height deep,
                                    // hanging below the first point on the side reached by turning
                                    // the first segment counter-clockwise; 0.12 and 1.0 give a
                                    // 0.12 by 1.0 section. A list with fewer than two points gives
                                    // neither wall nor cap.
                                    Element ele1 = KSJApplication.CreateLineElement1(rightWallDots);

                                    DVector3d vec = rightWallDots[1] - rightWallDots[0];
                                    vec.NormalizeInPlace();
                                    DVector3d right = vec.Rotate90CCWXY();

                                    DPoint3d ptF = rightWallDots.First();
                                    DPoint3d ptFB = DPoint3d.Add(ptF, right, coverWidth);
                                    DPoint3d ptFB1 = ptFB + DPoint3d.FromXYZ(0, 0, -(double)ditchTubeModel.wall_height);

                                    DPoint3d ptFB2 = DPoint3d.Add(ptFB1, right, -coverWidth);

                                    Element surface1 = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateShapeElement1(new List<DPoint3d>()
                                    {  ptF,ptFB, ptFB1,ptFB2,ptF }, 0), ele1);
                                    if (surface1 != null)
                                    {
                                        lineElements.Add(surface1);
                                        surface1.AddToModel();

                                        LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                                        if (level != null)
                                            KSJElementUtil.SetLevelToElement(level, surface1);
                                    }
                                    //左侧沟槽外侧盖板
                                    ptF = rightWallDots.First();
                                    ptFB = DPoint3d.Add(ptF, right, coverWidth);
                                    // The cap uses the same width and path as the wall but rises
                                    // cover_base_height above the first point instead of hanging
                                    // below it.
                                    DPoint3d ptFTop = ptFB + DPoint3d.FromXYZ(0, 0, (double)ditchTubeModel.cover_base_height);

                                    DPoint3d ptFTop2 = DPoint3d.Add(ptFTop, right, -coverWidth);

                                    Element outerCoverSurface = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateShapeElement1(new List<DPoint3d>()
                                    {  ptF,ptFB, ptFTop,ptFTop2,ptF }, 0), ele1);
                                    if (outerCoverSurface != null)
                                    {
                                        outerCoverSurface.AddToModel();

                                        LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                                        if (level != null)
                                            KSJElementUtil.SetLevelToElement(level, outerCoverSurface);
                                    }
                                }

                                //右侧靠近车站一侧的墙底

                                if (leftWallDots.Count > 1)
                                {
                                    Element ele1 = KSJApplication.CreateLineElement1(leftWallDots);

                                    DVector3d vec = leftWallDots[1] - leftWallDots[0];
                                    vec.NormalizeInPlace();
                                    // This wall turns its first segment clockwise instead, so its
                                    // section and cap extend to the other side of its own line; in
                                    // every other way the profiles match the wall above.
                                    DVector3d right = vec.Rotate90CWXY();
                                    DPoint3d ptF = leftWallDots.First();
                                    DPoint3d ptFB = DPoint3d.Add(ptF, right, coverWidth);
                                    DPoint3d ptFB1 = ptFB + DPoint3d.FromXYZ(0, 0, -(double)ditchTubeModel.wall_height);

                                    DPoint3d ptFB2 = DPoint3d.Add(ptFB1, right, -coverWidth);

                                    Element surface1 = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateShapeElement1(new List<DPoint3d>()
                                    {  ptF,ptFB, ptFB1,ptFB2,ptF }, 0), ele1);
                                    if (surface1 != null)
                                    {
                                        lineElements.Add(surface1);
                                        surface1.AddToModel();

                                        LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                                        if (level != null)
                                            KSJElementUtil.SetLevelToElement(level, surface1);
                                    }

                                    //右侧沟槽外侧盖板
                                    ptF = leftWallDots.First();
                                    ptFB = DPoint3d.Add(ptF, right, coverWidth);
                                    DPoint3d ptFTop = ptFB + DPoint3d.FromXYZ(0, 0, (double)ditchTubeModel.cover_base_height);

                                    DPoint3d ptFTop2 = DPoint3d.Add(ptFTop, right, -coverWidth);

                                    Element outerCoverSurface = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateShapeElement1(new List<DPoint3d>()
                                    {  ptF,ptFB, ptFTop,ptFTop2,ptF }, 0), ele1);
                                    if (outerCoverSurface != null)
                                    {
                                        outerCoverSurface.AddToModel();

                                        LevelHandle level = LevelUtil.FindLevelByName("变电所电缆沟");
                                        if (level != null)
                                            KSJElementUtil.SetLevelToElement(level, outerCoverSurface);
                                    }
                                }

                                //---------------放置支架

                                LevelHandle levelZhijia = LevelUtil.FindOrCreateLevelByName("变电所电缆沟支架", Core.GeneralUtil.ActiveModel);

                                //左侧

                                if (!string.IsNullOrEmpty(ditchModel.RackTypeLeft))
                                {
                                    //cellName
                                    string cellPathZhijia = milavan.BIMDesign.Core.EBDSystem.Instance.DgnlibTempaltePath + "\\" + ditchModel.RackTypeLeft;

                                    // The rack type is a path under the template folder, split
                                    // into the cell name (its last part) and the folder to attach
                                    // as a library; a type of "racks\R1" gives cell R1 from the
                                    // racks subfolder.
                                    string cellNameZhijia = System.IO.Path.GetFileName(cellPathZhijia);
                                    cellPathZhijia = System.IO.Path.GetDirectoryName(cellPathZhijia);
                                    KSJCell.AttachLibrary(cellPathZhijia);

                                    double distanceRack = ditchModel.RackStartLeft;

                                    // A temporary alignment through the wall points supplies
                                    // distances and tangents for the racks; it is deleted once the
                                    // loop ends.
                                    LinearEntity2dInPlan linearEntityRack = AlignmentUtil.CreateAlignmentByPointsAndElements(ActiveObjectSpace, Model, rightWallDots, "SubL", @"Alignment\Geom_Baseline");
                                    var itemcout = 0;
                                    // Racks run from RackStartLeft in steps of RackDistLeft while
                                    // short of the alignment length; a step of zero or less places
                                    // the first rack only.
                                    while (distanceRack < linearEntityRack.PlanGeometry.Length)
                                    {
                                        // The cell is created at the origin, rotated about the
                                        // origin by the tangent direction less a quarter turn, and
                                        // only then moved; rotating after the move would swing it
                                        // around the origin instead.
                                        Element elementCell = KSJCell.CreateCellFromLib(cellNameZhijia, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, cellPathZhijia);
                                        if (elementCell != null)
                                        {
                                            // itemcout rises only for cells that were created, so
                                            // numbers run without gaps, while distanceRack
                                            // advances on every pass.
                                            itemcout += 1;
                                            DPoint3d pos = AlignmentUtil.GetPointAtThreeDSpace(linearEntityRack, distanceRack, 0);
                                            var z = 0.0;
                                            LinearPoint linearpt = AlignmentUtil.GetLinearPointAtThreeDSpace(linearEntityRack, distanceRack, 0, out z);

                                            // The point on the wall line is lowered by wall_height
                                            // less InstallHeightLeft, which puts the rack
                                            // InstallHeightLeft above the wall's lower edge; with
                                            // wall_height 1.0 and 0.3, it drops by 0.7.
                                            pos.Z -= ((double)ditchTubeModel.wall_height - ditchModel.InstallHeightLeft);
                                            MSUtil.Rotate(elementCell, RotationMode.AROUND_Z, DPoint3d.Zero, -Math.PI / 2 + linearpt.TangentDirection);
                                            MSUtil.Move(elementCell, pos);
                                            elementCell.AddToModel();

                                            new ElectricPrjItemType(elementCell)
                                            {
                                                // Ids and Codes are numbered per side and per
                                                // trench, and name the trench.
                                                Id = fileObj.milavanCode + "-" + ditchModel.DitchNameNo + "-ZJL-" + itemcout.ToString(),
                                                Classification = "电缆",
                                                Code = ditchModel.DitchNameNo + "-L-" + itemcout.ToString(),
                                                Name = "支架",
                                                ESNum = "1",
                                                ESUnit = "个"
                                            }.Attach();

                                            // The rack level was found or created before the loop,
                                            // so unlike the trench solids, every rack gets a
                                            // level.
                                            KSJElementUtil.SetLevelToElement(levelZhijia, elementCell);
                                        }

                                        distanceRack += ditchModel.RackDistLeft;
                                        if (ditchModel.RackDistLeft <= 0)
                                            break;
                                    }

                                    // Removes the temporary alignment.
                                    KSJDomainModelManager.DeleteKSJObject(ActiveObjectSpace, linearEntityRack);

                                }
                                //右侧
                                if (!string.IsNullOrEmpty(ditchModel.RackTypeRight))
                                {
                                    //cellName
                                    string cellPathZhijia = EBDSystem.Instance.DgnlibTempaltePath + "\\" + ditchModel.RackTypeRight;

                                    // Same path split and library attach as the left side, using
                                    // RackTypeRight.
                                    string cellNameZhijia = System.IO.Path.GetFileName(cellPathZhijia);
                                    cellPathZhijia = System.IO.Path.GetDirectoryName(cellPathZhijia);
                                    KSJCell.AttachLibrary(cellPathZhijia);

                                    double distanceRack = ditchModel.RackStartRight;

                                    // The right racks follow leftWallDots through a temporary
                                    // "SubR" alignment, stepping from RackStartRight by
                                    // RackDistRight under the same loop rules as the left side.
                                    LinearEntity2dInPlan linearEntityRack = AlignmentUtil.CreateAlignmentByPointsAndElements(ActiveObjectSpace, Model, leftWallDots, "SubR", @"Alignment\Geom_Baseline");

                                    var itemcout = 0;
                                    while (distanceRack < linearEntityRack.PlanGeometry.Length)
                                    {
                                        Element elementCell = KSJCell.CreateCellFromLib(cellNameZhijia, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, cellPathZhijia);

                                        if (elementCell != null)
                                        {
                                            itemcout += 1;
                                            DPoint3d pos = AlignmentUtil.GetPointAtThreeDSpace(linearEntityRack, distanceRack, 0);
                                            var z = 0.0;
                                            LinearPoint linearpt = AlignmentUtil.GetLinearPointAtThreeDSpace(linearEntityRack, distanceRack, 0, out z);
                                            // install_height_right sets the height above the
                                            // wall's lower edge, as InstallHeightLeft does for the
                                            // left side.
                                            pos.Z -= ((double)ditchTubeModel.wall_height - ditchModel.install_height_right);
                                            MSUtil.Rotate(elementCell, RotationMode.AROUND_Z, DPoint3d.Zero, -Math.PI / 2 + linearpt.TangentDirection);
                                            MSUtil.Move(elementCell, pos);
                                            elementCell.AddToModel();

                                            new ElectricPrjItemType(elementCell)
                                            {
                                                // With file code F1, trench name G3 and the third
                                                // rack, the Id is F1-G3-ZJR-3 and the Code is
                                                // G3-R-3; the ZJR and R parts keep right racks apart
                                                // from left racks with the same number.
                                                Id = fileObj.milavanCode + "-" + ditchModel.DitchNameNo + "-ZJR-" + itemcout.ToString(),
                                                Classification = "电缆",
                                                Code = ditchModel.DitchNameNo + "-R-" + itemcout.ToString(),
                                                Name = "支架",
                                                ESNum = "1",
                                                ESUnit = "个"
                                            }.Attach();



                                            KSJElementUtil.SetLevelToElement(levelZhijia, elementCell);
                                        }

                                        distanceRack += ditchModel.RackDistRight;
                                        if (ditchModel.RackDistRight <= 0)
                                            break;
                                    }

                                    KSJDomainModelManager.DeleteKSJObject(ActiveObjectSpace, linearEntityRack);

                                }

                            }
                            else
                            {
                                // Otherwise the trench becomes DitchOffsetNum parallel hollow
                                // pipes along the line between the end points, each made from an
                                // outer and an inner circle swept along its own offset line.
                                var diameterOut = (double)ditchTubeModel.outer_diameter;
                                var diameterinner = (double)ditchTubeModel.inner_diameter;

                                //管壁之间的距离设置
                                var distOffset = 0.01;

                                // The bundle width is the pipe count times one outer diameter plus
                                // the gaps between them; for 3 pipes of 0.1 with a 0.01 gap it is 0.32.
                                var dist = diameterOut * ditchModel.DitchOffsetNum + distOffset * (ditchModel.DitchOffsetNum - 1);

                                Line line = new Line(dPointStart, dPointEnd);

                                // A DitchOffsetNum of zero or less runs no passes, so no pipe is
                                // made.
                                for (int k = 0; k < ditchModel.DitchOffsetNum; k++)
                                {
                                    // Pipe k is offset from half the bundle width less one radius,
                                    // stepping one diameter plus gap each time; with 0.32, 0.1 and
                                    // 0.01 the offsets are 0.11, 0 and -0.11.
                                    LinearElement offsetLine = line.GetOffsetElement(dist * 0.5 - (diameterOut) * 0.5 - k * (diameterOut + distOffset));
                                    DPoint3d startPoint = DPoint3d.Zero, endPoint = DPoint3d.Zero;
                                    offsetLine.GetCurveVector().GetStartEnd(out startPoint, out endPoint);

                                    Element linerEle = KSJElementUtil.LinerElementToMS(offsetLine, null);

                                    // dir points from the end back to the start. The matrix
                                    // columns are vertical, the horizontal perpendicular (dir × Z)
                                    // and dir itself, so the circle lies in the plane of the first
                                    // two, square to the pipe.
                                    DVector3d dir = startPoint - endPoint;
                                    dir.NormalizeInPlace();
                                    DMatrix3d matx = DMatrix3d.FromColumns(DVector3d.UnitZ, dir.CrossProduct(DVector3d.UnitZ), dir);
                                    Element circleOut = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateCircleElement1(startPoint, diameterOut * 0.5, matx, CircleCreationType.Center), linerEle);
                                    Element circleInner = KSJApplication.SweepProfileAlongPath3(KSJApplication.CreateCircleElement1(startPoint, diameterinner * 0.5, matx, CircleCreationType.Center), linerEle);

                                    if (circleInner != null && circleOut != null)
                                    {
                                        // The inner solid is subtracted from the outer one to
                                        // leave a hollow pipe; nothing is added unless both sweeps
                                        // and the subtraction succeed, and no level is set on
                                        // pipes.
                                        Element pipe = KSJApplication.SolidSubtract(circleOut, circleInner);
                                        if (pipe != null)
                                        {
                                            pipe.AddToModel();
                                        }
                                    }
                                }

                            }

                            // Reached only for trenches whose two alignments were found, in either
                            // branch.
                            KSJProgressBar.UpdateProgressBar(i, ditchModel.DitchNameNo);
                        }
                    }



                }

                KSJProgressBar.EndProgressBar();
                // Writes each entry on its own line to a text file with the design file's path and
                // a .txt extension, replacing any file there, then opens it with the system's
                // default program.
                if (errList.Count > 0)
                {
                    string filePath = Core.GeneralUtil.ComApp.ActiveDesignFile.FullName;
                    filePath = Path.ChangeExtension(filePath, "txt");
                    FileStream stream = new FileStream(filePath, FileMode.Create);
                    StreamWriter sw = new StreamWriter(stream, Encoding.Default);
                    foreach (string error in errList)
                    {
                        sw.WriteLine(error);
                    }
                    sw.Flush();
                    sw.Close();
                    stream.Close();
                    System.Diagnostics.Process.Start(filePath);
                }
            }
            catch (Exception error)
            {
                // Closes the progress bar that was left open when the run failed and shows the
                // exception message; elements added before the failure are not removed here.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", error.Message, true);
            }
        }

        //得到离线路偏移距离的坐标点 cx 沿线路中设计线前进方向 向左横偏为负值
        private DPoint3d GetMovePoint(LinearEntity2dInPlan linearEntity2DInPlan, double cx,  string station, List<string> mainRouteCodes, string routeCode, ref double dAngle, double distance = 0.0)
        {

            // stationCode is the route code when it appears in mainRouteCodes and null otherwise;
            // this decides whether the point is re-based onto a main line.
            var stationCode = mainRouteCodes.Find(x => x == routeCode);

            // The distance along the equipment's own route for the station string; it is replaced
            // below when a main line is used.
            var dis = StationEquationTools.GetDistanceFromStationString(linearEntity2DInPlan, station);
            var linearEntity = linearEntity2DInPlan;

            // For a route that is not a main line, the point is measured from a main line instead:
            // the first main line for left offsets, the second (or the only one) for right ones,
            // with the offset moved by that main line's perpendicular distance from the side route.
            if (string.IsNullOrEmpty(stationCode))
            {
                if (cx < 0)
                {
                    LinearEntity2dInPlan LEL2 = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[0]), Model) as LinearEntity2dInPlan;

                    // If the main line's alignment is not found, dis and cx stay as measured on
                    // the side route.
                    if (LEL2 != null)
                    {
                        dis = StationEquationTools.GetDistanceFromStationString(LEL2, station);
                        DPoint3d dptO = AlignmentUtil.GetPointAtThreeDSpace(LEL2, dis, 0);
                        LinearPoint lptO = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(dptO);

                        // lptO.Offset is the main line's point measured from the side route, so
                        // the offset is re-based onto the main line. Equipment at -5 on a side
                        // route whose main line lies at -3 ends at -5 - (-3) = -2 from the main
                        // line.
                        cx -= lptO.Offset;

                        linearEntity = LEL2;

                    }

                }
                else
                {
                    // This reads the second main route code, or the first when there is only one.
                    LinearEntity2dInPlan LEL1 = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[Math.Min(1, mainRouteCodes.Count - 1)]), Model) as LinearEntity2dInPlan;

                    // Same re-basing as the left case, onto the main line chosen above for right
                    // offsets.
                    if (LEL1 != null)
                    {
                        dis = StationEquationTools.GetDistanceFromStationString(LEL1, station);
                        DPoint3d dptO = AlignmentUtil.GetPointAtThreeDSpace(LEL1, dis, 0);
                        LinearPoint lptO = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(dptO);

                        cx -= lptO.Offset;

                        linearEntity = LEL1;
                    }
                }
            }
            //将偏距转换为线路时，再判断是向左偏还是向右偏

            dis += distance;

            // distance defaults to 0 and both callers pass 0. The linear point is read only for
            // its tangent direction, returned through dAngle; the point itself comes from a second
            // lookup at the same distance and offset.
            var z = 0.0;
            var lpt = AlignmentUtil.GetLinearPointAtThreeDSpace(linearEntity, dis, cx, out z);


            dAngle = lpt.TangentDirection;

            return AlignmentUtil.GetPointAtThreeDSpace(linearEntity, dis, cx);
        }

        /// <summary>
        /// Maps a route code to its route name and returns null when no route record has that code.
        /// </summary>
        private string GetRoute(string route_code)
        {
            DB.route route = new DB.route();
            if (!route.Exists(route_code))
                return null;
            route.GetModel(route_code);
            return route.route_name;
        }
        #endregion
    }
}
