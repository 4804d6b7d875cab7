/*
 * Builds 3D cable lines and duct pipes for the active rail point from its power_section_cable
 * rows. On install the command reads the duct types, every corridor and every electric equipment
 * instance. GetTXs then groups the rows by cable_no, turns each adjacent row pair into a segment,
 * and PlaceDianLan places each cable before the command exits. A segment's points come from the
 * power_l or power_r feature lines of the corridors on its route, clipped between two distances,
 * with equipment origins added at the ends. Side-change segments are filled in a second pass from
 * their neighbours' points, so that pass runs only after every segment of a cable exists.
 */
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.GeometryModel.RoadwayDesigner;
using Bentley.CifNET.LinearGeometry;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.DB;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.UI;
using KSJ.SDK.CivilCorridor;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace milavan.BIMDesign.Electric.Command
{
    partial class PlaceQuJianDianLan : KSJGeometryCommand
    {
        /// <summary>
        /// Full key-in string, returned by both KeyIn and KeyInCommand; the base constructor gets
        /// only the short command name.
        /// </summary>
        private const string COMMAND_STRING = @"EBDElectricCmd PlaceTXDianLan";
        public PlaceQuJianDianLan() : base(@"PlaceTXDianLan") { }

        protected override void OnBeforeRestartCommand()
        {

        }
        protected override string KeyIn => COMMAND_STRING;

        public static string KeyInCommand
        {
            get { return COMMAND_STRING; }
        }
        protected override void OnExit()
        {
        }

        /// <summary>
        /// Install parameters are not parsed. The command takes its input from the database and the
        /// active model instead.
        /// </summary>
        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (string.IsNullOrEmpty(unparsedParams))
            {
                return;
            }
        }

        protected override void MoveToNextState()
        {

        }

        /// <summary>
        /// The whole command runs here: prerequisites are set, all cables are built and placed, and
        /// Exit ends the command at once, so no data points are ever collected.
        /// </summary>
        protected override bool OnInstall()
        {
            this.SetPrerequisites(true);
            PersistForState();
            Exit();
            return true;
        }

        /// <summary>
        /// Loads the power_section_cable rows for one rail point code as objects. Single quotes are
        /// doubled so the code stays one SQL string literal, and a null code is treated as an empty
        /// one.
        /// </summary>
        private List<power_section_cable> GetCable(string railcode)
        {
            power_section_cable cab = new power_section_cable();
            string where = $"rail_point_code = '{(railcode ?? string.Empty).Replace("'", "''")}' ";
            return power_section_cable.GetList(cab.GetList(where));
        }
        /// <summary>
        /// Duct type records read by GetTaoGuan. GetTaoGuanData converts them into AllTaoGuanDatas,
        /// which SetDianL searches by number.
        /// </summary>
        List<ditch_tube_type> alldich = new List<ditch_tube_type>();
        List<TaoGaunData> AllTaoGuanDatas = new List<TaoGaunData>();
        /// <summary>
        /// Reads every ditch_tube_type record, using an empty filter.
        /// </summary>
        private void GetTaoGuan()
        {
            var ds = new ditch_tube_type().GetList("");
            alldich = ditch_tube_type.GetList(ds);
        }
        /// <summary>
        /// Copies each duct record into a TaoGaunData: ditch_type_no becomes num, the two diameters
        /// become Neijin and WaiJin, and ditch_tube becomes LeiXing. It appends to the list, so it
        /// must run after GetTaoGuan.
        /// </summary>
        private void GetTaoGuanData()
        {
            foreach (var tg in this.alldich)
            {
                TaoGaunData data = new TaoGaunData();
                data.num = tg.ditch_type_no;
                data.Neijin = (double)tg.inner_diameter;
                data.WaiJin = (double)tg.outer_diameter;
                data.LeiXing = (int)tg.ditch_tube;
                AllTaoGuanDatas.Add(data);
            }
        }

        /// <summary>
        /// Returns the first duct whose number matches, or null when none does.
        /// </summary>
        private TaoGaunData GetOneTaoGaunFormNum(int num)
        {
            return AllTaoGuanDatas.Find(obj => obj.num == num);
        }
        /// <summary>
        /// Builds one DLDianLan for each distinct cable_no among the rail point's rows. For n rows
        /// of a cable it makes n-1 segments from the pairs (0,1), (1,2) and so on, so each inner
        /// row ends one segment and starts the next; 4 rows give 3 segments. Distances come from
        /// equipment projections and are overridden by node_station. Sides come from left_right,
        /// and the duct comes from the pair's first row.
        /// </summary>
        private List<DLDianLan> GetTXs(string railcode, List<ElectricPrjItemType> models, List<Corridor> corrs)
        {
            power_section_cable cab = new power_section_cable();
            string where = $"rail_point_code = '{(railcode ?? string.Empty).Replace("'", "''")}' ";
            DataTable dt = cab.GetList(where).Tables[0];
            // Distinct cable numbers, one row each, taken from the query result.
            DataTable CodeDt = dt.DefaultView.ToTable(true, "cable_no");

            List<DLDianLan> Txs = new List<DLDianLan>();
            foreach (DataRow diandr in CodeDt.Rows)
            {
                DLDianLan TX = new DLDianLan();
                List<DLDianLanSeg> txSegs = new List<DLDianLanSeg>();
                string txcode = diandr["cable_no"].ToString();
                // All rows of this cable. The segment pairs below follow the order in which Select
                // returns them.
                DataRow[] drs = dt.Select("cable_no='" + txcode.Replace("'", "''") + "'");
                //只要是偶数就可以画 奇数会出现无路走的情况
                if (drs.Count() % 2 == 0)
                {
                    // A cable with an odd row count, say 3 rows, is skipped and produces no
                    // element at all.
                    DataRow firsr = drs.First();
                    DataRow lastdr = drs.Last();
                    //从第一行和最后一行获取电缆的起点(第一行)和终点(最后一行)数据
                    SetDianL(firsr, lastdr, models, ref TX);
                    // More than two rows means the cable has intermediate points, so it is marked
                    // as turning (GuaiWan).
                    if (drs.Count() > 2)
                    {
                        TX.GuaiWan = true;
                    }
                    for (int i = 0; i < drs.Count() - 1; i++)
                    {
                        DLDianLanSeg seg = new DLDianLanSeg();
                        ///每一行的数据都要有两个H  从H到H创建数据
                        var fir = drs[i];
                        var last = drs[i + 1];
                        if (fir["route_name"] != null)
                        {
                            seg.SrouteName = fir["route_name"].ToString();
                        }
                        if (last["route_name"] != null)
                        {
                            seg.ErouteName = last["route_name"].ToString();
                        }
                        double sDis = 0;
                        double eDis = 0;
                        DPoint3d sP = DPoint3d.Zero;
                        DPoint3d eP = DPoint3d.Zero;
                        bool isFirSheBei = false;
                        bool islastSheBei = false;
                        //获取设备的位置
                        if (!string.IsNullOrEmpty(fir["equipment_no"].ToString()))
                        {
                            string txName = fir["equipment_no"].ToString();
                            // When the equipment is found along the route, sP becomes its origin
                            // and sDis its distance along the route. Otherwise both stay zero and
                            // no point is inserted.
                            isFirSheBei = GetDisFormSheBei(seg.SrouteName, txName, models, out sP, out sDis);
                        }
                        if (!string.IsNullOrEmpty(last["equipment_no"].ToString()))
                        {
                            string txName = last["equipment_no"].ToString();
                            islastSheBei = GetDisFormSheBei(seg.ErouteName, txName, models, out eP, out eDis);
                        }
                        //获取增加的里程
                        if (!string.IsNullOrEmpty(fir["node_station"].ToString()))
                        {
                            // A node_station value replaces any distance found from equipment;
                            // GetDisFromBreakS converts the station text on the start route. sP is
                            // left as it was, so the equipment point is still inserted later.
                            var dis = fir["node_station"].ToString();
                            LinearEntity2dInPlan line = LinearEntityTools.GetLinearEntityFromName(seg.SrouteName, Model) as LinearEntity2dInPlan;
                            if (line != null)
                            {
                                sDis = AlignmentDLUtil.GetDisFromBreakS(line, dis);
                            }
                        }

                        if (!string.IsNullOrEmpty(last["node_station"].ToString()))
                        {
                            var dis = last["node_station"].ToString();
                            LinearEntity2dInPlan line = LinearEntityTools.GetLinearEntityFromName(seg.SrouteName, Model) as LinearEntity2dInPlan;
                            if (line != null)
                            {
                                eDis = AlignmentDLUtil.GetDisFromBreakS(line, dis);
                            }
                        }
                        //获取左右侧,0右侧1左侧
                        if (!string.IsNullOrEmpty(fir["left_right"].ToString()))
                        {
                            // A left_right value of 1 means left (SL true), and any other number
                            // means right. An empty value leaves SL at its default false, which is
                            // right. int.Parse throws on non-numeric text, and PersistForState
                            // catches and reports that.
                            int dir = int.Parse(fir["left_right"].ToString());
                            seg.SL = false;
                            if (dir == 1)
                                seg.SL = true;
                        }

                        if (!string.IsNullOrEmpty(last["left_right"].ToString()))
                        {
                            // The same rule applies to the segment's end side.
                            int dir = int.Parse(last["left_right"].ToString());
                            seg.EL = false;
                            if (dir == 1)
                                seg.EL = true;
                        }
                        //获取涵管类型
                        // -9999 marks "no duct type". A blank ditch_type keeps it, and SetDianL
                        // then skips the duct lookup.
                        seg.TaoGuanLeiX = -9999;
                        if (!string.IsNullOrEmpty(fir["ditch_type"].ToString()))
                        {
                            seg.TaoGuanLeiX = int.Parse(fir["ditch_type"].ToString());
                        }
                        // HasTaoGuan depends only on the first row's ditch_type; the second row's
                        // ditch_type is not read for this segment.
                        seg.HasTaoGuan = seg.TaoGuanLeiX != -9999;
                        // A segment whose two ends lie on different sides, for example SL true and
                        // EL false, becomes a side-change (GuoDuDuan) segment.
                        seg.GuoDuDuan = seg.SL != seg.EL;
                        seg.StartDis = sDis;
                        seg.EndDis = eDis;
                        DPoint3d beforePt = DPoint3d.Zero;
                        DPoint3d endPt = DPoint3d.Zero;
                        // The segment is added before its points are set. DLDianLanSeg is a class,
                        // so later changes made through seg show up in txSegs.
                        txSegs.Add(seg);
                        // Side-change segments get no corridor points here, only the equipment
                        // points inserted next. The second pass below sets their points.
                        if (!seg.GuoDuDuan)
                        {
                            SetDianL(ref seg, beforePt, endPt, corrs);
                        }
                        // Equipment origins bracket the corridor points: the start equipment goes
                        // first and the end equipment last.
                        if (isFirSheBei)
                        {
                            seg.pts.Insert(0, sP);
                        }
                        if (islastSheBei)
                        {
                            seg.pts.Add(eP);
                        }

                    }
                    //重新拿起点和终点信息，跨度段要替换之前起点和终点
                    for (int i = 0; i < txSegs.Count(); i++)
                    {
                        DLDianLanSeg seg = txSegs[i];
                        // A side-change segment needs the last point of the segment before it and
                        // the first point of the segment after it. At the cable's first or last
                        // segment its own equipment point stands in. Without a point on either side
                        // it keeps its own points and gets no duct.
                        if (txSegs[i].GuoDuDuan)
                        {
                            DLDianLanSeg seg_b = i > 0 ? txSegs[i - 1] : seg;
                            DLDianLanSeg seg_n = i < txSegs.Count() - 1 ? txSegs[i + 1] : seg;
                            if (seg_b.pts.Count > 0 && seg_n.pts.Count > 0)
                            {
                                // For example, between a segment ending at A and one starting at
                                // B, this segment becomes A, A one unit lower, B one unit lower,
                                // B. Any equipment points it held are replaced.
                                SetDianL(ref seg, seg_b == seg ? seg.pts.First() : seg_b.pts.Last(), seg_n == seg ? seg.pts.Last() : seg_n.pts.First(), corrs);
                            }
                            else
                            {
                                seg.HasTaoGuan = false;
                            }
                        }
                    }
                    TX.segs = txSegs;
                    Txs.Add(TX);
                }
            }
            return Txs;
        }
        /// <summary>
        /// Looks up the route alignment and the equipment by name. It returns true only when both
        /// exist, giving the equipment origin and the distance along the route of its perpendicular
        /// foot. On false both outputs are zero.
        /// </summary>
        private bool GetDisFormSheBei(string routeName, string shebeiNme, List<ElectricPrjItemType> models, out DPoint3d pt, out double dis)
        {
            pt = DPoint3d.Zero;
            dis = 0;
            var line = LinearEntityTools.GetLinearEntityFromName(routeName, Model) as LinearEntity2dInPlan;
            if (line != null)
            {
                var sb = GetOneBox(models, shebeiNme);
                if (sb != null)
                {
                    var pot = GetOri(sb.ItemTypeElement);
                    var distance = line.BaseGeometry.ProjectPointOnPerpendicular(pot).DistanceAlong;
                    pt = pot;
                    dis = distance;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Fills the cable's start from the first row and its end from the last: the equipment
        /// origin, its distance along that row's route and the equipment name. The cable code is
        /// set only when the start equipment is found, so a cable whose start equipment is missing
        /// keeps a null DianLanCode.
        /// </summary>
        private void SetDianL(DataRow fir, DataRow last, List<ElectricPrjItemType> models, ref DLDianLan tx)
        {
            //从第一行和最后一行获取电缆的起点(第一行)和终点(最后一行)数据
            if (fir != null && fir["route_name"] != null)
            {
                var roteNme = fir["route_name"].ToString();
                var routeLine = LinearEntityTools.GetLinearEntityFromName(roteNme, Model) as LinearEntity2dInPlan;
                if (routeLine != null && fir["equipment_no"] != null)
                {
                    roteNme = fir["equipment_no"].ToString();
                    var sbxm = GetOneBox(models, roteNme);
                    if (sbxm != null)
                    {
                        var sb = GetOri(sbxm.ItemTypeElement);
                        var distance = routeLine.BaseGeometry.ProjectPointOnPerpendicular(sb).DistanceAlong;
                        tx.orgS = sb;
                        tx.StartDis = distance;
                        tx.StartTXName = roteNme;
                        if (fir["cable_no"] != null)
                        {
                            tx.DianLanCode = fir["cable_no"].ToString();
                        }
                    }

                }
            }

            if (last != null && last["route_name"] != null)
            {
                var roteNme = last["route_name"].ToString();
                var endrouteLine = LinearEntityTools.GetLinearEntityFromName(roteNme, Model) as LinearEntity2dInPlan;
                if (endrouteLine != null && last["equipment_no"] != null)
                {
                    roteNme = last["equipment_no"].ToString();
                    var sbxm = GetOneBox(models, roteNme);
                    if (sbxm != null)
                    {
                        var sb = GetOri(sbxm.ItemTypeElement);
                        var distance = endrouteLine.BaseGeometry.ProjectPointOnPerpendicular(sb).DistanceAlong;
                        tx.orgE = sb;
                        tx.EndDis = distance;
                        tx.EndTXName = roteNme;
                    }
                }
            }
        }
        /// <summary>
        /// Sets a segment's points. A same-side segment takes the power_l or power_r feature line
        /// (chosen by SL) of every corridor on its start route, clipped to StartDis..EndDis and
        /// joined end to end; corridors without that line add nothing. A side-change segment
        /// becomes a four-point path from before to after that drops one unit in Z. In both cases
        /// the duct is looked up when TaoGuanLeiX is set.
        /// </summary>
        private void SetDianL(ref DLDianLanSeg seg, DPoint3d before, DPoint3d after, List<Corridor> all)
        {
            string leftLine = "power_l";
            string rightLine = "power_r";
            List<DPoint3d> pts = new List<DPoint3d>();
            if (!seg.GuoDuDuan)
            {
                var txNme = leftLine;
                if (!seg.SL)
                {
                    txNme = rightLine;
                }
                var plan = LinearEntityTools.GetLinearEntityFromName(seg.SrouteName, Model) as LinearEntity2dInPlan;
                var cors = GetCorsfromRouteName(all, seg.SrouteName);
                // Sorting by StartDistance keeps the pieces from several corridors on one route in
                // order along it before they are joined.
                cors.Sort((a, b) => a.StartDistance.CompareTo(b.StartDistance));
                foreach (var cor in cors)
                {
                    var line = CorridorUtil.GetFeatureLineFromName(cor, txNme);
                    if (line == null)
                    {
                        continue;
                    }
                    var points = GetPart(plan, seg.StartDis, seg.EndDis, line);
                    pts.AddRange(points);
                }
                if (seg.TaoGuanLeiX != -9999)
                {
                    seg.TaoGuanData = GetOneTaoGaunFormNum(seg.TaoGuanLeiX);
                }
                seg.pts = pts;
            }
            else
            {
                if (seg.TaoGuanLeiX != -9999)
                {
                    seg.TaoGuanData = GetOneTaoGaunFormNum(seg.TaoGuanLeiX);
                }
                //跨度用自动下翻
                List<DPoint3d> pps = new List<DPoint3d>();
                // Example: before (0,0,5) and after (4,0,5) give (0,0,5), (0,0,4), (4,0,4),
                // (4,0,5).
                pps.Add(before);
                var aa = before;
                aa.Z -= 1;
                pps.Add(aa);
                var bb = after;
                bb.Z -= 1;
                pps.Add(bb);
                pps.Add(after);
                seg.pts = pps;
            }
        }
        /// <summary>
        /// Loads the rail point record and stops if it does not exist. It then reads every route of
        /// the rail point's project and loads each route_code that exists into a local list.
        /// </summary>
        private void GetAllRoute(string railpoint)
        {
            List<route> routes = new List<route>();
            rail_point rail = new rail_point();
            rail.GetModel(railpoint);
            if (!rail.Exists(railpoint))
                return;
            route route = new route();
            string where = $"project_code = '{(rail.project_code ?? string.Empty).Replace("'", "''")}' ";
            foreach (DataRow item in route.GetList(where).Tables[0].Rows)
            {
                route temp = new route();
                if (temp.Exists(item["route_code"].ToString()))
                {
                    temp.GetModel(item["route_code"].ToString());
                    if (temp != null)
                        routes.Add(temp);
                }
            }
        }
        /// <summary>
        /// Finds a route by code in allRoute, or returns null when none matches.
        /// </summary>
        private route GetRoute(string route_code)
        {
            return allRoute.Find(obj => obj.route_code == route_code);
        }

        List<route> allRoute = new List<route>();
        /// <summary>
        /// Resolves a route code to its plan alignment through the route's name. It returns null
        /// when the code is unknown or no plan alignment has that name.
        /// </summary>
        private LinearEntity2dInPlan GetMainLine(string routcode)
        {
            var route = GetRoute(routcode);
            if (route != null)
            {
                return LinearEntityTools.GetLinearEntityFromName(route.route_name, Model) as LinearEntity2dInPlan;
            }
            return null;
        }

        /// <summary>
        /// Runs the whole placement. Duct types and corridors are read before cable data because
        /// GetTXs and SetDianL look them up, and equipment items are collected from the active
        /// model. Any exception closes the progress bar and shows its message, which also stops the
        /// cables not yet placed.
        /// </summary>
        private void PersistForState()
        {
            try
            {
                NavRailPointObject navRailPoint = ProjectManager.Instance.ActiveRailPoint;
                // Without an active rail point nothing is read or placed.
                if (navRailPoint == null)
                    return;
                KSJProgressBar.StartProgressBar("正在读取数据", 0, 1);
                GetTaoGuan();
                GetTaoGuanData();
              
                List<Corridor> allCorr = GetAllCor();
                KSJProgressBar.UpdateProgressBar(1);
                KSJProgressBar.EndProgressBar();
                List<ElectricPrjItemType> allShebeis = GetAllBoxs();
                //需要从设备中提取变电所的其实位置和结束位置
                //依次绘制其余xy位置对应的H的每一条线
                //连接起点和终点所有数据绘制
                List<DLDianLan> dianL = GetTXs(navRailPoint.milavanCode, allShebeis, allCorr);
                //电缆根据数据对线，然后偏移到对应的地方，多个路由的情况，还是需要提前把插出来的点排序，然后生成线。
                //给每一条电缆赋值属性信息(起点和终点)
                KSJProgressBar.StartProgressBar("正在创建电缆", 0, dianL.Count);
                int i = 0;
                foreach (var dianl in dianL)
                {
                    PlaceDianLan(dianl);
                    // The bar gets the index before it is incremented, so it reports 0 after the
                    // first cable.
                    KSJProgressBar.UpdateProgressBar(i++);
                }
                KSJProgressBar.EndProgressBar();
                // Fits the view to all elements once every cable has been placed.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception ex)
            {
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建路基失败", ex.Message, true);
            }
        }
      
        /// <summary>
        /// Gathers the corridors of every model that AlignmentUtil.GetallModel returns for the
        /// active model, in model order.
        /// </summary>
        private List<Corridor> GetAllCor()
        {
            List<Corridor> cors = new List<Corridor>();
            foreach (var model in AlignmentUtil.GetallModel(Model))
            {
                var cs = model.CorridorSet.Corridors;
                cors.AddRange(cs);
            }
            return cors;
        }
        /// <summary>
        /// Keeps the corridors whose true base horizontal alignment has exactly the given name; the
        /// comparison is case-sensitive.
        /// </summary>
        private List<Corridor> GetCorsfromRouteName(List<Corridor> all, string routeNme)
        {
            List<Corridor> cors = new List<Corridor>();
            LinearEntity routeBase = null;
            foreach (var corr in all)
            {
                routeBase = corr.BaseRule.TrueBaseHorizontal;
                if (routeNme == routeBase.Name)
                {
                    cors.Add(corr);
                }
            }
            return cors;
        }
        /// <summary>
        /// Builds a single line element for a whole cable from the comm_l or comm_r feature lines,
        /// with the start and end equipment origins added at the ends.
        /// </summary>
        private Element GetEl(DLDianLan dianl, List<Corridor> all)
        {
            string leftLine = "comm_l";
            string rightLine = "comm_r";
            List<DPoint3d> pts = new List<DPoint3d>();
            if (!dianl.GuaiWan)
            {
                var txNme = leftLine;

                foreach (var seg in dianl.segs)
                {
                    if (!seg.SL)
                    {
                        txNme = rightLine;
                    }
                    var plan = LinearEntityTools.GetLinearEntityFromName(seg.SrouteName, Model) as LinearEntity2dInPlan;
                    //一个H 有时候会有多个
                    var cors = GetCorsfromRouteName(all, seg.SrouteName);
                    cors.Sort((a, b) => a.StartDistance.CompareTo(b.StartDistance));
                    foreach (var cor in cors)
                    {
                        var line = CorridorUtil.GetFeatureLineFromName(cor, txNme);
                        if (line == null)
                        {
                            continue;
                        }
                        var points = GetPart(plan, seg.StartDis, seg.EndDis, line);
                        pts.AddRange(points);
                    }
                }
            }
            else
            {
                //有跨度的用自动下翻
                int sCount = 0;
                foreach (var seg in dianl.segs)
                {
                    var txNme = leftLine;

                    if (!seg.SL)
                    {
                        txNme = rightLine;
                    }
                    List<DPoint3d> pps = new List<DPoint3d>();
                    var plan = LinearEntityTools.GetLinearEntityFromName(seg.SrouteName, Model) as LinearEntity2dInPlan;
                    //一个H 有时候会有多个
                    var cors = GetCorsfromRouteName(all, seg.SrouteName);
                    cors.Sort((a, b) => a.StartDistance.CompareTo(b.StartDistance));
                    foreach (var cor in cors)
                    {
                        var line = CorridorUtil.GetFeatureLineFromName(cor, txNme);
                        if (line == null)
                        {
                            continue;
                        }
                        var points = GetPart(plan, seg.StartDis, seg.EndDis, line);
                        // Segments alternate. An even one (sCount 0, 2, …) gets a point one unit
                        // below its last point appended, and an odd one gets a point one unit
                        // below its first point prepended, so consecutive segments meet through a
                        // lowered link.
                        if (points.Count > 0 && sCount % 2 == 1)
                        {
                            var aa = points.First();
                            aa.Z -= 1;
                            pps.Add(aa);
                        }
                        pps.AddRange(points);
                        if (points.Count > 0 && sCount % 2 == 0)
                        {
                            var bb = points.Last();
                            bb.Z -= 1;
                            pps.Add(bb);
                        }
                    }
                    pts.AddRange(pps);
                    sCount++;
                }
            }
            // The equipment origins are added last, so they become the first and last vertices.
            pts.Insert(0, dianl.orgS);
            pts.Add(dianl.orgE);
            return KSJApplication.CreateLineElement1(pts);
        }
        /// <summary>
        /// Turns a cable into elements: one line through all segment points, then pipes for each
        /// run of consecutive segments that have a duct.
        /// </summary>
        private List<Element> GetEl(DLDianLan dianl)
        {
            List<Element> els = new List<Element>();
            List<DPoint3d> pts = new List<DPoint3d>();
            foreach (var seg in dianl.segs)
            {
                pts.AddRange(seg.pts);
            }
            // Distinct drops every repeated point and keeps its first occurrence. This removes
            // shared points, such as the neighbour points a side-change segment repeats.
            pts = pts.Distinct().ToList();
            var lineElement = KSJApplication.CreateLineElement1(pts);
            els.Add(lineElement);
            ///创建涵管
            List<DPoint3d> tgpts = new List<DPoint3d>();
            TaoGaunData taogan = null;
            // A run of segments with ducts is joined into one point list and built with the duct
            // data of the run's last segment; a segment without a duct closes the run. Example:
            // duct, duct, none, duct gives two pipe runs.
            foreach (var seg in dianl.segs)
            {
                if (seg.HasTaoGuan)
                {
                    tgpts.AddRange(seg.pts);
                    taogan = seg.TaoGuanData;
                }
                else
                {
                    if (tgpts.Count > 0)
                    {
                        var tgEls = taogan.Create(tgpts);
                        els.AddRange(tgEls);
                        tgpts.Clear();
                    }
                }
            }
            // Closes a run that reaches the cable's last segment.
            if (tgpts.Count > 0)
            {
                var tgEls = taogan.Create(tgpts);
                els.AddRange(tgEls);
            }
            return els;
        }
        /// <summary>
        /// Each element gets its line weight, color and style and is tagged with a
        /// CommunicationPrjItemType whose Code is the cable code. The item type is attached before
        /// the element is added to the model.
        /// </summary>
        private void PlaceDianLan(DLDianLan dianl)
        {
            List<Element> els = GetEl(dianl);
            foreach (Element fele in els)
            {
                if (fele != null)
                {
                    fele.SetLineWeightColorStyle(2, 3, -1);
                    CommunicationPrjItemType itemType = new CommunicationPrjItemType(fele);
                    itemType.Code = dianl.DianLanCode;
                    itemType.Attach();
                    fele.AddToModel();
                }
            }
        }
        /// <summary>
        /// 利用远点过去中线曲线，桩号，偏距所在点，得到埋深和大地坐标
        /// </summary>
        /// <param name="alignment">中线</param>
        /// <param name="distance">桩号</param>
        /// <param name="offset">偏距</param>
        /// <returns></returns>
        public static DPoint3d GetPointAtThreeDSpace(LinearEntity3d alignment, double distance, double offset)
        {
            double groundElevation = 0;
            LinearPoint linearPoint = alignment.BaseGeometry.GetPointAtDistanceOffset(distance, offset);
            // Without an active profile, the elevation is read from the profile of the alignment
            // stroked at a 0.01 tolerance. In both cases Z is the profile height at the station,
            // and the offset changes only X and Y.
            if (alignment.ParentActiveProfile == null)
            {
                LineString3d lineString3d = alignment.GetStrokedGeometry(0.01);
                groundElevation = lineString3d.ProfileDefinition.GetYAtX(distance);
            }
            else
            {
                groundElevation = alignment.ParentActiveProfile.BaseProfileGeometry.GetYAtX(distance);
            }
            DPoint3d dPoint3d = linearPoint.Coordinates;
            dPoint3d.Z = groundElevation;
            return dPoint3d;

        }
        /// <summary>
        /// Returns the feature line's vertices between the points that face two route distances.
        /// The distances are put in order first, so (50, 20) acts as (20, 50), and each route point
        /// at zero offset is projected perpendicularly onto the feature line. A missing route, a
        /// failed trim or a result that is not a LineString gives an empty list.
        /// </summary>
        private List<DPoint3d> GetPart(LinearEntity2dInPlan plan, double sdis, double edis, LinearEntity3d line)
        {
            if (sdis > edis)
            {
                var t = sdis;
                sdis = edis;
                edis = t;
            }
            List<DPoint3d> pts = new List<DPoint3d>();
            if (plan == null)
            {
                return pts;
            }
            var sP = plan.BaseGeometry.GetPointAtDistanceOffset(sdis, 0);
            var eP = plan.BaseGeometry.GetPointAtDistanceOffset(edis, 0);
            var sfoot = line.BaseGeometry.ProjectPointOnPerpendicular(sP.Coordinates);
            var efoot = line.BaseGeometry.ProjectPointOnPerpendicular(eP.Coordinates);

            // The end is trimmed first and the start second. This way the start foot is still on
            // the shortened geometry.
            var part = line.BaseGeometry.ExtendOrTrimEndByPoint(efoot.Coordinates);
            if (part == null)
            {
                return pts;
            }
            var part1 = part.ExtendOrTrimBeginByPoint(sfoot.Coordinates) as LineString;
            if (part1 != null)
            {
                pts = part1.GetVertices().ToList();
            }
            return pts;
        }
        #region
        /// <summary>
        /// Collects every ElectricPrjItemType instance in the active DGN model, each wrapped anew
        /// and detached.
        /// </summary>
        private List<ElectricPrjItemType> GetAllBoxs()
        {
            List<ElectricPrjItemType> sb = new List<ElectricPrjItemType>();
            foreach (var it in KSJItemType.FindAllInstance<ElectricPrjItemType>(Session.Instance.GetActiveDgnModel()))
            {
                var sbs = new ElectricPrjItemType(it);
                sbs.Detach();
                sb.Add(sbs);
            }
            return sb;
        }
        /// <summary>
        /// Returns the first equipment whose Name exactly equals the equipment number, or null.
        /// </summary>
        private ElectricPrjItemType GetOneBox(List<ElectricPrjItemType> boxs, string box_no)
        {

            return boxs.Find(x => x.Name == box_no);

        }
        /// <summary>
        /// 设备单元的原点（世界坐标）
        /// </summary>
        private DPoint3d GetOri(Element element)
        {
            return element.Origin;
        }
        #endregion
        //一条完整的电缆
        public class DLDianLan
        {
            public string StartTXName;
            public string EndTXName;
            /// <summary>
            /// True when the cable has more than two rows.
            /// </summary>
            public bool GuaiWan;
            public string DianLanCode;
            /// <summary>
            /// orgS and orgE are the start and end equipment origins; StartDis and EndDis are their
            /// distances along the first and last rows' routes.
            /// </summary>
            public DPoint3d orgS;
            public DPoint3d orgE;
            public double StartDis;
            public double EndDis;
            public List<DLDianLanSeg> segs = new List<DLDianLanSeg>();
        }
        //核心是从设备获取，项目，路途，桩号。直接获取到数据，然后在地面做一次拾取就能用。
        public class DLDianLanSeg : IComparable
        {
            public double StartDis;
            public double EndDis;
            /// <summary>
            /// SL and EL are true when that end lies on the left (left_right 1).
            /// </summary>
            public bool SL;
            public bool EL;
            public string SrouteName;
            public string ErouteName;
            public bool HasTaoGuan;
            /// <summary>
            /// Duct type number from ditch_type, or -9999 when the row gives none.
            /// </summary>
            public int TaoGuanLeiX;
            public bool GuoDuDuan;
            public TaoGaunData TaoGuanData;
            /// <summary>
            /// Vertices in drawing order, set by SetDianL and extended with equipment points by
            /// GetTXs.
            /// </summary>
            public List<DPoint3d> pts = new List<DPoint3d>();
            public int CompareTo(object obj)
            {
                return 0;
            }
        }
        //涵管类型
        public class TaoGaunData
        {
            /// <summary>
            /// num matches ditch_type_no and is the value segments look up; LeiXing comes from
            /// ditch_tube.
            /// </summary>
            public int num;
            public int LeiXing;
            public double Neijin;
            public double WaiJin;
            /// <summary>
            /// Only LeiXing 2 builds a pipe along pts from the inner and outer diameters. Every
            /// other type returns an empty list, so such ducts draw nothing.
            /// </summary>
            public List<Element> Create(List<DPoint3d> pts)
            {
                List<Element> els = new List<Element>();
                if (this.LeiXing == 2)
                {
                    els = KSJElementUtil.CreatePipe(Neijin, WaiJin, pts);
                }
                return els;
            }
        }
    }
}
