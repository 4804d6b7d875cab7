/*
 * Places tunnel equipment cells along each tunnel's route as soon as the command is installed,
 * then exits. Tunnels are read by the active file's code. Each tunnel's route code is resolved to
 * a route name through GetRoute, and then to a plan alignment in the model. The tunnel's equipment
 * records are then read by tunnel code. Each record may yield a base cell and an equipment cell
 * from the template library, both placed at the same station, side offset, height and rotation.
 */
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using KSJ.SDK.PlatformNET.ItemType;
using KSJ.SDK.MstnNet;
using KSJ.SDK.Command.KSJCommand;
using System;
using System.Collections.Generic;
using Bentley.CifNET.GeometryModel;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using System.Windows.Forms;
using Bentley.GeometryNET;
using KSJ.SDK.CivilCorridor;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// Command that does all its work inside OnInstall and then exits, so its state callbacks stay
    /// empty.
    /// </summary>
    class PlaceESTunnelEQCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Key-in text shared by KeyIn and the static KeyInCommand.
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESTunnelEQ";
        public PlaceESTunnelEQCommand() : base("PlaceESTunnelEQ") { }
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
        /// Places everything in one pass and then exits, with no user interaction in between.
        /// </summary>
        protected override bool OnInstall()
        {
            this.SetPrerequisites(true);
            this.PersistForState();
            this.Exit();
            return true;
        }

        /// <summary>
        /// Returns silently when there is no active work point or file code. Any exception ends
        /// placement and is shown as an error.
        /// </summary>
        void PersistForState()
        {
            try
            {
                //工点编码
                NavRailPointObject navRailPointObject = ProjectManager.Instance.ActiveRailPoint;
                if (navRailPointObject == null)
                    return;
                NavFileObject navFileObjectFromActiveDgnFile = navRailPointObject.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.电力系统);
                if (navFileObjectFromActiveDgnFile == null || string.IsNullOrEmpty(navFileObjectFromActiveDgnFile.milavanCode))
                    return;

                //隧道
                List<milavanModelBase> milavanModels = (new TunnelModel()).GetModelBases(navFileObjectFromActiveDgnFile.milavanCode);
                List<TunnelModel> tunnelModels = new List<TunnelModel>();
                milavanModels.ForEach(x => tunnelModels.Add(x as TunnelModel));
                foreach(var tunnelModel in tunnelModels)
                {
                    //获取路线名称
                    string sAlignment = GetRoute(tunnelModel.RouteCode);
                    // A missing route or alignment skips just that tunnel.
                    if (string.IsNullOrEmpty(sAlignment))
                        continue;

                    // Unlike a missing route record, a missing alignment shows a message before
                    // the tunnel is skipped.
                    LinearEntity2dInPlan routeMain = LinearEntityTools.GetLinearEntityFromName(sAlignment, this.Model) as LinearEntity2dInPlan;
                    if (routeMain == null)
                    {
                        System.Windows.Forms.MessageBox.Show("无路线");
                        continue;
                    }
                    //放置设备
                    ESTunnelModel eSTunnelModel = new ESTunnelModel();
                    // Equipment records are read by the tunnel's own code, not by the route.
                    List<ESTunnelModel> eSTunnelModels = eSTunnelModel.GetESTunnelModel(tunnelModel.Tunnel.tunnel_code);
                    foreach (ESTunnelModel model in eSTunnelModels)
                    {
                        // Side is -1 unless LeftRight is 2. The offset is InsideDepth plus 6.9 on
                        // that side, so InsideDepth 1.1 with LeftRight 1 gives -8.0.
                        int side = -1;
                        if (model.LeftRight == 2)
                        {
                            side = 1;
                        }
                        {
                            double z = 0;
                            double station = StationEquationTools.GetDistanceFromStationString(routeMain, model.Station);
                            DPoint3d pt = DPoint3d.Zero;
                            // The tangent and the coordinates come from the same station and
                            // offset, and the out z supplies the elevation that replaces the
                            // point's Z.
                            double angle = AlignmentUtil.GetLinearPointAtThreeDSpace(routeMain, station, (model.InsideDepth + 6.9) * side, out z).TangentDirection;
                            pt = AlignmentUtil.GetLinearPointAtThreeDSpace(routeMain, station, (model.InsideDepth + 6.9) * side, out z).Coordinates;
                            pt.Z = z;
                            // The base cell and the equipment cell are independent, and either may
                            // be absent from the record.
                            if (!string.IsNullOrEmpty(model.BaseModelType))
                            {
                                string path = EBDSystem.Instance.DgnlibTempaltePath + "\\" + model.BaseModelType;
                                string fileName = System.IO.Path.GetFileName(path);
                                string directory = System.IO.Path.GetDirectoryName(path);
                                KSJCell.AttachLibrary(directory);
                                Element element = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, directory);
                                if (element != null)
                                {
                                    // InstHeight is scaled by 0.001, so it is treated as
                                    // millimetres in master units.
                                    pt.Z += model.InstHeight * 0.001;
                                    element.AddToModel();
                                    // The tangent direction plus EquipmentRotation, given in degrees.
                                    MSUtil.Rotate(element, RotationMode.AROUND_Z, DPoint3d.Zero, angle + model.EquipmentRotation * Math.PI / 180);
                                    MSUtil.Move(element, pt);
                                }
                                else
                                {
                                    // Each missing cell shows its own box, and placement continues
                                    // with the next cell.
                                    System.Windows.Forms.MessageBox.Show("没取到族库");
                                }
                            }
                            if (!string.IsNullOrEmpty(model.EQModelType))
                            {
                                string path = EBDSystem.Instance.DgnlibTempaltePath + "\\" + model.EQModelType;
                                string fileName = System.IO.Path.GetFileName(path);
                                string directory = System.IO.Path.GetDirectoryName(path);
                                KSJCell.AttachLibrary(directory);
                                Element element = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true, directory);
                                if (element != null)
                                {
                                    // Z is reset from z rather than added to, so the equipment
                                    // lands at the same height as the base even after the base
                                    // step changed pt.Z. For example, z 10 and InstHeight 500 give
                                    // 10.5 for both.
                                    pt.Z = z + model.InstHeight * 0.001;
                                    element.AddToModel();
                                    MSUtil.Rotate(element, RotationMode.AROUND_Z, DPoint3d.Zero, angle + model.EquipmentRotation * Math.PI / 180);
                                    MSUtil.Move(element, pt);
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("没取到族库");
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // An exception stops placement for all remaining tunnels and is reported once.
                MessageCenter.Instance.ShowErrorMessage("创建隧道应急设备失败", e.Message, true);
            }
        }
        /// <summary>
        /// Looks up a route name by route code, returning null when the route table has no such
        /// record.
        /// </summary>
        string GetRoute(string route_code)
        {
            DB.route rt = new DB.route();
            //此路线资料库中无数据
            if (!rt.Exists(route_code))
            {
                return null;
            }
            rt.GetModel(route_code);
            return rt.route_name;
        }
    }
}
