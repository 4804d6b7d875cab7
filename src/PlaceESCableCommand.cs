/*
 * Builds swept cable solids in the active model from the cable route rows stored for the active
 * electric file. OnInstall runs PersistForState once and then exits. PersistForState loads the
 * rows, snapshots the model's ElectricPrjItemType instances and removes earlier items named after
 * each cable number. For every cable with at least two nodes it then walks consecutive node pairs
 * and builds line, arc or spline segments between connection points named CP… on the matched node
 * elements. ESCableRank supplies per-side diameter tables that space cables beside each other at
 * shared nodes. Each joined path is swept by a circle of the cable's diameter and tagged with
 * code, name and length.
 */
using KSJ.SDK.Command;
using KSJ.SDK.MstnNet;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Structs;
using Bentley.GeometryNET.Utilities;
using Bentley.MstnPlatformNET;
using KSJ.SDK.PlatformNET.ItemType;
using Bentley.CifNET.LinearGeometry;
using Bentley.CifNET.Tool;
using Bentley.CifNET.GeometryModel;
using Bentley.CifNET.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.ItemType;
using KSJ.PublicFunc.Util;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// 放置配电所电缆
    /// </summary>
    class PlaceESCableCommand : KSJ.SDK.Command.KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text returned by both KeyIn and the static KeyInCommand, so the two always agree.
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESCable";
        public PlaceESCableCommand() : base("PlaceESCable") { }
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
        }

        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// The whole placement runs inside OnInstall, and Exit is called straight afterwards, so
        /// the work happens in one pass when the key-in is issued.
        /// </summary>
        protected override bool OnInstall()
        {
            base.SetPrerequisites(true);
            this.PersistForState();
            base.Exit();
            return true;
        }

        /// <summary>
        /// 放置配电所电缆模型
        /// </summary>
        private void PersistForState()
        {
            // Any exception in the body ends the progress bar and is shown as one error message
            // with the exception text. This includes an Order outside the seven-slot diameter
            // table.
            try
            {
                NavRailPointObject navObj = ProjectManager.Instance.ActiveRailPoint;
                // With no active rail point, no electric file object or an empty code, the method
                // returns before the progress bar starts, so nothing is deleted or drawn.
                if (navObj == null) return;
                NavFileObject navFileObj = navObj.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.Electric);
                if (navFileObj == null || string.IsNullOrEmpty(navFileObj.milavanCode)) return;

                ESCableModel electricCableModel = new ESCableModel();
                // Rows for every cable of this file, loaded by its milavanCode; an empty list also
                // returns early.
                List<ESCableModel> pModels = electricCableModel.GetESCableModel(navFileObj.milavanCode);
                if (pModels.Count == 0) return;
                List<ElectricPrjItemType> electricPrjItemTypes = new List<ElectricPrjItemType>();
                // Snapshot taken once, before any deletion; every later lookup by Code, Name and
                // Classification searches this list rather than the model.
                foreach (var p in Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel().FindAllInstance<ElectricPrjItemType>())
                {
                    ElectricPrjItemType item = new ElectricPrjItemType(p);
                    item.Detach();
                    electricPrjItemTypes.Add(item);
                }

                // The bar's maximum is the row count, while the counter i grows once per node
                // pair, which is one less than the node count of each cable. The counter therefore
                // never exceeds the maximum.
                KSJProgressBar.StartProgressBar("正在放置配电所电缆……", 0, pModels.Count);
                int i = 0;

                // Distinct cable numbers in first-seen order; each one yields at most one swept
                // cable.
                List<string> texts = new List<string>();
                foreach (var pModel in pModels)
                {
                    if (!texts.Contains(pModel.CableNo))
                    {
                        texts.Add(pModel.CableNo);
                    }
                }
                Dictionary<string, List<double>> layerAndorderWithCableDiameter = new Dictionary<string, List<double>>();
                // The side-keyed diameter tables are built once, from a fresh load of the same
                // file's rows, and every cable below shares them.
                ESCableRank(pModels[0].GetESCableModel(navFileObj.milavanCode), ref layerAndorderWithCableDiameter);

                // For each cable number, the first snapshot item whose Name equals it is deleted
                // from the model; further items with the same name are left in place.
                foreach(var text in texts)
                {
                    ElectricPrjItemType EPI = electricPrjItemTypes.Find(x => x.Name == text);
                    if (EPI != null)
                    {
                        EPI.ItemTypeElement.DeleteFromModel();
                    }
                }

                //拆分不同缆号的电缆
                for (int k = 0; k < texts.Count; k++)
                {
                    List<DPoint3d> polyEndPoinds = new List<DPoint3d>();
                    // Rows of cable k; a cable with fewer than two rows has no segment and
                    // produces nothing.
                    List<ESCableModel> models = pModels.FindAll(x => x.CableNo == texts[k]);
                    
                    //一条电缆至少有两个变电所模型节点
                    if (models.Count >= 2)
                    {
                        //根据节点序号对该类电缆的节点进行排序
                        models.Sort((x, y) => x.NodeNo.CompareTo(y.NodeNo));

                        Element ele1 = null;
                        DPoint3d cpPoint = DPoint3d.Zero;
                        // cpPoint is the CP0 point of the element matched to the third node, and
                        // the first and last segments turn against it. With only two nodes, or
                        // when no element matches, it stays at the origin.
                        ElectricPrjItemType electricPrjItemType = models.Count > 2 ? electricPrjItemTypes.Find(x => x.Code == models[2].NodeName) : null;
                        if (electricPrjItemType != null)
                        {
                            ele1 = electricPrjItemType.ItemTypeElement;
                        }
                        if (ele1 != null)
                        {
                            cpPoint = MSUtil.GetBasePointOfCellByCellName(ele1, "CP0");
                        }

                        // CableDiameter is in millimetres, so 50 mm gives 0.05, and the profile
                        // circle below uses half of it.
                        double diameter = models[0].CableDiameter * 0.001;

                        // previousStartPoint keeps the first segment's start port, where the
                        // profile circle is placed. crossingEndPoint and previousEndPoint carry
                        // the last drawn pair's reference point and end port forward.
                        DPoint3d previousStartPoint = DPoint3d.Zero;
                        DPoint3d previousEndPoint = DPoint3d.Zero;
                        DPoint3d crossingEndPoint = DPoint3d.Zero;
                        // ele4 hands this pair's second-node element to the next pair as its first
                        // node, so each inner node element is looked up once.
                        Element ele4 = null;
                        DMatrix3d dMatrix3d = DMatrix3d.Identity;
                        List<Element> lineElements = new List<Element>();
                        //操作电缆的模型节点1
                        for (int j = 0; j < models.Count - 1; j++)
                        {
                            ESCableModel model1 = models[j];
                            ESCableModel model2 = models[j + 1];

                            // Maps node_type to the Classification used to match the node element.
                            // 2 gives the indoor-cabinet label, 3 or 4 the cable label and 5 the
                            // structure label; any other value, including 1, gives the
                            // outdoor-equipment label.
                            string nodeType1 = "室外设备";
                            if(model1.node_type == 2)
                            {
                                nodeType1 = "室内机柜";
                            }
                            else if(model1.node_type == 3 || model1.node_type == 4)
                            {
                                nodeType1 = "电缆";
                            }
                            else if (model1.node_type == 5)
                            {
                                nodeType1 = "架构";
                            }

                            // Same mapping for the second node of the pair.
                            string nodeType2 = "室外设备";
                            if (model2.node_type == 2)
                            {
                                nodeType2 = "室内机柜";
                            }
                            else if (model2.node_type == 3 || model2.node_type == 4)
                            {
                                nodeType2 = "电缆";
                            }
                            else if (model2.node_type == 5)
                            {
                                nodeType2 = "架构";
                            }
                            i++;
                            Element ele2 = ele4;
                            Element ele3 = null;
                            // Only the first pair looks up its first node; later pairs inherit it
                            // through ele4. If a second-node lookup fails, ele4 becomes null and
                            // the following pair is skipped as well. A skipped pair leaves the
                            // carried points unchanged.
                            if (j == 0)
                            {
                                ElectricPrjItemType electricPrjItemType1 = electricPrjItemTypes.Find(x => x.Code == model1.NodeName && x.Classification == nodeType1);
                                if (electricPrjItemType1 != null)
                                {
                                    ele2 = electricPrjItemType1.ItemTypeElement;
                                }
                                ElectricPrjItemType electricPrjItemType2 = electricPrjItemTypes.Find(x => x.Code == model2.NodeName && x.Classification == nodeType2);
                                if (electricPrjItemType2 != null)
                                {
                                    ele3 = electricPrjItemType2.ItemTypeElement;
                                }
                                ele4 = ele3;
                            }
                            else
                            {
                                ElectricPrjItemType electricPrjItemType3 = electricPrjItemTypes.Find(x => x.Code == model2.NodeName && x.Classification == nodeType2);
                                if (electricPrjItemType3 != null)
                                {
                                    ele3 = electricPrjItemType3.ItemTypeElement;
                                }
                                ele4 = ele3;
                            }

                            // Both node elements are needed to read connection points; otherwise
                            // the pair draws nothing but still advances the progress bar.
                            if (ele2 != null && ele3 != null)
                            {
                                string cellName1 = string.Empty;
                                string cellName2 = string.Empty;
                                // Port names follow one rule: an end node uses CP plus Order, and
                                // an inner node uses CP plus Layer, with -L for NodeDirection 1
                                // and -R for 2. For example, Layer 2 with NodeDirection 1 gives
                                // CP2-L, and Order 3 at an end gives CP3.
                                if (j==0)
                                {
                                    cellName1 = "CP" + model1.Order;
                                }
                                else
                                {
                                    cellName1 = "CP" + model1.Layer;
                                    if (model1.NodeDirection == 1)
                                    {
                                        cellName1 = "CP" + model1.Layer + "-L";
                                    }
                                    else if (model1.NodeDirection == 2)
                                    {
                                        cellName1 = "CP" + model1.Layer + "-R";
                                    }
                                }

                                if (j == models.Count - 2)
                                {
                                    cellName2 = "CP" + model2.Order;
                                }
                                else
                                {
                                    cellName2 = "CP" + model2.Layer;
                                    if (model2.NodeDirection == 1)
                                    {
                                        cellName2 = "CP" + model2.Layer + "-L";
                                    }
                                    else if (model2.NodeDirection == 2)
                                    {
                                        cellName2 = "CP" + model2.Layer + "-R";
                                    }
                                }                                
                                DPoint3d startPoint = DPoint3d.Zero;
                                DPoint3d endPoint = DPoint3d.Zero;
                                DPoint3d cellStartPoint = DPoint3d.Zero;
                                DPoint3d cellEndPoint = DPoint3d.Zero;
                                // startPoint and endPoint are reference points (CP0 or a side
                                // variant), and cellStartPoint and cellEndPoint are the cable
                                // ports. On the first pair all four points are read from the
                                // elements.
                                if (j == 0)
                                {
                                    startPoint = MSUtil.GetBasePointOfCellByCellName(ele2, "CP0");
                                    endPoint = MSUtil.GetBasePointOfCellByCellName(ele3, "CP0");
                                    cellStartPoint = MSUtil.GetBasePointOfCellByCellName(ele2, cellName1);
                                    cellEndPoint = MSUtil.GetBasePointOfCellByCellName(ele3, cellName2);
                                    previousStartPoint = cellStartPoint;
                                }
                                else
                                {
                                    // Later pairs start exactly where the previous pair ended, at
                                    // its reference point and its possibly offset end port, which
                                    // keeps the path continuous.
                                    startPoint = crossingEndPoint;
                                    cellStartPoint = previousEndPoint;
                                    string cellName_0 = "CP0";
                                    if (model2.NodeDirection == 1)
                                    {
                                        cellName_0 = "CP0-L";
                                    }
                                    else if (model2.NodeDirection == 2)
                                    {
                                        cellName_0 = "CP0-R";
                                    }
                                    // At an inner node the reference point is CP0, CP0-L or CP0-R,
                                    // matching the side used in the port name.
                                    endPoint = MSUtil.GetBasePointOfCellByCellName(ele3, cellName_0);
                                    cellEndPoint = MSUtil.GetBasePointOfCellByCellName(ele3, cellName2);
                                }
                                // endPoint is lifted to its port's height, so vector3d2, from the
                                // end port toward its reference point, has no vertical part. The
                                // side offset below therefore moves the port only in plan.
                                if (j>0)
                                {
                                    startPoint.Z = cellStartPoint.Z;
                                }
                                endPoint.Z = cellEndPoint.Z;

                                DVector3d vector3d1 = startPoint - cellStartPoint;
                                DVector3d vector3d2 = endPoint - cellEndPoint;
                                vector3d1.NormalizeInPlace();
                                vector3d2.NormalizeInPlace();
                                if (j < models.Count - 1)
                                {
                                    // value becomes the distance from the end port toward its
                                    // reference point at which this cable sits beside the other
                                    // cables on the same side.
                                    double value = 0.0;
                                    List<double> diameters = new List<double>();   
                                    double elapse = 0.0;                                  
                                    string para = string.Empty;
                                    // Side key: a NodeName containing L- or NodeDirection 1 gives
                                    // L-, and R- or NodeDirection 2 gives R-. With neither, the
                                    // key stays empty, no table matches and value stays 0.
                                    if (model2.NodeName.Contains("L-") || model2.NodeDirection == 1)
                                    {
                                        para = "L-";
                                    }
                                    else if (model2.NodeName.Contains("R-") || model2.NodeDirection == 2)
                                    {
                                        para = "R-";
                                    }
                                    double gap = 10 * 0.001;
                                    // Example with an L- table of 50, 0, 30 (mm) and Order 3:
                                    // elapse = 0.03 + 0.01 = 0.04, and slot 1 adds 0.05 + 0.01 =
                                    // 0.06. The empty slot 2 adds elapse 0.04, and then half of
                                    // elapse, 0.02, is added, so value = 0.12. Occupied slots take
                                    // their diameter plus the 10 mm gap, and empty slots take this
                                    // cable's own width.
                                    if (layerAndorderWithCableDiameter.TryGetValue(para, out diameters))
                                    {
                                        // Order must lie between 1 and 7 to index the seven-slot
                                        // table; any other value throws and ends in the catch
                                        // below.
                                        elapse = diameters[model2.Order-1] * 0.001 + gap;
                                        int layer = model2.Order - 1;
                                        for (int n = 0; n < layer; n++)
                                        {
                                            double layerdouble = diameters[n];
                                            if(MathUtility.DoubleIsZero(layerdouble,0.001))
                                            {
                                                layerdouble = elapse;
                                                value += layerdouble;
                                            }
                                            else
                                            {
                                                value += layerdouble * 0.001 + gap;
                                            }
                                        }
                                        value += elapse * 0.5;
                                    }
                                    // The offset is applied on every pair except the last, so the
                                    // final port is reached exactly. With two nodes the j == 0
                                    // test applies it anyway.
                                    if(j == 0)
                                    {
                                        cellEndPoint = DPoint3d.Add(cellEndPoint,vector3d2,value);
                                    }
                                    else if (j!=models.Count - 2)
                                    {
                                        cellEndPoint = DPoint3d.Add(cellEndPoint, vector3d2, value);
                                    }                                    
                                }

                                // These are set before the shape branches, so the indoor-cabinet
                                // end case below reads this pair's own endPoint through
                                // crossingEndPoint.
                                crossingEndPoint = endPoint;
                                previousEndPoint = cellEndPoint;
                                // NodeType 1 draws the segment directly between the two ports.
                                // Other values use the bent shapes below, chosen by whether the
                                // pair is first, last or inner.
                                if (model1.NodeType == 1)
                                {
                                    polyEndPoinds.Add(cellEndPoint);
                                    if (model1.IsSpline == 0)
                                    {
                                        // IsSpline 0 gives a straight line from port to port.
                                        Element lineElement = KSJApplication.CreateLineElement2(cellStartPoint, cellEndPoint);
                                        if (lineElement != null)
                                        {
                                            lineElements.Add(lineElement);
                                        }
                                    }
                                    else
                                    {
                                        // For the spline, the inner control points sit 0.1 in from
                                        // each port along the plan projection of the port-to-port
                                        // direction. Z is zeroed after normalizing, so the step
                                        // shrinks as the segment gets steeper.
                                        DVector3d vector3d = cellEndPoint - cellStartPoint;
                                        vector3d.NormalizeInPlace();
                                        vector3d.Z = 0;
                                        DPoint3d startPointcopy = DPoint3d.Add(cellStartPoint, vector3d, 0.1);
                                        DPoint3d ended = DPoint3d.Add(cellEndPoint, vector3d, -0.1);
                                        Element element = null;
                                        // On the last pair the third control point is the end port
                                        // lowered by 0.2 instead, so the spline dips before rising
                                        // into the port.
                                        if (j == models.Count - 2)
                                        {
                                            ended = cellEndPoint;
                                            ended.Z -= 0.2;
                                            element = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, startPointcopy, ended, cellEndPoint });
                                        }
                                        else
                                        {
                                            element = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, startPointcopy, ended, cellEndPoint });
                                        }
                                        if (element != null)
                                        {
                                            lineElements.Add(element);
                                        }
                                    }
                                   
                                }
                                else
                                {
                                    // distance_ is the 0.15 sidestep used by the first- and
                                    // last-segment shapes.
                                    double distance_ = 0.15;
                                    if (j == 0)
                                    {
                                        // First segment from an outdoor-type (1) or structure (5)
                                        // node: the curve drops from the start port to Z = 0 and
                                        // then runs to the end port. When the approach is close to
                                        // the X axis, a sidestep point is added near the end.
                                        if(model1.node_type == 1 || model1.node_type == 5)
                                        {
                                            // endVector points in plan from the end reference
                                            // point toward cpPoint, the third node's CP0.
                                            DVector3d endVector = cpPoint - endPoint;
                                            endVector.Z = 0;
                                            endVector.NormalizeInPlace();
                                            DPoint3d startCrossPoint = cellEndPoint;
                                            DPoint3d startPoint_0 = cellStartPoint;
                                            startPoint_0.Z = 0;
                                            DVector3d vectorposi = DVector3d.UnitX;
                                            double angle1 = Math.Abs(vectorposi.AngleToXY(endVector).Degrees);
                                            // When the approach direction lies within 45 degrees
                                            // of the X axis, on either side, an extra point is placed 0.15 m to
                                            // the side of the end port, so the curve bends around
                                            // instead of cutting through.
                                            if (angle1 >= 0.0 && angle1 < 45.0 || angle1 > 135.0 && angle1 <= 180.0)
                                            {
                                                // Whichever rotation gives the 0.01 offset, X and Y
                                                // are overwritten afterwards. The extra point lands
                                                // at the end port's Y, 0.15 from the port along X on
                                                // the side away from cpPoint: minus 0.15 when
                                                // cpPoint lies toward +X, plus 0.15 otherwise.
                                                if (endVector.DotProductXY(DVector3d.UnitX) > 0)
                                                {                                                    
                                                    if (cellStartPoint.X > cellEndPoint.X)
                                                    {
                                                        DVector3d vector = vector3d2.Rotate90CWXY();
                                                        startCrossPoint = DPoint3d.Add(endPoint, vector, 0.01);
                                                        startCrossPoint.X = cellEndPoint.X - distance_;
                                                    }
                                                    else
                                                    {
                                                        DVector3d vector = vector3d2.Rotate90CCWXY();
                                                        startCrossPoint = DPoint3d.Add(endPoint, vector, 0.01);
                                                        startCrossPoint.X = cellEndPoint.X - distance_;
                                                    }
                                                }
                                                else
                                                {
                                                    if (cellStartPoint.X > cellEndPoint.X)
                                                    {
                                                        DVector3d vector = vector3d2.Rotate90CWXY();
                                                        startCrossPoint = DPoint3d.Add(endPoint, vector, 0.01);
                                                        startCrossPoint.X = cellEndPoint.X + distance_;
                                                    }
                                                    else
                                                    {
                                                        DVector3d vector = vector3d2.Rotate90CCWXY();
                                                        startCrossPoint = DPoint3d.Add(endPoint, vector, 0.01);
                                                        startCrossPoint.X = cellEndPoint.X + distance_;                                                    
                                                    }                                                    
                                                }
                                                startCrossPoint.Y = cellEndPoint.Y;
                                            }
                                            polyEndPoinds.Add(cellStartPoint);
                                            polyEndPoinds.Add(startPoint_0);
                                            polyEndPoinds.Add(cellEndPoint);
                                            Element element20 = null;
                                            if (angle1 >= 0.0 && angle1 < 45.0 || angle1 > 135.0 && angle1 <= 180.0)
                                            { 
                                                // Inside the angle band the curve runs through the
                                                // start port, the start port at Z = 0, the sidestep
                                                // point and the end port; outside the band the
                                                // sidestep is left out.
                                                element20 = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, startPoint_0, startCrossPoint, cellEndPoint });
                                            }
                                            else
                                            {
                                                element20 = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, startPoint_0, cellEndPoint });
                                            }
                                            if(element20!=null)
                                            {
                                                lineElements.Add(element20);
                                            }
                                        }
                                        else if(model1.node_type == 2)
                                        {
                                            // Indoor-cabinet start: the path dips 0.1 below the
                                            // start port, and the end port is pushed 0.1 further
                                            // from cpPoint in plan before the three-point curve is
                                            // built.
                                            DPoint3d startPoint_1 = cellStartPoint;
                                            startPoint_1.Z -= 0.1;

                                            DVector3d vector3d = cellEndPoint - cpPoint;
                                            vector3d.NormalizeInPlace();
                                            vector3d.Z = 0;
                                            cellEndPoint = DPoint3d.Add(cellEndPoint, vector3d, 0.1);

                                            polyEndPoinds.Add(cellStartPoint);
                                            polyEndPoinds.Add(startPoint_1);
                                            polyEndPoinds.Add(cellEndPoint);
                                            Element newLine0 = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, startPoint_1, cellEndPoint });
                                            if (newLine0 != null)
                                            {
                                                lineElements.Add(newLine0);
                                            }
                                        }
                                    }
                                    else if (j == models.Count- 2)
                                    {
                                        // Last segment into an outdoor-type or structure node: the
                                        // curve runs from the start port to the end port's plan
                                        // position at Z = 0, then up into the port.
                                        if (model2.node_type == 1 || model2.node_type == 5)
                                        {                                            
                                            // Here endVector runs from the start reference point
                                            // toward cpPoint and keeps its Z, so the angle tests
                                            // use its XY angle.
                                            DVector3d endVector = cpPoint - startPoint;
                                            endVector.NormalizeInPlace();
                                            // endCrossPoint starts at the origin, and its X is set
                                            // only inside the angle band: start port X minus 0.15
                                            // when endVector points toward +X, plus 0.15
                                            // otherwise. Its Y is the end port's Y. It is used
                                            // only when endVector is parallel to the X axis.
                                            DPoint3d endCrossPoint = DPoint3d.Zero;
                                            DPoint3d cellEndPoint_ = cellEndPoint;
                                            cellEndPoint_.Z = 0;
                                            if (endVector.AngleXY.Degrees >= 0.0 && endVector.AngleXY.Degrees < 45.0 || endVector.AngleXY.Degrees > 135.0 && endVector.AngleXY.Degrees <= 180.0)
                                            {
                                                if (endVector.DotProductXY(DVector3d.UnitX) > 0)
                                                {
                                                    if (cellEndPoint.X > cellStartPoint.X)
                                                    {
                                                        endCrossPoint.X = cellStartPoint.X - distance_;
                                                    }
                                                    else
                                                    {
                                                        endCrossPoint.X = cellStartPoint.X - distance_;
                                                    }
                                                }
                                                else if (cellEndPoint.X > cellStartPoint.X)
                                                {
                                                    endCrossPoint.X = cellStartPoint.X + distance_;
                                                }
                                                else
                                                {
                                                    endCrossPoint.X = cellStartPoint.X + distance_;
                                                }
                                            }
                                            polyEndPoinds.Add(cellStartPoint);
                                            polyEndPoinds.Add(cellEndPoint_);
                                            polyEndPoinds.Add(cellEndPoint);

                                            endCrossPoint.Y = cellEndPoint.Y;

                                            Element element21 = null;
                                            if (endVector.IsParallelTo(DVector3d.UnitX))
                                            {                                                
                                                element21 = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, cellEndPoint_, endCrossPoint, cellEndPoint });
                                                
                                            }
                                            else
                                            {
                                                element21 = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, cellEndPoint_, cellEndPoint });
                                            }
                                            if (element21 != null)
                                            {
                                                lineElements.Add(element21);
                                            }
                                        }
                                        else if (model2.node_type == 2)
                                        {
                                            // Indoor-cabinet end: a point is placed 0.1 below the
                                            // end port, and the start port is pushed 0.1 in plan
                                            // away from crossingEndPoint, which already holds this
                                            // pair's endPoint.
                                            DPoint3d cellEndPoint_1 = cellEndPoint;
                                            cellEndPoint_1.Z -= 0.1;

                                            DVector3d vector3d = cellStartPoint - crossingEndPoint;
                                            vector3d.NormalizeInPlace();
                                            vector3d.Z = 0;
                                            cellStartPoint = DPoint3d.Add(cellStartPoint, vector3d, 0.1);

                                            polyEndPoinds.Add(cellStartPoint);
                                            polyEndPoinds.Add(cellEndPoint_1);
                                            polyEndPoinds.Add(cellEndPoint);
                                            Element newLine0 = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, cellEndPoint_1, cellEndPoint });
                                            if (newLine0 != null)
                                            {
                                                lineElements.Add(newLine0);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An inner segment becomes a circular arc with central
                                        // angle model1.Angle, in degrees, over chord l. R =
                                        // (l/2)/sin(Angle/2), and the sagitta is t = R - sqrt(R² -
                                        // l²/4). For l = 2 and Angle = 60, R = 2 and t ≈ 0.268, so
                                        // the arc's middle point is the chord midpoint moved 0.268
                                        // sideways.
                                        double l = cellStartPoint.Distance(cellEndPoint);
                                        double Radius = l * 0.5 / Math.Sin(model1.Angle * 0.5 / 180 * Math.PI);

                                        DVector3d vector3d = cellStartPoint - cellEndPoint;
                                        vector3d.NormalizeInPlace();
                                                                               
                                        DPoint3d centerPoint = (cellStartPoint + cellEndPoint) * 0.5;
                                        DPoint3d centerPoint30 = DPoint3d.Zero;

                                        double t = Radius - Math.Sqrt(Radius * Radius - l * l * 0.25);
                                        // Direction 1 bends toward the counterclockwise side of
                                        // the end-to-start vector; any other value bends toward
                                        // the clockwise side.
                                        if (model1.Direction == 1)
                                        {
                                            DVector3d vectorrotate = vector3d.Rotate90CCWXY();
                                            centerPoint30 = DPoint3d.Add(centerPoint, vectorrotate, t);
                                        }
                                        else
                                        {
                                            DVector3d vectorrotate = vector3d.Rotate90CWXY();
                                            centerPoint30 = DPoint3d.Add(centerPoint, vectorrotate, t);
                                        }

                                        polyEndPoinds.Add(cellStartPoint);                                        
                                        polyEndPoinds.Add(centerPoint30);
                                        polyEndPoinds.Add(cellEndPoint);
                                        Element newLine = null;
                                        // IsSpline 0 gives a true arc through the three points;
                                        // otherwise a spline passes through the same points.
                                        if (model1.IsSpline == 0)
                                        {
                                            newLine = KSJApplication.CreateArcElement3(cellStartPoint, centerPoint30, cellEndPoint);
                                        }
                                        else
                                        {
                                            newLine = KSJApplication.CreateCurveElement1(new List<DPoint3d>() { cellStartPoint, centerPoint30, cellEndPoint });
                                        }
                                        if (newLine != null)
                                        {
                                            lineElements.Add(newLine);
                                        }
                                    }
                                }
                            }
                            // One progress step per node pair, labelled with the cable number.
                            KSJProgressBar.UpdateProgressBar(i, model1.CableNo);
                        }
                        // The profile circle has half the cable diameter and is centred on the
                        // first start port raised by that radius. The path is lifted by the same
                        // amount, so the centre line runs one radius above the ports. If the first
                        // pair was skipped, previousStartPoint is still the origin.
                        previousStartPoint.Z += diameter * 0.5;
                        Element pCircle = KSJApplication.CreateCircleElement1(previousStartPoint, diameter * 0.5, dMatrix3d, CircleCreationType.Center);
                        // The joined path is added to the model itself, not only used as the sweep
                        // path.
                        Element complexString = KSJApplication.CreateComplexLineElement(lineElements);
                        MSUtil.Move(complexString, new DPoint3d(0, 0, diameter * 0.5));
                        complexString.AddToModel();
                        // Attributes are written only when the sweep returns an element; otherwise
                        // the path stays in the model without a solid.
                        Element sweptElement = KSJApplication.SweepProfileAlongPath3(pCircle, complexString);
                        if (sweptElement != null)
                        {
                            // The length sums the segment curves as built, before the lift. The
                            // stored quantity is that sum times 0.001 with three decimals, so a
                            // sum of 12345.6 becomes 12.346.
                            double length = 0;
                            foreach (Element element in lineElements)
                            {
                                CurveVector curveVector = CurvePathQuery.ElementToCurveVector(element);
                                if (curveVector != null)
                                {
                                    length += curveVector.SumOfLengths();
                                }
                            }
                            sweptElement.AddToModel();
                            KSJElementUtil.SetLineWeightColorStyle(sweptElement, 5, 1, -1);                           
                            #region 附属设施赋值
                            SSSEquipmentItemType sSSEquipmentItemType = new SSSEquipmentItemType(sweptElement);
                            sSSEquipmentItemType.Classification = "电缆";
                            sSSEquipmentItemType.Code = models[0].CableCode;
                            sSSEquipmentItemType.Name = models[0].CableNo;
                            // Id joins CableCode and the cable number with a hyphen.
                            sSSEquipmentItemType.Id = models[0].CableCode + "-" + texts[k];
                            sSSEquipmentItemType.SSSUnit = "米";
                            sSSEquipmentItemType.SSSNum = (length * 0.001).ToString("F3");
                            sSSEquipmentItemType.Attach();
                            #endregion
                        }
                    }
                }
                KSJProgressBar.EndProgressBar();
            }
            catch (Exception e)
            {
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", e.Message, true);
            }
        }

        #region 用于创建模型的方法
        /// <summary>
        /// For each side key present (L- or R-), builds a seven-slot table indexed by Order - 1.
        /// Slot i holds the CableDiameter of the first row on that side with Order i, or 0 when
        /// there is none. For example, L- rows with Order 1 at 50 and Order 3 at 30 give 50, 0, 30,
        /// 0, 0, 0, 0. Dictionary.Add throws on an existing key, so the dictionary passed in must
        /// not already hold L- or R-.
        /// </summary>
        public static void ESCableRank(List<ESCableModel> cableModels, ref Dictionary<string, List<double>> layerAndorder)
        {
            // The first pass collects the distinct non-empty side keys in first-seen order; rows
            // with neither side are ignored.
            List<string> nodeDirectionLR = new List<string>();
            foreach (var model1 in cableModels)
            {
                string para = string.Empty;
                if (model1.NodeName.Contains("L-") || model1.NodeDirection == 1)
                {
                    para = "L-";
                }
                else if (model1.NodeName.Contains("R-") || model1.NodeDirection == 2)
                {
                    para = "R-";
                }
                if (!nodeDirectionLR.Contains(para) && !string.IsNullOrEmpty(para))
                {
                    nodeDirectionLR.Add(para);
                }
            }

            foreach(var str in nodeDirectionLR)
            {
                List<double> diameters = new List<double>();
                List<ESCableModel> cableModels1 = new List<ESCableModel>();
                foreach (var model1 in cableModels)
                {
                    string para = string.Empty;
                    if (model1.NodeName.Contains("L-") || model1.NodeDirection == 1)
                    {
                        para = "L-";
                    }
                    else if (model1.NodeName.Contains("R-") || model1.NodeDirection == 2)
                    {
                        para = "R-";
                    }
                    if(para == str)
                    {
                        cableModels1.Add(model1);
                    }
                }
                if (cableModels1.Count != 0)
                {
                    // Only Orders 1 through 7 are scanned, so a row with any other Order never
                    // contributes a diameter.
                    for (int i = 1; i < 8; i++)
                    {
                        bool isOrder = false;
                        for (int j = 0; j < cableModels1.Count; j++)
                        {
                            if (cableModels1[j].NodeName.Contains("L") || cableModels1[j].NodeName.Contains("R") || cableModels1[j].NodeDirection != 0)
                            {
                                if (cableModels1[j].Order == i)
                                {
                                    isOrder = true;
                                    diameters.Add(cableModels1[j].CableDiameter);
                                    break;
                                }
                            }
                        }
                        if (!isOrder)
                        {
                            diameters.Add(0);
                        }
                    }
                    layerAndorder.Add(str, diameters);
                }                
            }
        }

        #endregion
    }
}
