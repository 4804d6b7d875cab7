/*
 * Places electric equipment models for the active station as soon as the command is installed,
 * then exits. It reads the station's equipment records and routes, keeps one route per name, and
 * needs at least one main route. For each route found as a plan alignment in the model, each
 * equipment record on that route gets optional foundation cells and one equipment cell from the
 * template library. Each cell is tagged with an ElectricPrjItemType, turned to the route tangent
 * and moved to its station and offset. Records on a non-main route are positioned through
 * GetMovePoint against a main route. Cells missing from the library are collected and reported
 * together at the end.
 */
using KSJ.SDK.PlatformNET.ItemType;
using KSJ.SDK.MstnNet;
using KSJ.SDK.Command.KSJCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.LinearGeometry;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System.Windows.Forms;
using Bentley.GeometryNET;
using KSJ.SDK.CivilCorridor;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.ItemType;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// Command that does all its work inside OnInstall, so the state callbacks below are left
    /// empty.
    /// </summary>
    class PlaceESPStationEMCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text returned both by the instance KeyIn property and by the static KeyInCommand.
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESPowerStationEM";
        public PlaceESPStationEMCommand() : base("PlaceESPowerStationEM") { }
        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get
            {
                return COMMAND_STRING;
            }
        }

        /// <summary>
        /// Gives the same key-in text without needing a command instance.
        /// </summary>
        public static string KeyInCommand
        {
            get
            {
                return COMMAND_STRING;
            }
        }

        protected override void OnExit()
        {
        }

        protected override void ProcessInstallParams(string unparsedParams)
        {
        }

        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// Runs the whole placement synchronously and then calls Exit, so the command never waits
        /// for user input between steps.
        /// </summary>
        protected override bool OnInstall()
        {
            this.SetPrerequisites(true);
            this.PersistForState();
            this.Exit();
            return true;
        }

        /// <summary>
        /// Reads the data, places the cells and reports problems; any exception stops the remaining
        /// placement, closes the progress bar and is shown as an error.
        /// </summary>
        void PersistForState()
        {
            try
            {
                //获取当前站点编码
                NavRailPointObject navRailPointObject = ProjectManager.Instance.ActiveRailPoint;
                // Without an active station, or without a file code for the EBDEnum.CivilTypes
                // value passed below, there is nothing to place, so the method returns silently.
                if (navRailPointObject == null)
                  return;
                NavFileObject navFileObjectFromActiveDgnFile = navRailPointObject.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.电力系统);
                if (navFileObjectFromActiveDgnFile == null || string.IsNullOrEmpty(navFileObjectFromActiveDgnFile.milavanCode))
                  return;
                //-------设备不含预制基础坑，满足空间定位模型要求
                List<Element> cells = new List<Element>();
                // 获取该点电力设备数据
                List<ESPowerStationModel> ESEquipmentModels = (new ESPowerStationModel()).GetESPowerStationModel(ProjectManager.Instance.ActiveRailPointCode);
                //获取该点电力模型小类数据
                List<ElectricPrjItemType> electricPrjItemTypes = new List<ElectricPrjItemType>();
                // Collects the item-type data already attached to elements in the active model;
                // each instance is wrapped and detached before it is kept in the list.
                foreach (IDgnECInstance electricPrjItemTypeInstance in KSJItemType.FindAllInstance<ElectricPrjItemType>(Session.Instance.GetActiveDgnModel()))
                {
                    ElectricPrjItemType electricPrjItemType = new ElectricPrjItemType(electricPrjItemTypeInstance);
                    electricPrjItemType.Detach();
                    electricPrjItemTypes.Add(electricPrjItemType);
                } 
                //放置设备
                foreach (ESPowerStationModel equipmentModelItem in ESEquipmentModels)
                {
                    // Matches model item types to equipment records by code; records without a
                    // match are simply not added.
                    ElectricPrjItemType electricPrjItemType = electricPrjItemTypes.Find(x => x.Code == equipmentModelItem.equipment_code);
                    if (electricPrjItemType != null) { cells.Add(electricPrjItemType.ItemTypeElement); }
                } 
                //获取车站的线路
                List<RouteModel> routeModels = (new RouteModel()).GetRouteModels(ProjectManager.Instance.ActiveRailPointCode);
                List<string> routeCodesNum = new List<string>();
                List<string> routeNamesNum = new List<string>();
                List<string> mainRouteCode = new List<string>();
                foreach (RouteModel routeModel in routeModels)
                {
                    // Keeps only the first route of each name. A route without a code still counts
                    // as a name but adds no code. For example, route A with code a and route B
                    // with none give two names and one code, which triggers the mismatch warning
                    // below while processing continues.
                    if (!routeNamesNum.Contains(routeModel.Name))
                    {
                        routeNamesNum.Add(routeModel.Name);
                        if (!string.IsNullOrEmpty(routeModel.milavanCode))
                        {
                            routeCodesNum.Add(routeModel.milavanCode);
                            // A route counts as main only when its is_main value is 1, and only
                            // routes with a code can be main.
                            if (routeModel.Route.is_main == 1) { mainRouteCode.Add(routeModel.milavanCode); }
                        }
                    }
                }
                if (routeCodesNum.Count != routeNamesNum.Count)
                {
                    MessageBox.Show("该工点路线编码和路线名称个数不一致");
                }
                // Connecting routes are positioned relative to a main route, so without any main
                // route the command stops here before placing anything.
                if (mainRouteCode.Count == 0)
                {
                    MessageBox.Show("该车站无正线");
                    return;
                }

                //查找正线路线
                List<string> infoList = new List<string>();
                // Pairs each code with the name of its own route, so a route without a code
                // shifts no other route's name.
                foreach (string routeCode in routeCodesNum)
                {
                    // Find cannot return null here, since every code in routeCodesNum came from a
                    // route in routeModels.
                    string routeName = routeModels.Find(x => x.milavanCode == routeCode).Name;
                    bool connectingRoute = false;
                    // A code absent from mainRouteCode makes Find return null, which marks the
                    // route as connecting.
                    if (string.IsNullOrEmpty(mainRouteCode.Find(x => x == routeCode)))
                        connectingRoute = true;//该路线是出入场线或联系线
                        // This lookup runs for every route, main or connecting, because only the
                        // assignment above belongs to the if.
                        LinearEntity2dInPlan routeLE = LinearEntityTools.GetLinearEntityFromName(routeName, this.Model) as LinearEntity2dInPlan;
                        // A route whose name does not resolve to a plan alignment in this model is
                        // skipped without a message.
                        if (routeLE != null)
                        {
                            #region 放置设备
                            // Equipment records are tied to routes by route name, not by code.
                            List<ESPowerStationModel> routeModelItems = ESEquipmentModels.FindAll(a => a.route_name == routeName);
                            if (routeModelItems.Count == 0)
                                continue;
                            else
                            {
                                // The bar runs from 0 to Count-1 and is advanced with j + 1 after
                                // each record.
                                KSJProgressBar.StartProgressBar(string.Format("正在放置的电力设备模型……", routeName), 0, routeModelItems.Count - 1);
                                for (int j = 0; j < routeModelItems.Count; j++)
                                {
                                    //放置设备
                                    string information = string.Empty;
                                    // Collects the foundation and equipment cells of one record so
                                    // that step 2 can move them all to the same place.
                                    List<Element> elementModels = new List<Element>();

                                    // 有基础坑模型
                                    string typeValue = string.Empty;
                                    string nameValue = string.Empty;
                                    var elementModel = routeModelItems[j];
                                    // Foundations are built only when the record names a base
                                    // model; base_num decides whether one foundation is used or
                                    // several are spread across the width.
                                    if (!string.IsNullOrEmpty(elementModel.base_model))
                                    {
                                        // The configured path splits into a cell name and a
                                        // library folder. For example, base_model Sub\Base gives
                                        // the cell name Base in the folder Sub under the template
                                        // path.
                                        string model = EBDSystem.Instance.DgnlibTempaltePath + "\\" + elementModel.base_model;
                                        nameValue = System.IO.Path.GetFileName(model);
                                        model = System.IO.Path.GetDirectoryName(model);
                                        KSJCell.AttachLibrary(model);
                                        Element baseCell = null;
                                        // A single foundation stays at the local origin, so it
                                        // sits at the equipment's own insertion point.
                                        if (elementModel.base_num == 1)
                                        {
                                            baseCell = KSJCell.CreateCellFromLib(nameValue, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, model);
                                            if (baseCell != null)
                                            {
                                                //添加至用于返回变电所其它模型的集合
                                                elementModels.Add(baseCell);
                                                new ElectricPrjItemType(baseCell)
                                                {
                                                    // The Id gets a fixed suffix while Code keeps the
                                                    // plain equipment code, unlike the numbered Codes
                                                    // given to multiple foundations.
                                                    Id = elementModel.equipment_code + "-基础",
                                                    Classification = "基础",
                                                    Code = elementModel.equipment_code,
                                                    Name = nameValue,
                                                    ESNum = "1",
                                                    ESUnit = "个"
                                                }.Attach();
                                            }
                                            else
                                            {
                                                // A missing cell is not fatal; the message is
                                                // collected and shown with the others after all
                                                // routes are done.
                                                information = string.Format("编号为{0}设备在族库{1}无模型{2}", elementModel.equipment_code, model, nameValue);
                                                infoList.Add(information);
                                            }
                                          
                                        }
                                        else
                                        {
                                            // Foundations are spread evenly over equipment_width
                                            // with base_num - 1 gaps between them. With width 3
                                            // and base_num 4 the gap is 1, and the shifts are
                                            // -1.5, -0.5, 0.5 and 1.5.
                                            double width = elementModel.equipment_width;
                                            double disNum = width / (elementModel.base_num - 1);
                                            for (int i = 0; i < elementModel.base_num; i++)
                                            {
                                                baseCell = KSJCell.CreateCellFromLib(nameValue, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, model);
                                                if (baseCell != null)
                                                {
                                                    // Shifts each foundation along local X by minus half
                                                    // the width plus i gaps. For example, width 4 and
                                                    // spacing 2 give -2, 0 and 2.
                                                    MSUtil.Move(baseCell, new DPoint3d(-width * 0.5 + i * disNum, 0));
                                                    elementModels.Add(baseCell);
                                                    new ElectricPrjItemType(baseCell)
                                                    {
                                                        // Ids and Codes are numbered from 1, so the third
                                                        // foundation of equipment E gets Code E-3.
                                                        Id = elementModel.equipment_code + "基础" + (i + 1).ToString(),
                                                        Classification = "基础",
                                                        Code = elementModel.equipment_code + "-" + (i + 1).ToString(),
                                                        Name = nameValue,
                                                        ESNum = "1",
                                                        ESUnit = "个"
                                                    }.Attach();
                                                }
                                                else
                                                {
                                                    information = string.Format("编号为{0}设备在族库{1}无模型{2}", elementModel.equipment_code, model, nameValue);
                                                    infoList.Add(information);
                                                }
                                            }
                                        }
                                    }
                                    //1.放置设备
                                    typeValue = EBDSystem.Instance.DgnlibTempaltePath + "\\" + elementModel.equipment_model;
                                    nameValue = System.IO.Path.GetFileName(typeValue);
                                    typeValue = System.IO.Path.GetDirectoryName(typeValue);
                                    KSJCell.AttachLibrary(typeValue);
                                    Element cell = KSJCell.CreateCellFromLib(nameValue, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), false, typeValue);
                                    if (cell == null)
                                    {
                                        information = string.Format("{0}号设备在族库{1}无设备model名称{2}", elementModel.equipment_code, typeValue, nameValue);
                                        infoList.Add(information);
                                    }
                                    else
                                    {
                                        elementModels.Add(cell);
                                        new ElectricPrjItemType(cell)
                                        {
                                            Id = elementModel.equipment_code,
                                            Classification = "设备",
                                            Code = elementModel.equipment_code,
                                            Name = nameValue,
                                            ESNum = "1",
                                            ESUnit = "个"
                                        }.Attach();
                                    }

                                    //2.参考路线放置设备
                                    foreach (var e in elementModels)
                                    {
                                        // The sign of the offset picks the side, and the cell is
                                        // turned a quarter turn from the tangent toward that side.
                                        // For example, tangent 0 and offset -3 give a rotation of
                                        // -π/2.
                                        int iLeftRight = 1;
                                        if (elementModel.equipment_offset < 0)
                                            iLeftRight = -1;
                                        double direction = 0;
                                        double station;
                                        DPoint3d dpoint = DPoint3d.Zero;
                                        // On a main route the station and offset are read directly
                                        // on this route. A connecting route hands both to
                                        // GetMovePoint, which can switch to a main line and passes
                                        // its tangent back through direction.
                                        if (!connectingRoute)
                                        {
                                            station = StationEquationTools.GetDistanceFromStationString(routeLE, elementModel.equipment_station);
                                            direction = AlignmentUtil.GetLinearPointAtThreeDSpace(routeLE, station, elementModel.equipment_offset, out double z).TangentDirection;
                                            dpoint = AlignmentUtil.GetPointAtThreeDSpace(routeLE, station, elementModel.equipment_offset);
                                        }
                                        else
                                        {
                                            direction = 0;
                                            dpoint = GetMovePoint(routeLE, elementModel.equipment_offset, elementModel.equipment_station, mainRouteCode, routeCode, ref direction);
                                        }
                                        // Rotation is about the global origin, so it must happen
                                        // before the move; moving first would swing the placed
                                        // cell around the origin.
                                        MSUtil.Rotate(e, RotationMode.AROUND_Z, DPoint3d.Zero, direction + iLeftRight * Math.PI * 0.5);
                                        MSUtil.Move(e, dpoint);
                                        // Each cell is added to the model only after its final
                                        // rotation and position are set.
                                        e.AddToModel();
                                    }
                                    KSJProgressBar.UpdateProgressBar(j + 1, "");
                                }
                      
                        // Closes the bar for this route; each route with equipment opens its own
                        // bar.
                        KSJProgressBar.EndProgressBar();
                                #endregion
                                // Refits the view after each route with equipment, and once more
                                // after all routes.
                                KSJKeyIn.KeyIn("EBDCmd FitAllView");
                            }

                        }
                    }
                // Collected missing-library messages are shown together in one box, one message
                // per line.
                if (infoList.Count > 0)
                    MessageBox.Show(string.Join("\r\n", infoList));
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception e)
            {
                // Closes any progress bar left open by the exception before the error is shown.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", e.Message, true);
            }
        }
        /// <summary>
        /// Returns the 3D point at a station and offset, and passes out the tangent direction
        /// through dAngle. For a route that is not in mainRouteCodes, a negative offset is measured
        /// from the first main line and a non-negative offset from the second, or from the first
        /// when there is only one. Both the station and the offset are converted to that main line.
        /// </summary>
        DPoint3d GetMovePoint(LinearEntity2dInPlan linearEntity2DInPlan, double cx, string station, List<string> mainRouteCodes, string routeCode, ref double dAngle, double distance = 0)
        {
            #region 计算偏移量
            // Find returns null for a code not in mainRouteCodes, so only such routes are moved
            // onto a main line. For a main route the station and offset stay on
            // linearEntity2DInPlan.
            string tt = mainRouteCodes.Find(x => x == routeCode);
            double cm = StationEquationTools.GetDistanceFromStationString(linearEntity2DInPlan, station);
            LinearEntity2dInPlan routeMain = linearEntity2DInPlan;
            if (string.IsNullOrEmpty(tt))//出入场线，联系线
            {
                // The sign of the offset picks which main line the offset is measured from.
                if (cx < 0)
                {
                    // Needs at least one main route code.
                    LinearEntity2dInPlan routeFound = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[0]), this.Model) as LinearEntity2dInPlan;
                    // Station is re-read on the main line once it is found.
                    if (routeFound != null)
                    {
                        cm = StationEquationTools.GetDistanceFromStationString(routeFound, station);
                        DPoint3d tx = AlignmentUtil.GetPointAtThreeDSpace(routeFound, cm, 0);
                        // The main line's point at that station is projected onto the connecting
                        // route, and its perpendicular offset there is removed from cx. For
                        // example, cx -5 with the main line at offset -3 leaves -2, measured from
                        // the main line.
                        LinearPoint lp = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(tx);
                        cx -= lp.Offset;
                        routeMain = routeFound;
                    }
                }
                else
                {
                    // Uses index 1 when there are two or more main codes, otherwise index 0. For
                    // example, codes [A] give A, and [A, B, C] give B.
                    LinearEntity2dInPlan routeFound = LinearEntityTools.GetLinearEntityFromName(GetRoute(mainRouteCodes[Math.Min(1, mainRouteCodes.Count - 1)]), this.Model) as LinearEntity2dInPlan;
                    // If the main line is not found, cm and cx stay as read on the connecting
                    // route, and routeMain remains that route.
                    if (routeFound != null)
                    {
                        cm = StationEquationTools.GetDistanceFromStationString(routeFound, station);
                        DPoint3d tx = AlignmentUtil.GetPointAtThreeDSpace(routeFound, cm, 0);
                        LinearPoint lp = linearEntity2DInPlan.PlanGeometry.ProjectPointOnPerpendicular(tx);
                        cx -= lp.Offset;
                        routeMain = routeFound;
                    }
                }
            }
            // distance defaults to 0; when given, it shifts the final station by that much along
            // routeMain.
            cm += distance;
            #endregion
            double zx = 0;
            // The tangent is read at the same station and offset as the returned point; the
            // elevation passed out here is not used.
            LinearPoint linearPointMain = AlignmentUtil.GetLinearPointAtThreeDSpace(routeMain, cm, cx, out zx);
            dAngle = linearPointMain.TangentDirection;
            return AlignmentUtil.GetPointAtThreeDSpace(routeMain, cm, cx);
        }
    
        /// <summary>
        /// Looks up a route name by route code in the route table, returning null when the code has
        /// no record.
        /// </summary>
        string GetRoute(string route_code)
        {
            DB.route rt = new DB.route();
            if (!rt.Exists(route_code))
            {
                return null;
            }
            // GetModel loads the record so that route_name can be read from the same object.
            rt.GetModel(route_code);
            return rt.route_name;
        }
    }
}
