/*
 * Rebuilds the outdoor equipment and site model of the active substation design file from stored
 * records each time the command is installed. OnInstall calls PersistForState and then exits, so
 * the work runs once with no user input. PersistForState looks up the active rail point and its
 * substation file code. It deletes the elements that an earlier run tagged, matching them by
 * item-type code and classification, and then calls PlaceEquipment followed by PlaceSite.
 * PlaceEquipment stacks base, support, equipment and clamp cells for each record, taking each
 * height from a point on the cell below it. PlaceSite builds the fence walls along the outline,
 * plus the door, razor wire and a foundation slab. Placed objects are tagged with an
 * ElectricPrjItemType that holds a code, classification and quantity, and those tags are how the
 * next run finds and removes them.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.ItemType;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using KSJ.PublicFunc.Util;
using KSJ.SDK.Command.KSJCommand;
using KSJ.SDK.CivilCorridor;
using KSJ.SDK.MstnNet;
using KSJ.SDK.PlatformNET.ItemType;
using KSJ.SDK.Wrappers;
using KSJ.SDK.Wrappers.Model;
using KSJ.SDK.Wrappers.Node;
using System;
using System.Collections.Generic;
using System.Linq;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// 变电所布置室外设备
    /// </summary>
    class PlaceESOutEquipmentCommand : KSJGeometryCommand
    {
        /// <summary>
        /// Keyin指令
        /// </summary>
        private const string COMMAND_STRING = "EBDElectricCmd PlaceESOutEquipment";

        /// <summary>
        /// 构造函数
        /// </summary>
        public PlaceESOutEquipmentCommand() :
            base("PlaceESOutEquipment")
        {

        }

        /// <summary>
        /// 瞬间Keyin指令
        /// </summary>
        protected override string KeyIn
        {
            get { return COMMAND_STRING; }
        }

        /// <summary>
        /// 指令关键字
        /// </summary>
        public static string KeyInCommand
        {
            // Static counterpart of KeyIn that returns the same constant, so the key-in string can
            // be read without an instance of the command.
            get { return COMMAND_STRING; }
        }

        /// <summary>
        /// 命令退出时工作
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

        /// <summary>
        /// 所有步骤已经确认时执行
        /// </summary>
        protected override void MoveToNextState()
        {

        }

        protected override void OnBeforeRestartCommand()
        {

        }

        /// <summary>
        /// All work happens during install. The command never waits for a data point: it rebuilds
        /// the model and ends in the same call.
        /// </summary>
        protected override bool OnInstall()
        {
            base.SetPrerequisites(true);
            // PersistForState catches its own exceptions, so control always comes back here and
            // the command exits normally even after an error message.
            this.PersistForState();

            // Exit is called whether the rebuild placed everything, returned early for lack of a
            // rail point or file code, or failed.
            this.Exit();
            return true;
        }

        /// <summary>
        /// 根据当前设计文件配置，创建变电所模型
        /// </summary>
        private void PersistForState()
        {
            try
            {
                // Without an active rail point there is nothing to rebuild. The method returns
                // quietly before anything is deleted or placed.
                NavRailPointObject pRailPoint = UI.ProjectManager.Instance.ActiveRailPoint;
                if (pRailPoint == null)
                {
                    return;
                }

                // The substation file's code is the key for both record queries below. A missing
                // file object or an empty code ends the method with no change to the model.
                NavFileObject fileObject = pRailPoint.GetNavFileObjectFromActiveDgnFile(Core.EBDEnum.CivilTypes.变电所);
                if(fileObject==null ||string.IsNullOrEmpty(fileObject.milavanCode))
                {
                    return;
                }

                // Gathers every element to be deleted before any new element is placed, so a rerun
                // replaces the earlier output instead of stacking a second copy on top of it.
                List<Element> itemtypeElements = new List<Element>();

                List<ESEquipmentModel> equipmentModels = new ESEquipmentModel().GetESEquipmentModel(fileObject.milavanCode);
                List<ElectricPrjItemType> items = new List<ElectricPrjItemType>();
                // All item-type instances in the active model are read once into a list, so each
                // lookup below filters in memory instead of scanning the model again.
                foreach (IDgnECInstance pInstance in KSJItemType.FindAllInstance<ElectricPrjItemType>(Session.Instance.GetActiveDgnModel()))
                {
                    ElectricPrjItemType item = new ElectricPrjItemType(pInstance);
                    item.Detach();
                    items.Add(item);
                }
                // Appending "-" to both sides lets a code match only on a whole segment. With
                // equipment code "A1", the codes "A1" and "A1-3" match, because "A1-" and "A1-3-"
                // start with "A1-". "A10" does not match, because "A10-" does not start with
                // "A1-".
                foreach (ESEquipmentModel equipmentModelItem in equipmentModels)
                {
                    // Earlier objects are found by the code they were tagged with when placed:
                    // the equipment, its bases, supports and clamps carry the record's code or
                    // the code with a "-n" suffix.
                    foreach (ElectricPrjItemType pType in items.FindAll(x => (x.Code + "-").StartsWith(equipmentModelItem.EquipmentCode + "-") &&
                        new[] { "基础", "架构", "室外设备", "母线" }.Contains(x.Classification)))
                    {
                        itemtypeElements.Add(pType.ItemTypeElement);
                    }
                }

                // Site records include the door, so this loop finds earlier wall cells, plain
                // walls and the door by their exact fence code with classification "场地".
                List<ESSiteModel> siteModels = new ESSiteModel().GetESSiteModel(fileObject.milavanCode);
                foreach (ESSiteModel siteModelItem in siteModels)
                {
                    ElectricPrjItemType pType = items.Find(x => x.Code == siteModelItem.FenceCode && x.Classification == "场地");
                    if (pType != null)
                    {
                        itemtypeElements.Add(pType.ItemTypeElement);
                    }
                }
                //变电所基础
                {
                    // The foundation slab from PlaceSite is always tagged with the fixed code
                    // "基础-1", so it is found by that code and not through a site record.
                    ElectricPrjItemType pType = items.Find(x => x.Code == "基础-1" && x.Name == "基础");
                    if (pType != null)
                    {
                        itemtypeElements.Add(pType.ItemTypeElement);
                    }
                }
                //滚龙刺丝
                {
                    // The razor wire is grouped into one cell with the fixed code "滚龙刺丝", so one
                    // lookup finds all of it.
                    ElectricPrjItemType pType = items.Find(x => x.Code == "滚龙刺丝" && x.Classification == "场地");
                    if (pType != null)
                    {
                        itemtypeElements.Add(pType.ItemTypeElement);
                    }
                }

                // Deletion comes only after every lookup has run. An element that no longer
                // reports IsValid is skipped instead of being deleted.
                for (int i = 0; i < itemtypeElements.Count; i++)
                {
                    if (itemtypeElements[i].IsValid)
                    {
                        itemtypeElements[i].DeleteFromModel();
                    }
                }

                // Both placement steps reuse the record lists loaded above, so the records that
                // drove the deletion are the same ones that are placed again.
                this.PlaceEquipment(equipmentModels);
                this.PlaceSite(siteModels);

                // The view is fitted only after both placement steps finish. An exception skips
                // it.
                KSJKeyIn.KeyIn("EBDCmd FitAllView");
            }
            catch (Exception ex)
            {
                // The exception's message is shown to the user and not rethrown, so OnInstall
                // carries on and exits.
                MessageCenter.Instance.ShowErrorMessage("创建变电所模型失败", ex.Message, true);
                return;
            }
        }

        /// <summary>
        /// 生成变电所设备
        /// </summary>
        private void PlaceEquipment(List<ESEquipmentModel> equipmentModels)
        {
            // info holds the latest missing-model message and infoList keeps them all. They are
            // shown together in one message box after the loop, not one at a time.
            string info = string.Empty;
            List<string> infoList = new List<string>();

            // The bar runs from 0 to the record count and is advanced with the record index and
            // equipment code before each record is processed.
            KSJProgressBar.StartProgressBar("正在放置变电所室外设备", 0, equipmentModels.Count);
            for (int i = 0; i < equipmentModels.Count; i++)
            {
                //设备编号
                string equipCode = equipmentModels[i].EquipmentCode;
                List<Element> eles = new List<Element>();

                ESEquipmentModel equipmentModelItem = equipmentModels[i];

                KSJProgressBar.UpdateProgressBar(i, equipCode);
                // Level0Point stays at zero when the record has no base type, so the support is
                // then placed at Z 0.
                DPoint3d Level0Point = DPoint3d.Zero;

                //基础
                if (!string.IsNullOrEmpty(equipmentModelItem.BaseType))
                {
                    //族文件名称和路径
                    string org = EBDSystem.Instance.DgnlibTempaltePath + "\\" + equipmentModelItem.BaseType;
                    // The type value may hold a subfolder. For a type of "Base\B1", the library
                    // folder becomes the template path plus "\Base" and the cell name becomes
                    // "B1".
                    string fileName = System.IO.Path.GetFileName(org);
                    string basePath = System.IO.Path.GetDirectoryName(org);
                    //附加库
                    KSJCell.AttachLibrary(basePath);
                    Element pEle = null;

                    //地脚螺栓数量为1
                    if (equipmentModelItem.BaseNum == 1)
                    {
                        // With a single base, one cell is created at the origin and then moved so
                        // that its origin lands on the equipment coordinate plus offset, with Z 0.
                        pEle = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                            DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                            basePath);
                        if (pEle != null)
                        {
                            pEle.AddToModel();
                            MSUtil.Move(pEle, new DPoint3d(
                                equipmentModelItem.EquipmentCoordinateX + equipmentModelItem.OffsetX,
                                equipmentModelItem.EquipmentCoordinateY + equipmentModelItem.OffsetY));
                            eles.Add(pEle);
                            // The single base carries the bare equipment code, which the prefix
                            // match in PersistForState finds on a rerun.
                            ElectricPrjItemType item = new ElectricPrjItemType(pEle)
                            {
                                Id = equipmentModelItem.EquipmentId + "基础",
                                Classification = "基础",
                                Code = equipmentModelItem.EquipmentCode,
                                Name = fileName,
                                ESNum = "1",
                                ESUnit = "个",
                            };
                            item.Attach();
                        }
                        else
                        {
                            info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                            infoList.Add(info);
                        }
                    }
                    else//地脚螺栓数量大于1
                    {
                        double width = equipmentModelItem.Width;
                        // Bases are spread evenly across Width and centred on the equipment X.
                        // With Width 4 and BaseNum 3, space is 2 and the X offsets are -2, 0 and
                        // 2. With a BaseNum of 0 the loop does not run.
                        double space = width / (equipmentModelItem.BaseNum - 1);
                        for (int index = 0; index < equipmentModelItem.BaseNum; index++)
                        {
                            pEle = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                                DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                basePath);
                            if (pEle != null)
                            {
                                // X for base index is coordinate X − Width/2 + index × space +
                                // OffsetX. Y is the same for every base, so the row always runs
                                // along the model X axis.
                                MSUtil.Move(pEle, new DPoint3d(
                                    equipmentModelItem.EquipmentCoordinateX - width / 2.0 + index * space + equipmentModelItem.OffsetX,
                                    equipmentModelItem.EquipmentCoordinateY + equipmentModelItem.OffsetY));
                                pEle.AddToModel();
                                eles.Add(pEle);
                                ElectricPrjItemType item = new ElectricPrjItemType(pEle)
                                {
                                    Id = equipmentModelItem.EquipmentId + "基础" + (index + 1).ToString(),
                                    Classification = "基础",
                                    Code = equipmentModelItem.EquipmentCode + "-" + (index + 1).ToString(),
                                    Name = fileName,
                                    ESNum = "1",
                                    ESUnit = "个",
                                };
                                item.Attach();
                            }
                            else
                            {
                                info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                                infoList.Add(info);
                            }
                        }
                    }
                    // pEle holds the last attempt from the loop, so the height of the support
                    // comes from the "P0" point of the last base created.
                    Level0Point = MSUtil.GetBasePointOfCellByCellName(pEle, "P0");
                }

                //支架
                DPoint3d SupportZero = DPoint3d.Zero;
                // Supports follow the same single or evenly spaced layout as the bases, keyed on
                // the same BaseNum, so each support lines up over a base.
                if (!string.IsNullOrEmpty(equipmentModelItem.SupportFrameType))
                {
                    //支架
                    //族文件名称和路径
                    string org = EBDSystem.Instance.DgnlibTempaltePath + "\\"
                        + equipmentModelItem.SupportFrameType;
                    string fileName = System.IO.Path.GetFileName(org);
                    string basePath = System.IO.Path.GetDirectoryName(org);
                    //附加库
                    KSJCell.AttachLibrary(basePath);
                    Element pEle2 = null;

                    //地脚螺栓数量为1
                    if (equipmentModelItem.BaseNum == 1)
                    {
                        pEle2 = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                            DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                            basePath);
                        if (pEle2 != null)
                        {
                            pEle2.AddToModel();
                            // Z is taken from the base's "P0" point, which lifts the support onto
                            // the top of the base instead of leaving it at ground level.
                            MSUtil.Move(pEle2, new DPoint3d(
                                equipmentModelItem.EquipmentCoordinateX + equipmentModelItem.OffsetX,
                                equipmentModelItem.EquipmentCoordinateY + equipmentModelItem.OffsetY,
                                Level0Point.Z));
                            eles.Add(pEle2);
                            //附加设备类型
                            ElectricPrjItemType item = new ElectricPrjItemType(pEle2)
                            {
                                Id = equipmentModelItem.EquipmentId + "架构",
                                Classification = "架构",
                                Code = equipmentModelItem.EquipmentCode,
                                Name = fileName,
                                ESNum = "1",
                                ESUnit = "组",
                            };
                            item.Attach();
                        }
                        else
                        {
                            info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                            infoList.Add(info);
                        }
                    }
                    else//地脚螺栓数量大于1
                    {
                        double width = equipmentModelItem.Width;
                        // Width and BaseNum are shared with the base layout. The supports
                        // therefore use the same X positions, and their Z is the base's P0 height.
                        double space = width / (equipmentModelItem.BaseNum - 1);
                        for (int index = 0; index < equipmentModelItem.BaseNum; index++)
                        {
                            pEle2 = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                                DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                basePath);
                            if (pEle2 != null)
                            {
                                MSUtil.Move(pEle2, new DPoint3d(
                                        equipmentModelItem.EquipmentCoordinateX - width / 2.0 + index * space + equipmentModelItem.OffsetX,
                                        equipmentModelItem.EquipmentCoordinateY + equipmentModelItem.OffsetY,
                                        Level0Point.Z));
                                pEle2.AddToModel();
                                eles.Add(pEle2);
                                //附加设备类型
                                ElectricPrjItemType item = new ElectricPrjItemType(pEle2)
                                {
                                    Id = equipmentModelItem.EquipmentId + "架构" + (index + 1).ToString(),
                                    Classification = "架构",
                                    Code = equipmentModelItem.EquipmentCode + "-" + (index + 1).ToString(),
                                    Name = fileName,
                                    ESNum = "1",
                                    ESUnit = "个",
                                };
                                item.Attach();
                            }
                            else
                            {
                                info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                                infoList.Add(info);
                            }
                        }
                    }
                    // The equipment height comes from the "P0" point of the last support
                    // attempted. Without a support type, SupportZero stays at zero and the
                    // equipment sits at Z 0, even if a base was placed.
                    SupportZero = MSUtil.GetBasePointOfCellByCellName(pEle2, "P0");
                }

                // pEquip stays null when the record has no equipment type or its cell cannot be
                // created. Both clamp sections below depend on it.
                Element pEquip = null;
                //设备类型
                if (!string.IsNullOrEmpty(equipmentModelItem.EquipmentType))
                {
                    //设备
                    //族文件名称和路径
                    string org = EBDSystem.Instance.DgnlibTempaltePath + "\\" +
                        equipmentModelItem.EquipmentType;
                    string fileName = System.IO.Path.GetFileName(org);
                    string basePath = System.IO.Path.GetDirectoryName(org);
                    //附加库
                    KSJCell.AttachLibrary(basePath);
                    pEquip = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                         DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                         basePath);
                    if (pEquip != null)
                    {
                        pEquip.AddToModel();
                        // Rotation is in degrees and is converted to radians, so 90 becomes π/2.
                        // Rotating about the origin before the move turns the cell about its own
                        // insertion point.
                        MSUtil.Rotate(pEquip, RotationMode.AROUND_Z,
                            DPoint3d.Zero, Math.PI * equipmentModelItem.Rotation / 180);
                        // Z comes from the support's P0 point, which seats the equipment on top of
                        // its support.
                        MSUtil.Move(pEquip, new DPoint3d(
                            equipmentModelItem.EquipmentCoordinateX + equipmentModelItem.OffsetX,
                            equipmentModelItem.EquipmentCoordinateY + equipmentModelItem.OffsetY,
                            SupportZero.Z));
                        eles.Add(pEquip);

                        ElectricPrjItemType item = new ElectricPrjItemType(pEquip)
                        {
                            Id = equipmentModelItem.EquipmentId,
                            Classification = "室外设备",
                            Code = equipmentModelItem.EquipmentCode,
                            Name = fileName,
                            ESNum = "1",
                            ESUnit = "套",
                        };
                        item.Attach();
                    }
                    else
                    {
                        info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                        infoList.Add(info);
                    }
                }


                //第一个金具
                int clampNum = 0;
                // Clamp type 1 is placed at the equipment cell's points named "金具A-1" to "金具A-6".
                if (!string.IsNullOrEmpty(equipmentModelItem.ClampType1))
                {
                    //族文件名称和路径
                    string org = EBDSystem.Instance.DgnlibTempaltePath + "\\" +
                        equipmentModelItem.ClampType1;
                    string fileName = System.IO.Path.GetFileName(org);
                    string basePath = System.IO.Path.GetDirectoryName(org);
                    //附加库
                    KSJCell.AttachLibrary(basePath);
                    // The clamps need the named points on the equipment cell. When there is no
                    // equipment, the missing-model message is recorded against the clamp library,
                    // and no clamps are placed.
                    if (pEquip != null)
                    {

                        // Up to six points are checked. An index whose point is absent is skipped,
                        // so the placed clamps can keep gaps in their numbering.
                        for (int index = 1; index < 7; index++)
                        {
                            string pointName = "金具A-" + index.ToString();
                            //判断是否含有
                            DPoint3d pBasePoint = MSUtil.GetBasePointOfCellByCellName(pEquip, pointName);
                            // An absent point comes back as zero, so a point counts as present
                            // when any coordinate differs from zero by more than 0.001.
                            if (MathUtility.DoubleUnEqual(pBasePoint.X, 0, 0.001) ||
                                MathUtility.DoubleUnEqual(pBasePoint.Y, 0, 0.001) ||
                                MathUtility.DoubleUnEqual(pBasePoint.Z, 0, 0.001))
                            {
                                // If a clamp cell cannot be created for a present point, that
                                // point is skipped without adding a message.
                                Element pClamp = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                                DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                basePath);
                                if (pClamp != null)
                                {
                                    // Clamps get the same rotation as the equipment, about their
                                    // own origin, so they face the same way.
                                    MSUtil.Rotate(pClamp, RotationMode.AROUND_Z,
                                        DPoint3d.Zero, Math.PI * equipmentModelItem.Rotation / 180);
                                    // The clamp is moved to the point exactly as the lookup
                                    // returned it, with no coordinate or offset added. Its Z
                                    // therefore follows the point, not P0.
                                    MSUtil.Move(pClamp, pBasePoint);
                                    pClamp.AddToModel();
                                    eles.Add(pClamp);
                                    //附加设备类型
                                    ElectricPrjItemType item = new ElectricPrjItemType(pClamp)
                                    {
                                        Id = equipmentModelItem.EquipmentId + "金具A-" + index.ToString(),
                                        Classification = "母线",
                                        Code = equipmentModelItem.EquipmentCode + "-" + index.ToString(),
                                        Name = "金具",
                                        ESNum = "1",
                                        ESUnit = "组",
                                    };
                                    item.Attach();
                                    // clampNum counts only the type-1 clamps actually placed, and
                                    // the type-2 codes continue numbering from it.
                                    clampNum++;
                                }
                            }
                        }
                    }
                    else
                    {
                        info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                        infoList.Add(info);
                    }
                }

                //第二个金具
                if (!string.IsNullOrEmpty(equipmentModelItem.ClampType2))
                {
                    //族文件名称和路径
                    string org = EBDSystem.Instance.DgnlibTempaltePath + "\\" +
                        equipmentModelItem.ClampType2;
                    string fileName = System.IO.Path.GetFileName(org);
                    string basePath = System.IO.Path.GetDirectoryName(org);
                    //附加库
                    KSJCell.AttachLibrary(basePath);
                    if (pEquip != null)
                    {
                        // Type-2 clamp codes are offset by clampNum. If A clamps were placed at
                        // A-1 and A-2, clampNum is 2 and the clamp at B-1 is coded
                        // EquipmentCode-3.
                        for (int index = 1; index < 7; index++)
                        {
                            string pointName = "金具B-" + index.ToString();
                            //判断是否含有
                            DPoint3d pBasePoint = MSUtil.GetBasePointOfCellByCellName(pEquip, pointName);
                            // This uses the same test as the type-1 clamps: a point counts as
                            // present when any of its coordinates is more than 0.001 away from
                            // zero.
                            if (MathUtility.DoubleUnEqual(pBasePoint.X, 0, 0.001) ||
                                MathUtility.DoubleUnEqual(pBasePoint.Y, 0, 0.001) ||
                                MathUtility.DoubleUnEqual(pBasePoint.Z, 0, 0.001))
                            {
                                Element pClamp = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                                DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                basePath);
                                if (pClamp != null)
                                {
                                    MSUtil.Rotate(pClamp, RotationMode.AROUND_Z,
                                        DPoint3d.Zero, Math.PI * equipmentModelItem.Rotation / 180);
                                    MSUtil.Move(pClamp, pBasePoint);
                                    pClamp.AddToModel();
                                    eles.Add(pClamp);
                                    //附加设备类型
                                    ElectricPrjItemType item = new ElectricPrjItemType(pClamp)
                                    {
                                        Id = equipmentModelItem.EquipmentId + "金具B-" + index.ToString(),
                                        Classification = "母线",
                                        Code = equipmentModelItem.EquipmentCode + "-" + (clampNum + index).ToString(),
                                        Name = "金具",
                                        ESNum = "1",
                                        ESUnit = "组",
                                    };
                                    item.Attach();
                                }
                            }
                        }
                    }
                    else
                    {
                        info = string.Format("编号为{0}设备在族库{1}无模型{2}", equipCode, basePath, fileName);
                        infoList.Add(info);
                    }
                }
            }
            // The bar is closed before the message box so that it does not stay on screen behind
            // the dialog.
            KSJProgressBar.EndProgressBar();
            if (infoList.Count > 0)
            {
                // All missing-model messages are shown together, one per line, and only when at
                // least one was recorded.
                System.Windows.Forms.MessageBox.Show(string.Join("\r\n", infoList));
            }
        }

        /// <summary>
        /// 变电所场地
        /// </summary>
        /// <param name="siteModels"></param>
        private void PlaceSite(List<ESSiteModel> siteModels)
        {
            // Collects the razor wire cells without adding them to the model one by one. At the
            // end they are grouped into a single cell.
            List<Element> siteElements = new List<Element>();
            // An empty record list skips everything except closing the progress bar.
            if (siteModels.Count > 0)
            {
                KSJProgressBar.StartProgressBar("正在生成变电所围墙……", 0, siteModels.Count);
                List<DPoint3d> ptList = new List<DPoint3d>();
                double height = 0;
                // The door record is kept out of the outline. It is placed on whichever segment it
                // lies on.
                List<ESSiteModel> siteModels2 = siteModels.FindAll(x => x.Name != "大门");
                // The sort order of FenceCode gives the vertex order of the outline. Codes are
                // numbers, so a shorter code sorts first: "2" before "10".
                siteModels2.Sort((a, b) => a.FenceCode.Length != b.FenceCode.Length ? a.FenceCode.Length.CompareTo(b.FenceCode.Length) : a.FenceCode.CompareTo(b.FenceCode));
                for (int i = 0; i < siteModels2.Count; i++)
                {
                    ESSiteModel siteModelItem = siteModels2[i];
                    // Outline points are taken in the XY plane only. Wall heights come from the
                    // sweep axis, not from these points.
                    DPoint3d pt = new DPoint3d(siteModelItem.FenceCoordinateX, siteModelItem.FenceCoordinateY);
                    ptList.Add(pt);

                    // After the loop, height holds the value from the last record in sorted order,
                    // and every wall, door and wire row uses that single height.
                    height = siteModelItem.Hight;
                    KSJProgressBar.UpdateProgressBar(i + 1, "");
                }
                if (ptList.Count > 0)
                {
                    // Repeating the first point closes the outline. Four vertices give five points
                    // and four segments, with the last segment running back to the start.
                    ptList.Add(ptList[0]);
                }
                // Walls, door, razor wire and foundation are all built only when a door record
                // exists. Without one, this method places nothing.
                ESSiteModel doorSiteModel = siteModels.Find(x => x.Name == "大门");
                if (doorSiteModel != null)
                {
                    string razorWireLibraryPath = EBDSystem.Instance.DgnlibTempaltePath + "\\滚龙刺丝.dgnlib";
                    string razorWireCellName = "滚龙刺丝";
                    KSJCell.AttachLibrary(razorWireLibraryPath);
                    DPoint3d doorPt = new DPoint3d(doorSiteModel.FenceCoordinateX, doorSiteModel.FenceCoordinateY, 0);
                    // The fixed wall thickness is 0.24. Half of it (0.12) sets the wall sides and
                    // the end overlaps, and the door depth is derived from it as well.
                    double doorThick = 0.24;
                    // The vertical line from the origin to height is the sweep path, so each
                    // closed profile becomes a solid of that height.
                    Element pAxis = KSJApplication.CreateLineElement2(DPoint3d.Zero, new DPoint3d(0, 0, height));
                    for (int i = 0; i < ptList.Count - 1; i++)
                    {
                        DPoint3d p1 = ptList[i];
                        DPoint3d p2 = ptList[i + 1];

                        // v1 points from p2 toward p1, and v2 is v1 turned a quarter turn in XY.
                        // v1 = (1,0) gives v2 = (0,1), which runs across the wall.
                        DVector3d v1 = p1 - p2;
                        v1.NormalizeInPlace();
                        DVector3d v2 = v1.RotateXY(Angle.PI / 2);

                        double d1 = p1.DistanceXY(doorPt);
                        double d2 = p2.DistanceXY(doorPt);
                        // The door is on the segment when its distances to the two ends add up to
                        // the segment length. For p1 (0,0), p2 (10,0) and a door at (4,0): 4 + 6 −
                        // 10 = 0, which matches. At (4,1): 4.123 + 6.083 − 10 ≈ 0.21, which does
                        // not. A door exactly at a vertex passes this test for both segments that
                        // meet there.
                        double d3 = p1.DistanceXY(p2);


                        //计算开门线距离，如果存在则门的起点坐标为距离之差
                        if (Math.Abs(d1 + d2 - d3) < 0.001)
                        {
                            //开门线距离
                            #region 门
                            Element pDoor = null;
                            // Without a door type, a plain box is swept instead of a library cell.
                            if (string.IsNullOrEmpty(doorSiteModel.DoorType))
                            {
                                // The box is Width long along the wall and 0.12 + 0.10 = 0.22 deep
                                // on each side of the centreline, so 0.44 across in all. It is
                                // swept to the wall height.
                                DPoint3d pt1 = DPoint3d.Add(doorPt, v1, doorSiteModel.Width / 2, v2, doorThick / 2 + 0.10);
                                DPoint3d pt2 = DPoint3d.Add(doorPt, v1, doorSiteModel.Width / 2, v2, -doorThick / 2 - 0.10);
                                DPoint3d pt3 = DPoint3d.Add(doorPt, -v1, doorSiteModel.Width / 2, v2, -doorThick / 2 - 0.10);
                                DPoint3d pt4 = DPoint3d.Add(doorPt, -v1, doorSiteModel.Width / 2, v2, doorThick / 2 + 0.10);
                                pDoor = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(
                                        new List<DPoint3d>() { pt1, pt2, pt3, pt4, pt1 }),
                                        pAxis);
                                if (pDoor != null)
                                {
                                    pDoor.AddToModel();
                                }
                            }
                            else
                            {
                                string org = EBDSystem.Instance.DgnlibTempaltePath + "\\" + doorSiteModel.DoorType;
                                string fileName = System.IO.Path.GetFileName(org);
                                string basePath = System.IO.Path.GetDirectoryName(org);
                                KSJCell.AttachLibrary(basePath);
                                // The door cell comes from the library named in the door record
                                // and is laid out the same way as equipment cells.
                                pDoor = KSJCell.CreateCellFromLib(fileName, DPoint3d.Zero,
                                    DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                    basePath);
                                if (pDoor != null)
                                {
                                    // The cell is turned by the angle from the X axis to v1 so
                                    // that it runs along the wall. For example, v1 = (0,1) gives
                                    // π/2. The door point becomes its insertion point.
                                    double angle = DVector3d.AngleXYBetween(DVector3d.UnitX, v1).Radians;
                                    MSUtil.Rotate(pDoor, RotationMode.AROUND_Z, DPoint3d.Zero, angle);
                                    MSUtil.Move(pDoor, doorPt);
                                    pDoor.AddToModel();
                                }
                            }

                            // The door carries its own fence code and "场地", which lets
                            // PersistForState find it through the site records on a rerun.
                            ElectricPrjItemType item2 = new ElectricPrjItemType(pDoor)
                            {
                                Id = doorSiteModel.FenceId,
                                Classification = "场地",
                                Code = doorSiteModel.FenceCode,
                                Name = doorSiteModel.Name,
                                ESNum = "1",
                                ESUnit = "处",
                            };
                            item2.Attach();
                            #endregion

                            #region 墙
                            // The opening is cut out of the segment. For p1 (10,0), p2 (0,0), a
                            // door at (4,0) and Width 2: v1 = (1,0), doorPt1 = (5,0) and doorPt2 =
                            // (3,0). The remaining wall pieces run 10→5 and 3→0.
                            DPoint3d doorPt1 = DPoint3d.Add(doorPt, v1, doorSiteModel.Width / 2);
                            DPoint3d doorPt2 = DPoint3d.Add(doorPt, v1, -doorSiteModel.Width / 2);

                            List<DPoint3d> ptList2 = new List<DPoint3d>
                            {
                                p1,
                                doorPt1,
                                doorPt2,
                                p2
                            };
                            List<Element> wallElements = new List<Element>();
                            double wallVolume = 0;
                            // With four points, j takes only the values 0 and 2, giving the piece
                            // from p1 to the door and the piece from the door to p2.
                            for (int j = 0; j < ptList2.Count - 1; j += 2)
                            {
                                Element pWall = null;
                                DPoint3d p11 = ptList2[j];
                                DPoint3d p22 = ptList2[j + 1];
                                if (j == 0)
                                {
                                    // The first piece starts 0.12 beyond p1 along v1 so that it
                                    // overlaps the neighbouring wall at the corner, and it ends
                                    // flush at the door edge.
                                    DPoint3d p111 = DPoint3d.Add(p11, v1, doorThick / 2, v2, doorThick / 2);
                                    DPoint3d p112 = DPoint3d.Add(p11, v1, doorThick / 2, v2, -doorThick / 2);
                                    DPoint3d p113 = DPoint3d.Add(p22, v2, -doorThick / 2);
                                    DPoint3d p114 = DPoint3d.Add(p22, v2, doorThick / 2);
                                    pWall = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(
                                        new List<DPoint3d>() { p111, p112, p113, p114, p111 }),
                                        pAxis);
                                }
                                else if (j == ptList2.Count - 2)
                                {
                                    // The last piece starts flush at the other door edge and runs
                                    // 0.12 past p2, again to close the corner.
                                    DPoint3d p111 = DPoint3d.Add(p11, v2, doorThick / 2);
                                    DPoint3d p112 = DPoint3d.Add(p11, v2, -doorThick / 2);
                                    DPoint3d p113 = DPoint3d.Add(p22, -v1, doorThick / 2, v2, -doorThick / 2);
                                    DPoint3d p114 = DPoint3d.Add(p22, -v1, doorThick / 2, v2, doorThick / 2);
                                    pWall = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(
                                        new List<DPoint3d>() { p111, p112, p113, p114, p111 }),
                                        pAxis);
                                }
                                else
                                {
                                    DPoint3d p111 = DPoint3d.Add(p11, v2, doorThick / 2);
                                    DPoint3d p112 = DPoint3d.Add(p11, v2, -doorThick / 2);
                                    DPoint3d p113 = DPoint3d.Add(p22, v2, -doorThick / 2);
                                    DPoint3d p114 = DPoint3d.Add(p22, v2, doorThick / 2);
                                    pWall = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(
                                        new List<DPoint3d>() { p111, p112, p113, p114, p111 }),
                                        pAxis);
                                }
                                if (pWall != null)
                                {
                                    wallElements.Add(pWall);
                                    // The razor wire cells are turned to the wall's direction,
                                    // using the same angle rule as the door.
                                    double angle = DVector3d.AngleXYBetween(DVector3d.UnitX, v1).Radians;
                                    double dis = p11.Distance(p22);
                                    // Wire cells are placed every 0.199 along the piece, starting
                                    // at 0.199 and stopping before its length. A length of 1.0
                                    // gives cells at 0.199, 0.398, 0.597, 0.796 and 0.995, so five
                                    // in all.
                                    for (double dis1 = 0.199; dis1 < dis; dis1 = dis1 + 0.199)
                                    {
                                        Element cell = KSJCell.CreateCellFromLib(razorWireCellName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                razorWireLibraryPath);
                                        if (cell != null)
                                        {
                                            MSUtil.Rotate(cell, RotationMode.AROUND_Z, DPoint3d.Zero, angle);
                                            // Each cell is placed from the piece's start toward
                                            // its end (−v1) and lifted to the wall height, so the
                                            // wire runs along the top of the wall.
                                            DPoint3d mPt = DPoint3d.Add(p11, v1, -dis1, DVector3d.UnitZ, height);
                                            MSUtil.Move(cell, mPt);
                                            siteElements.Add(cell);
                                        }
                                    }
                                    // The volume of each wall piece is added to a total, so the
                                    // fence record reports both pieces of a door segment as one
                                    // quantity.
                                    wallVolume = wallVolume + KSJElement.CalcElementVolume(pWall);
                                }
                            }
                            // Both wall pieces of a door segment are grouped into one cell, so
                            // they are tagged, levelled and later deleted as a single element.
                            Element pWallCell = KSJCell.CreateCellElement1("wq", wallElements, DPoint3d.Zero, false);
                            if (pWallCell != null)
                            {
                                pWallCell.AddToModel();
                                // The level is applied only if a level with this name exists.
                                // Otherwise the cell keeps the active level.
                                LevelHandle pLevelBase = LevelUtil.FindLevelByName("变电所围墙");
                                if (pLevelBase != null)
                                {
                                    KSJElementUtil.SetLevelToElement(pLevelBase, pWallCell);
                                }
                                // Segment i is matched to the fence record whose code is the
                                // string i+1, so codes are expected to run "1", "2", … in
                                // outline order.
                                ESSiteModel curFenceModel = siteModels2.Find(x => x.FenceCode == (i + 1).ToString());
                                if (curFenceModel != null)
                                {
                                    ElectricPrjItemType item = new ElectricPrjItemType(pWallCell)
                                    {
                                        Id = curFenceModel.FenceId,
                                        Classification = "场地",
                                        Code = curFenceModel.FenceCode,
                                        Name = "围墙",
                                        ESNum = wallVolume.ToString("f1"),
                                        ESUnit = "立方米",
                                    };
                                    // The quantity is the summed volume with one decimal place,
                                    // for example 12.46 becomes "12.5", with the unit 立方米.
                                    item.Attach();
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            //开门线距离之和与开门之间的距离不相等时，导入正常的围墙模型
                            #region 墙
                            DPoint3d p11 = DPoint3d.Add(p1, v1, doorThick / 2, v2, doorThick / 2);
                            // p11 to p14 form a rectangle 0.24 wide centred on the segment. It
                            // reaches 0.12 beyond each vertex so that neighbouring walls overlap
                            // at the corners. p15 repeats p11 to close the shape.
                            DPoint3d p12 = DPoint3d.Add(p1, v1, doorThick / 2, v2, -doorThick / 2);
                            DPoint3d p13 = DPoint3d.Add(p2, -v1, doorThick / 2, v2, -doorThick / 2);
                            DPoint3d p14 = DPoint3d.Add(p2, -v1, doorThick / 2, v2, doorThick / 2);
                            DPoint3d p15 = DPoint3d.Add(p1, v1, doorThick / 2, v2, doorThick / 2);
                            Element pWall = KSJApplication.SweepProfileAlongPath3(
                                    KSJApplication.CreateShapeElement1(
                                        new List<DPoint3d>() { p11, p12, p13, p14, p15 }),
                                        pAxis);
                            if (pWall != null)
                            {
                                // A wall without a door is added directly as one swept solid, not
                                // grouped into a cell.
                                pWall.AddToModel();
                                LevelHandle pLevelBase = LevelUtil.FindLevelByName("变电所围墙");
                                if (pLevelBase != null)
                                {
                                    KSJElementUtil.SetLevelToElement(pLevelBase, pWall);
                                }
                                double angle = DVector3d.AngleXYBetween(DVector3d.UnitX, v1).Radians;
                                double dis = p1.Distance(p2);
                                // The wire is measured from the vertex p1, not from the extended
                                // corner, and uses the same 0.199 step as on door segments.
                                for (double dis1 = 0.199; dis1 < dis; dis1 = dis1 + 0.199)
                                {
                                    Element cell = KSJCell.CreateCellFromLib(razorWireCellName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1, 1, 1), true,
                                    razorWireLibraryPath);
                                    if (cell != null)
                                    {
                                        MSUtil.Rotate(cell, RotationMode.AROUND_Z, DPoint3d.Zero, angle);
                                        DPoint3d mPt = DPoint3d.Add(p1, v1, -dis1, DVector3d.UnitZ, height);
                                        MSUtil.Move(cell, mPt);
                                        siteElements.Add(cell);
                                    }
                                }
                                //计算围墙体积
                                ESSiteModel curFenceModel = siteModels2.Find(x => x.FenceCode == (i + 1).ToString());
                                if (curFenceModel != null)
                                {
                                    // Here the quantity is the volume of this single wall.
                                    double volume = KSJElement.CalcElementVolume(pWall);
                                    ElectricPrjItemType item = new ElectricPrjItemType(pWall)
                                    {
                                        Id = curFenceModel.FenceId,
                                        Classification = "场地",
                                        Code = curFenceModel.FenceCode,
                                        Name = "围墙",
                                        ESNum = volume.ToString("f1"),
                                        ESUnit = "立方米",
                                    };
                                    item.Attach();
                                }
                            }
                            #endregion
                        }
                    }
                    // The slab is built from the first four outline points, so the outline is read
                    // as a quadrilateral. It needs at least three vertices plus the closing point.
                    if (ptList.Count > 3)
                    {
                        // a = √(25 + 0.12²) ≈ 5.0014, the distance each corner is pushed outward.
                        double a = Math.Sqrt(5 * 5 + doorThick / 2 * doorThick / 2);
                        // The two diagonals: v1 runs from point 2 to point 0 and v2 from point 3
                        // to point 1. Each is normalised, so that a sets the exact push distance.
                        DVector3d v1 = ptList[0] - ptList[2];
                        DVector3d v2 = ptList[1] - ptList[3];
                        v1.NormalizeInPlace();
                        v2.NormalizeInPlace();
                        // Each corner is moved along its diagonal away from the opposite corner.
                        // For a convex outline this enlarges the slab on every side.
                        DPoint3d pt1 = DPoint3d.Add(ptList[0], v1, a);
                        DPoint3d pt2 = DPoint3d.Add(ptList[1], v2, a);
                        DPoint3d pt3 = DPoint3d.Add(ptList[2], -v1, a);
                        DPoint3d pt4 = DPoint3d.Add(ptList[3], -v2, a);
                        Element pFoundation = KSJApplication.CreateShapeElement1(new List<DPoint3d>() { pt1, pt2, pt3, pt4, pt1 });
                        // The profile is swept 4 units downward from Z 0, so the foundation lies
                        // below the walls.
                        Element pExtrusionAxis = KSJApplication.CreateLineElement2(DPoint3d.Zero, new DPoint3d(0, 0, -4));
                        Element pWall2 = KSJApplication.SweepProfileAlongPath3(pFoundation, pExtrusionAxis);
                        if (pWall2 != null)
                        {
                            pWall2.AddToModel();

                            //基础
                            LevelHandle pLevelBase = LevelUtil.FindLevelByName("变电所场地");
                            if (pLevelBase != null)
                            {
                                KSJElementUtil.SetLevelToElement(pLevelBase, pWall2);
                            }

                            // The slab's volume, with one decimal place, becomes its quantity. Its
                            // fixed code "基础-1" is the one PersistForState searches for.
                            double basevolume = KSJElement.CalcElementVolume(pWall2);
                            ElectricPrjItemType item2 = new ElectricPrjItemType(pWall2)
                            {
                                Id = UI.ProjectManager.Instance.ActiveRailPointCode + "基础",
                                Classification = "场地",
                                Code = "基础-1",
                                Name = "基础",
                                ESNum = basevolume.ToString("f1"),
                                ESUnit = "立方米",
                            };
                            item2.Attach();
                        }
                    }
                    // Collects all razor wire into one cell, tagged with the code "滚龙刺丝" that
                    // PersistForState searches for to delete it on a rerun.
                    Element pWire = KSJCell.CreateCellElement1("glcs", siteElements, DPoint3d.Zero, false);
                    // All razor wire cells gathered from every segment form one cell tagged
                    // "滚龙刺丝". Its quantity is the number of wire cells placed.
                    pWire.AddToModel();
                    new ElectricPrjItemType(pWire)
                    {
                        Id = UI.ProjectManager.Instance.ActiveRailPointCode + "滚龙刺丝",
                        Classification = "场地",
                        Code = "滚龙刺丝",
                        Name = "滚龙刺丝",
                        ESNum = siteElements.Count.ToString(),
                        ESUnit = "个",
                    }.Attach();
                }
            }
            // This runs on every path, including the one with an empty record list, where the bar
            // was never started here.
            KSJProgressBar.EndProgressBar();
        }
    }
}
