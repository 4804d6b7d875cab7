/*
 * Builds power-system cable solids for the active file when the command is installed, then exits
 * at once. Cable records are loaded by the file's milavanCode and grouped by cable_no. For each
 * group, the element named with that cable number is removed first. The records are then walked in
 * node_no order, and a line is chained from port cells on equipment elements to port cells on
 * ditch elements. A small circle is swept along the chained path. The result gets an item type
 * carrying the path length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.PlatformNET.ItemType;
using KSJ.SDK.MstnNet;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// The empty state overrides mean the command takes no data points; all work runs inside
    /// OnInstall.
    /// </summary>
    class PlaceESPStationCableCommand : KSJGeometryCommand
    {
        /// <summary>
        /// KeyIn and the static KeyInCommand both return this string.
        /// </summary>
        const string COMMAND_STRING = "EBDElectricCmd PlaceESPStationCable";

        public PlaceESPStationCableCommand() : base("PlaceESPStationCable") { }

        protected override void OnBeforeRestartCommand() { }

        protected override string KeyIn { get { return COMMAND_STRING; } }

        public static string KeyInCommand { get { return COMMAND_STRING; } }

        protected override void OnExit() { }

        protected override void ProcessInstallParams(string unparsedParams) { }

        protected override void MoveToNextState() { }

        /// <summary>
        /// Placement runs synchronously inside PersistForState. Exit then ends the command before
        /// OnInstall reports success.
        /// </summary>
        protected override bool OnInstall()
        {
            SetPrerequisites(true);
            PersistForState();
            Exit();
            return true;
        }

        /// <summary>
        /// Returns quietly when there is no active rail point, the active file is not a
        /// power-system file, its code is empty, or it has no cable records. Any exception thrown
        /// in here ends the run with a message.
        /// </summary>
        private void PersistForState()
        {
            try
            {
                NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
                if (railPoint == null)
                    return;
                // The file object is looked up from the active DGN file, and its milavanCode
                // selects the cable records.
                var fileObj = railPoint.GetNavFileObjectFromActiveDgnFile(CivilTypes.电力系统);
                if (fileObj == null || string.IsNullOrEmpty(fileObj.milavanCode))
                    return;
                ESPStationCableModel cableModel = new ESPStationCableModel();
                List<ESPStationCableModel> cableModels = cableModel.GetESPStationCableModel(fileObj.milavanCode);
                // An empty record list returns before any progress bar is started.
                if (cableModels.Count == 0)
                    return;
                CreateESCable(fileObj.milavanCode, cableModels);
            }
            catch (Exception e)
            {
                // CreateESCable may throw after it has started the progress bar, so the bar is
                // closed here before the error is shown.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", e.Message, true);
            }
        }

        /// <summary>
        /// With bModified false, every cable number is redrawn. With bModified true, only cable
        /// numbers that have a record with is_modified 1 are redrawn, and their flags are then
        /// cleared and saved.
        /// </summary>
        public void CreateESCable(string milavanCode, List<ESPStationCableModel> cableModels, bool bModified = false)
        {
            List<ElectricPrjItemType> list = new List<ElectricPrjItemType>();
            // Every lookup below searches this snapshot of ElectricPrjItemType instances taken
            // from the active model, not the live model.
            List<IDgnECInstance> instances = KSJItemType.FindAllInstance<ElectricPrjItemType>(Session.Instance.GetActiveDgnModel());
            foreach (var item in instances)
            {
                ElectricPrjItemType item1 = new ElectricPrjItemType(item);
                item1.Detach();
                list.Add(item1);
            }
            // The bar's maximum is the total record count. num counts records across all cable
            // numbers.
            KSJProgressBar.StartProgressBar("正在放置车站电力电缆……", 0, cableModels.Count);
            int num = 0;
            //删除原文字
            List<string> texts = new List<string>();
            // texts collects the distinct cable numbers in first-seen order; records A, B, A give
            // [A, B].
            foreach (ESPStationCableModel model in cableModels)
            {
                if (!texts.Contains(model.cable_no))
                {
                    texts.Add(model.cable_no);
                }
            }
            foreach (var text in texts)
            {
                // For each cable number, only the first item whose Name matches is deleted from
                // the model.
                var textitem = list.Find(x => x.Name == text);
                if (textitem != null)
                {
                    textitem.ItemTypeElement.DeleteFromModel();
                }
            }
            for (int k = 0; k < texts.Count; k++)
            {
                List<DPoint3d> basepointlist = new List<DPoint3d>();
                var usemodels = cableModels.FindAll(x => x.cable_no == texts[k]);
                // Cable numbers with fewer than three records are not drawn.
                if (usemodels.Count >= 3)
                {
                    if (bModified)
                    {
                        bool bExistModified = false;
                        foreach (ESPStationCableModel usemodel in usemodels)
                        {
                            if (usemodel.is_modified == 1)//判断有修改的元素。
                            {
                                bExistModified = true;
                                break;
                            }
                        }
                        if (!bExistModified)
                            continue;
                    }
                    //根据编号升序排序
                    usemodels.Sort((x, y) =>
                    {
                        return x.node_no.CompareTo(y.node_no);
                    });
                    // r sets both the profile size and the port offset. The circle radius is r*0.5
                    // = 0.006. With cable_order 2, the offset is (0.012+0.01)*2 = 0.044.
                    double r = 0.012;
                    DPoint3d baseStart3 = DPoint3d.Zero,
                             endStart = DPoint3d.Zero,
                             baseEnd = DPoint3d.Zero;
                    // When a record's equipment is not found, its segment starts from the ditch
                    // element of the previous drawn record.
                    Element prevElement = null;
                    DMatrix3d m_rotation = DMatrix3d.Identity;
                    DPoint3d startToEndCenter = DPoint3d.Zero;
                    List<Element> complexeles = new List<Element>();
                    // Walks every record; each record gives one segment.
                    for (int i = 0; i < usemodels.Count; i++)
                    {
                        ESPStationCableModel model1 = usemodels[i];
                        num++;
                        Element firstele = prevElement;
                        Element secondEle = null;
                        // Equipment is matched by Code equal to equipment_code, and only among
                        // items classified 设备.
                        ElectricPrjItemType firstargitem = list.Find(x => x.Code == model1.equipment_code && x.Classification == "设备");
                        if (firstargitem != null)
                        {
                            firstele = firstargitem.ItemTypeElement;
                        }
                        // cable_side 0 looks up the ditch by Name. For other values the code
                        // builds a "-L" or "R" suffix and collects matches, but the loop over them
                        // is empty, so secondEle stays null and no segment is made for that record.
                        if (model1.cable_side == 0)
                        {
                            ElectricPrjItemType dlargitem = list.Find(x => x.Name == model1.ditch_code);
                            if (dlargitem != null)
                            {
                                secondEle = dlargitem.ItemTypeElement;
                            }
                        }
                        else
                        {
                            string strZJ = model1.ditch_code + "-L";
                            if (model1.cable_side == 2)
                            {
                                strZJ = model1.ditch_code + "R";
                            }
                            var items = list.FindAll(x => x.Code.Contains(strZJ));
                            foreach (var item in items)
                            {
                            }
                        }
                        // A record lacking either element draws nothing and does not update the
                        // bar, though num has already advanced.
                        if (firstele != null && secondEle != null)
                        {
                            string iCellStr = string.Empty, jCellStr = string.Empty;
                            // On the first record that is drawn the start port is chosen on the
                            // equipment; every record's segment ends on the port of its cable layer.
                            if (complexeles.Count == 0)
                            {
                                // The start port is "CP" plus cable_order, or "CP" plus
                                // cable_layer for node_type 3 or 4. For example, cable_order 2
                                // gives "CP2".
                                jCellStr = "CP" + model1.cable_order;
                                if (model1.node_type == 3 || model1.node_type == 4)
                                {
                                    jCellStr = "CP" + model1.cable_layer;
                                }
                            }
                            iCellStr = "CP" + model1.cable_layer;
                            {
                                var p1 = DPoint3d.Zero; var p4 = DPoint3d.Zero;
                                var p2 = DPoint3d.Zero; var p3 = DPoint3d.Zero;
                                // The first drawn segment reads CP0 and the chosen ports on both
                                // cells. Each later segment reuses the previous p4 as p1 and the
                                // previous p3 as p2, so each segment starts where the previous one
                                // ended.
                                if (complexeles.Count == 0)
                                {
                                    p1 = MSUtil.GetBasePointOfCellByCellName(firstele, "CP0");
                                    p4 = MSUtil.GetBasePointOfCellByCellName(secondEle, "CP0");
                                    p2 = MSUtil.GetBasePointOfCellByCellName(firstele, jCellStr);
                                    p3 = MSUtil.GetBasePointOfCellByCellName(secondEle, iCellStr);
                                }
                                else
                                {
                                    p1 = baseEnd;
                                    p2 = endStart;
                                    p4 = MSUtil.GetBasePointOfCellByCellName(secondEle, "CP0");
                                    p3 = MSUtil.GetBasePointOfCellByCellName(secondEle, iCellStr);
                                }
                                if (complexeles.Count > 0)
                                    p1.Z = p2.Z;
                                // p4 takes p3's height, and on later segments p1 takes p2's
                                // height, so those points differ from the ports only horizontally.
                                p4.Z = p3.Z;
                                DVector3d v1 = p1 - p2;
                                DVector3d v2 = p4 - p3;
                                v1.NormalizeInPlace(); v2.NormalizeInPlace();
                                // Only the first drawn segment, and only if it is not the last
                                // record, fixes the sweep start. For node_type 3 or 4, p2 is first
                                // pushed by x toward the equipment's CP0.
                                if (i < usemodels.Count - 1)
                                {
                                    double x = (r + 0.01) * model1.cable_order;
                                    if (complexeles.Count == 0)
                                    {
                                        if (model1.node_type == 3 || model1.node_type == 4)
                                        {
                                            p2 = DPoint3d.Add(p2, v1, x);
                                        }
                                        baseStart3 = p2;
                                        startToEndCenter = p3;
                                    }
                                }
                                // These values carry this segment's ditch CP0 and end port into
                                // the next record.
                                baseEnd = p4;
                                endStart = p3;
                                basepointlist.Add(p3);
                                // A null line is skipped, leaving a gap in the chained path.
                                Element newelement = KSJApplication.CreateLineElement2(p2, p3);
                                if (newelement != null)
                                {
                                    complexeles.Add(newelement);
                                }
                            }

                            KSJProgressBar.UpdateProgressBar(num, model1.cable_no);
                            // prevElement changes only after a segment is drawn.
                            prevElement = secondEle;
                        }
                    }
                        // After the last record the profile is swept once along the whole path.
                        DVector3d v3 = baseStart3 - startToEndCenter;
                        v3.NormalizeInPlace();
                        DVector3d v4 = v3.Rotate90CCWXY();
                        DVector3d v5 = v3.CrossProduct(v4);
                        // The columns v4 and v5 span the circle's plane, and v3 is its normal. The
                        // circle therefore stands across the first segment's direction.
                        m_rotation = DMatrix3d.FromColumns(v4, v5, v3);
                        // The centre and the whole path are both raised by r*0.5, so the circle
                        // stays on the path. The circle's bottom, 0.006 below the centre, then
                        // sits at port height.
                        baseStart3.Z = baseStart3.Z + r * 0.5;
                        Element profileEle = KSJApplication.CreateCircleElement1(baseStart3, r * 0.5, m_rotation, CircleCreationType.Center);
                        Element complexele = KSJApplication.CreateComplexLineElement(complexeles);
                        MSUtil.Move(complexele, new DPoint3d(0, 0, r * 0.5));
                        // The path element is added to the model before the sweep.
                        complexele.AddToModel();
                        // A null sweep leaves the cable untagged and its records' flags unchanged.
                        Element ele = KSJApplication.SweepProfileAlongPath3(profileEle, complexele);
                        if (ele != null)
                        {
                            double usesum = 0.0;
                            foreach (var complextrackele in complexeles)
                            {
                                var curve = Bentley.DgnPlatformNET.Elements.CurvePathQuery.ElementToCurveVector(complextrackele);
                                if (curve != null)
                                {
                                    // usesum adds the lengths of all segments.
                                    usesum = usesum + curve.SumOfLengths();
                                }
                            }
                            ele.AddToModel();
                            KSJElementUtil.SetLineWeightColorStyle(ele, 5, 1);
                            // SSSNum is usesum*0.001 with three decimals; 12500 becomes "12.500".
                            // Id joins cable_code and the cable number with "-".
                            new SSSEquipmentItemType(ele) { Classification = "电缆", Code = usemodels[0].cable_code, Name = usemodels[0].cable_no, Id = usemodels[0].cable_code + "-" + texts[k], SSSUnit = "米", SSSNum = (usesum * 0.001).ToString("F3") }.Attach();
                            if (bModified)
                                foreach (ESPStationCableModel model in usemodels)
                                {
                                    model.is_modified = 0;
                                    model.Power_Station_Cable.Update();
                                }
                        }
                }
            }
            // The bar is closed once, after every cable number has been handled.
            KSJProgressBar.EndProgressBar();
        }
    }
}
