/*
 * Places indoor cabinet cells for the active substation-indoor file in one pass, then ends the
 * command. OnInstall sets prerequisites, runs PersistForState and calls Exit right away, so no
 * interactive states are used. PersistForState loads ESIndoorModel rows by the file's milavanCode.
 * For each row it finds the matching outdoor equipment element in the active model and reads a
 * room base point from it. It then creates the row's library cell one or more times, tags each
 * copy with ElectricPrjItemType values and writes a name label. A failure anywhere closes the
 * progress bar and shows one error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Structs;
using Bentley.MstnPlatformNET;
using KSJ.PublicFunc.Config;
using KSJ.PublicFunc.Util;
using KSJ.SDK.Command;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using milavan.BIMDesign.ItemType;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// 放置变电所室内机柜的Command
    /// </summary>
    internal class PlaceESInEquipmentCommand : KSJCommand.KSJGeometryCommand
    {
        /// <summary>
        /// KeyIn and the static KeyInCommand both return this string, so code outside the class can
        /// key the command in by the same text.
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESInEquipment";

        public PlaceESInEquipmentCommand() : base("PlaceESInEquipment")
        {
        }

        protected override void OnBeforeRestartCommand()
        {
        }

        protected override string KeyIn
        {
            get { return PlaceESInEquipmentCommand.COMMAND_STRING; }
        }

        public static string KeyInCommand
        {
            get
            {
                return PlaceESInEquipmentCommand.COMMAND_STRING;
            }
        }

        /// <summary>
        /// 退出命令时要执行的操作
        /// </summary>
        protected override void OnExit()
        {
        }

        protected override void ProcessInstallParams(string unparsedParams)
        {
            if (!string.IsNullOrEmpty(unparsedParams))
            {
            }
        }

        protected override void MoveToNextState()
        {
        }

        /// <summary>
        /// All the work happens synchronously inside this call, and the command exits before
        /// returning true.
        /// </summary>
        protected override bool OnInstall()
        {
            this.SetPrerequisites(true);

            //参数持久化
            PersistForState();

            this.Exit();
            return true;
        }

        /// <summary>
        /// 参数持久化
        /// </summary>
        private void PersistForState()
        {
            try
            {
                // The method returns silently when there is no active rail point, when the active
                // file has no ElectricESIndoor nav object, or when its milavanCode is empty.
                NavRailPointObject railPointObj = ProjectManager.Instance.ActiveRailPoint;
                if (railPointObj == null)
                    return;

                NavFileObject fileObj = railPointObj.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.ElectricESIndoor);
                if (fileObj == null || string.IsNullOrEmpty(fileObj.milavanCode))
                    return;
                List<Element> selectedEles = new List<Element>();
                List<Element> allEles = Session.Instance.GetActiveDgnModel().GetGraphicElements().ToList();

                List<string> infoLst = new List<string>();

                // Returning on an empty list here happens before the progress bar starts, so no
                // bar is left open.
                List<ESIndoorModel> lst = (new ESIndoorModel()).GetESIndoorModel(fileObj.milavanCode);
                if (lst.Count == 0)
                    return;
                // The bar's range is one step per row, and the step is advanced by i at the end of
                // each row, including rows skipped for lack of a container.
                KSJProgressBar.StartProgressBar("正在放置变电所室内机柜……", 0, lst.Count);
                foreach (ESIndoorModel item in lst)
                {
                    foreach (Element ele in allEles)
                    {
                        ElectricPrjItemType siteType = new ElectricPrjItemType(ele);
                        siteType.Detach();
                        if (siteType.Code == item.CabinetNo)
                        {
                            selectedEles.Add(ele);
                        }
                    }
                }
                int i = 0;
                // The text style is looked up once by name and reused for every cabinet label.
                DgnTextStyle ts = KSJText.GetDgnTextStyleFromName("机柜名称");
                foreach (ESIndoorModel item in lst)
                {
                    i++;
                    Element container = null;
                    foreach (Element ele in allEles)
                    {
                        ElectricPrjItemType siteType = new ElectricPrjItemType(ele);
                        siteType.Detach();
                        // Each row's container is the outdoor equipment tagged with that row's
                        // EquipmentCode. If it is absent, nothing is placed for the row and no
                        // message is shown.
                        if (siteType.Code == item.EquipmentCode && siteType.Classification == "室外设备")
                        {
                            container = ele;
                            break;
                        }
                    }
                    if (container == null)
                        continue;
                    // Cabinet coordinates in each row are relative to this base point, taken from
                    // the container's cell named by RoomName.
                    DPoint3d basePos = MSUtil.GetBasePointOfCellByCellName(container, item.RoomName);//根据房间单元名，获取其起点
                    // CabinetType is treated as a path under the template folder. For "Lib\CabA",
                    // the directory "<template>\Lib" is attached as the library and "CabA" becomes
                    // the cell name.
                    string libraryPath = EBDSystem.Instance.DgnlibTempaltePath + @"\" + item.CabinetType;

                    string cellName = Path.GetFileName(libraryPath);
                    libraryPath = Path.GetDirectoryName(libraryPath);
                    KSJCell.AttachLibrary(libraryPath);


                    // For example, with CabinetX 2 and basePos.X 10, origin.X is 12. Y and Z are
                    // built the same way from CabinetY and InstallH.
                    DPoint3d origin = new DPoint3d(item.CabinetX + basePos.X, item.CabinetY + basePos.Y, item.InstallH + basePos.Z);//根据基础量，求出机柜的定位点
                    string[] names = item.CabinetName.Split('/');
                    // The loop makes CabinetCopyNum copies, so a count of zero or less places
                    // nothing for the row.
                    for (int j = 0; j < item.CabinetCopyNum; j++)
                    {
                        // The cell is created at the zero point with identity orientation and unit
                        // scale, so the rotation about the zero point below turns it in place
                        // before it is moved.
                        Element ele = KSJCell.CreateCellFromLib(cellName, DPoint3d.Zero, DMatrix3d.Identity,
                                                                  new DPoint3d(1, 1, 1), true, libraryPath);
                        if (ele != null)
                        {
                            // Each copy takes its own entry of the '/'-separated names; copies past
                            // the last entry take the last one. An entry shaped "A-B" splits into
                            // two parts; any other shape leaves namePrts with a length other than 2.
                            string cabinetName = names[Math.Min(j, names.Length - 1)];
                            string[] namePrts = cabinetName.Split('-');
                            // InstallAngle is in degrees and is negated after conversion, so 90
                            // becomes -π/2 radians.
                            MSUtil.Rotate(ele, RotationMode.AROUND_Z, DPoint3d.Zero,
                                                -item.InstallAngle * Math.PI / 180);
                            // Copy j is offset j × CabinetCopyDistance along a direction
                            // CabinetCopyDirection degrees from the X axis. With direction 90,
                            // distance 800 and j = 2, the offset is about (0, 1600, 0).
                            DVector3d dir = DVector3d.UnitX.RotateXY(Angle.FromDegrees(item.CabinetCopyDirection));
                            DPoint3d newOrigin = DPoint3d.Add(origin, dir, j * item.CabinetCopyDistance);
                            MSUtil.Move(ele, newOrigin);
                            ele.AddToModel();

                            ElectricPrjItemType aceType = new ElectricPrjItemType(ele);
                            // Id numbers copies from 1, for example "E1-C3-室内机柜2".
                            aceType.Id = item.EquipmentCode + "-" + item.CabinetNo + "-室内机柜" + (j + 1);
                            aceType.Classification = "室内机柜";
                            // For "AH1-进线柜", Code keeps the whole entry and Name becomes "AH1".
                            // Otherwise Code falls back to the row's CabinetNo and Name is the
                            // whole entry.
                            if (namePrts.Length == 2)
                            {
                                aceType.Code = cabinetName;
                                aceType.Name = namePrts[0];
                            }
                            else
                            {
                                aceType.Code = item.CabinetNo;
                                aceType.Name = cabinetName;
                            }
                            // Each copy is counted as one unit with the unit "面".
                            aceType.ESNum = "1";
                            aceType.ESUnit = "面";
                            aceType.Attach();

                            //写机柜名称
                            DPoint3d txtPos = MSUtil.GetBasePointOfCellByCellName(ele, "TXT");
                            // A TXT base point within 0.001 of the zero point skips the label, so
                            // no text is placed at the zero point.
                            if (!MathUtility.DoubleIsZero(txtPos.Distance(DPoint3d.Zero), 0.001))
                            {
                                Element txtEle = KSJApplication.CreateTextElement1(
                                    cabinetName, txtPos, DMatrix3d.Identity,
                                    ts, true);
                                if (txtEle != null)
                                    txtEle.AddToModel();
                            }
                        }
                    }
                    KSJProgressBar.UpdateProgressBar(i, "");
                }
                KSJProgressBar.EndProgressBar();
                // View fitting runs once, after every row has been processed.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");

                if (infoLst.Count > 0)
                {
                    string filePath = GeneralUtil.ComApp.ActiveDesignFile.FullName;
                    filePath = Path.ChangeExtension(filePath, "txt");

                    FileStream logFileStream = new FileStream(filePath, FileMode.Create);

                    StreamWriter logSw = new StreamWriter(logFileStream, Encoding.Default);
                    foreach (var item in infoLst)
                    {
                        logSw.WriteLine(item);
                    }

                    logSw.Flush();

                    logSw.Close();
                    logFileStream.Close();
                    System.Diagnostics.Process.Start(filePath);

                }
            }
            catch (Exception ex)
            {
                // The progress bar is closed here too, because the exception may come mid-loop.
                // Elements already added before the failure are not removed by this handler.
                KSJProgressBar.EndProgressBar();
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", ex.Message, true);
            }
        }
    }
}
