/*
 * Static key-in entry points for the power-system tools. The placement entries share one sequence.
 * First they check the active project. Then CheckActiveOpenFileVaild confirms that the open DGN
 * file is one of the active rail point's power-system files. Next a 3D view is made active and the
 * active model is checked for 3D. Only then is a new command object created and installed. The
 * file-creation entry picks a model type from the rail point type and registers the chosen models
 * only when the dialog closes with OK.
 */
using System.Windows.Forms;
using Bentley.CifNET.GeometryModel.Tool;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Core.EBDEnum;
using milavan.BIMDesign.Electric;
using milavan.BIMDesign.Electric.Command;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;
using KSJ.SDK.PlatformNET.Enum;

namespace milavan.BIMDesign.Electric
{
    /// <summary>
    /// Every member is static and takes the key-in's unparsed argument string, which none of them
    /// reads.
    /// </summary>
    class KeyinCommands
    {

        /// <summary>
        /// Shows a fixed message box and ignores its argument.
        /// </summary>
        public static void TestKeyin(string unparsed)
        {
            MessageBox.Show("milavanBIMDesignOHL TestKeyin");
        }

        /// <summary>
        /// 检查当前的活动文件
        /// </summary>
        /// <param name="civilType"></param>
        /// <param name="prompt">提示</param>
        /// <returns>返回true：则符合规则,false:不符合规则</returns>
        public static bool CheckActiveOpenFileVaild(CivilTypes civilType, string prompt = "")
        {
            // The active DGN file's name is what FileExist compares against the rail point's files
            // of the given civil type.
            string openFileName = Session.Instance.GetActiveDgnFile().GetFileName();
            NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
            // Without an active rail point the method shows a message and returns false, and any
            // caller prompt is not used.
            if (railPoint == null)
            {
                MessageBox.Show("当前工点为空");
                return false;
            }
            else
            {
                // A match returns true without showing any message.
                if (railPoint.FileExist(civilType, openFileName))
                {
                    return true;
                }
                else
                {
                    // A null or empty prompt is replaced by a message that puts the civil type's
                    // description into both {0} slots. Any other prompt is shown as given.
                    if (string.IsNullOrEmpty(prompt))
                    {
                        prompt = string.Format("当前文件不是【{0}】文件，请先打开【{0}】文件再继续操作！！！",
                            KSJEnum.GetDescrption(civilType));
                    }
                    MessageBox.Show(prompt);
                    return false;
                }
            }
        }

        /// <summary>
        /// Does nothing unless CheckActiveProject passes and a rail point is active. The dialog is
        /// modal, so registration waits until it closes.
        /// </summary>
        public static void CreateESStationFileCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            NavRailPointObject railPoint = ProjectManager.Instance.ActiveRailPoint;
            if (railPoint == null)
            {
                MessageBox.Show("当前工点为空");
                return;
            }
            // A rail point of type 站后 uses ESStationModel, and every other type uses
            // ElectricSystemModel. Both forms are built for CivilTypes.电力系统.
            if (railPoint.RailPointType == RailPointTypes.站后)
            {
                CreateESStationFileForm<ESStationModel> form = new CreateESStationFileForm<ESStationModel>(CivilTypes.电力系统);
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Only an OK result adds anything to the rail point. Any other result leaves
                    // it unchanged.
                    railPoint.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
                }
            }
            else
            {
                CreateESStationFileForm<ElectricSystemModel> form = new CreateESStationFileForm<ElectricSystemModel>(CivilTypes.电力系统);
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    railPoint.AddCivilItemSubObject(form.CivilType, form.milavanModels, form.mCreateModel);
                }
            }
        }
        /// <summary>
        /// Follows the shared sequence and installs PlaceESOutEquipmentCommand.
        /// </summary>
        public static void PlaceESOutEquipmentCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                // The 3D view is made active before the active model is read, so the Is3d test
                // sees the model after that switch.
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                // A model that is still 2D gets a message, and no command is installed.
                if (actModelRef.Is3d)
                {
                   (new PlaceESOutEquipmentCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }

        /// <summary>
        /// Same sequence, installing PlaceESInEquipmentCommand.
        /// </summary>
        public static void PlaceESInEquipmentCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new PlaceESInEquipmentCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }

        /// <summary>
        /// Same sequence, installing PlaceESDitchCommand.
        /// </summary>
        public static void PlaceESDitchCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new PlaceESDitchCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }

        /// <summary>
        /// Same sequence, installing PlaceESCableCommand. The 2D branch has no return, but nothing
        /// follows it, so the outcome matches the other entries.
        /// </summary>
        public static void PlaceESCableCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new PlaceESCableCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                }

            }
        }

        /// <summary>
        /// Same sequence, installing PlaceESPStationEMCommand.
        /// </summary>
        public static void PlaceESPowerStationEMCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new PlaceESPStationEMCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }

        /// <summary>
        /// Same sequence, installing PlaceESPStationDitchCommand.
        /// </summary>
        public static void PlaceESPStationDitchCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new PlaceESPStationDitchCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }

        /// <summary>
        /// Same sequence, installing Command.PlaceQuJianSheBei.
        /// </summary>
        public static void PlaceESQuJianShebei(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new Command.PlaceQuJianSheBei()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }
        /// <summary>
        /// Same sequence, installing Command.PlaceQuJianDianLan.
        /// </summary>
        public static void PlaceESQuJianDianLan(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new Command.PlaceQuJianDianLan()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }
        /// <summary>
        /// Same sequence, installing PlaceESTunnelEQCommand.
        /// </summary>
        public static void PlaceESTunnelEQCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                if (actModelRef.Is3d)
                {
                    (new PlaceESTunnelEQCommand()).Install();
                }
                else
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
            }
        }

        /// <summary>
        /// After the checks this entry installs the station-cable command on a valid 3D model.
        /// </summary>
        public static void PlaceESPStationCableCMD(string unparsed)
        {
            if (!ProjectManager.Instance.CheckActiveProject())
                return;
            if (CheckActiveOpenFileVaild(CivilTypes.电力系统))
            {
                KSJ.SDK.MstnNet.KSJView.MakeThreeDViewActive();
                var actModelRef = Session.Instance.GetActiveDgnModel();
                // Written as an early return, the check still leaves a 2D model with only the
                // message.
                if (!actModelRef.Is3d)
                {
                    MessageBox.Show("请先激活三维模型在进行操作");
                    return;
                }
                (new PlaceESPStationCableCommand()).Install();
            }
        }
    }
}
