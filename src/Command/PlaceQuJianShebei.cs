/*
 * Places 3D cells for power section equipment records along plan alignments and then ends the
 * command. OnInstall runs the whole job in one pass. PersistForState loads the records and calls
 * Place for each one while a progress bar advances. Place finds the record's named linear entity
 * and turns the station and offset into a point. It creates cells from template libraries, moves
 * and rotates them, tags them with an item type and adds them to the model. When a record has a
 * base model, its equipment cell is set on the base cell's "P0" point.
 */
using Bentley.CifNET.GeometryModel;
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
using KSJ.SDK.PlatformNET.Core;
using KSJ.SDK.PlatformNET.ItemType;
using System;
using System.Collections.Generic;
using System.Linq;

namespace milavan.BIMDesign.Electric.Command
{
  /// <summary>
  /// Geometry command with no interactive states, so the empty overrides leave restart, exit,
  /// parameter and state handling with nothing to do.
  /// </summary>
  internal class PlaceQuJianSheBei : KSJGeometryCommand
  {
    /// <summary>
    /// One key-in string serves both the instance KeyIn override and the static KeyInCommand
    /// accessor.
    /// </summary>
    private const string COMMAND_STRING = "EBDElectricCmd PlaceESQuJianShebei";

    public PlaceQuJianSheBei()
      : base("PlaceESQuJianShebei")
    {
    }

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

    protected override bool OnInstall()
    {
      // All placement runs inside OnInstall, and Exit follows at once, so the command never waits
      // for user input.
      this.SetPrerequisites(true);
      this.PersistForState();
      this.Exit();
      return true;
    }

    /// <summary>
    /// Returns without doing anything when no rail point is active. Any exception stops the
    /// remaining records, and the progress bar is ended in both the normal and the error path.
    /// </summary>
    private void PersistForState()
    {
      try
      {
        NavRailPointObject activeRailPoint = ProjectManager.Instance.ActiveRailPoint;
        if (activeRailPoint == null)
          return;
        activeRailPoint.GetNavFileObjectFromActiveDgnFile(EBDEnum.CivilTypes.KJQJSB);
        List<power_section_equipment> sheBei = this.GetSheBei(ProjectManager.Instance.ActiveRailPointCode);
        KSJProgressBar.StartProgressBar("正在创建道岔", 0, sheBei.Count);
        int num = 0;
        foreach (power_section_equipment data in sheBei)
        {
          this.Place(data);
          // Post-increment reports 0 for the first record and Count-1 for the last.
          KSJProgressBar.UpdateProgressBar(num++, "");
        }
        KSJProgressBar.EndProgressBar();
      }
      catch (Exception ex)
      {
        KSJProgressBar.EndProgressBar();
        MessageCenter.Instance.ShowErrorMessage("创建信号区间设备模型失败", ex.Message, true);
      }
    }

    /// <summary>
    /// 获取部件列表
    /// </summary>
    /// <param name="railPoint"></param>
    /// <returns></returns>
    private List<power_section_equipment> GetSheBei(string railPoint)
    {
      List<power_section_equipment> list = new power_section_equipment().GetList("");
      return power_section_equipment.GetList(list);
    }

    private route GetRoute(string route_code)
    {
      // Returns null for an unknown code; otherwise the route is filled by GetModel before it is
      // returned.
      route route = new route();
      if (!route.Exists(route_code))
        return null;
      route.GetModel(route_code);
      return route;
    }

    private void Place(power_section_equipment data)
    {
      // Records whose route_name does not resolve to a plan linear entity in this model are
      // skipped silently.
      LinearEntity2dInPlan entity = LinearEntityTools.GetLinearEntityFromName(data.route_name, this.Model) as LinearEntity2dInPlan;
      if (entity == null)
        return;
      if (!string.IsNullOrEmpty(data.base_model))
      {
        string path;
        string modeName;
        this.GetpathAndModel(data.base_model, out path, out modeName);
        // Library path is the template folder plus the folder part of base_model. For example,
        // "Lib\Base.dgnlib\Pad" gives "<template>\Lib\Base.dgnlib" and the cell "Pad".
        string libraryPath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + path;
        KSJCell.AttachLibrary(libraryPath);        
        Element baseCell = KSJCell.CreateCellFromLib(modeName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1.0, 1.0, 1.0), true, libraryPath);
        double distanceFromStationString = StationEquationTools.GetDistanceFromStationString(entity, data.equipment_station);
        double AltitudeOfAlignment;
        // Reading .Value on an empty nullable field throws InvalidOperationException, which
        // PersistForState catches.
        LinearPoint linearPointAtThreeDspace = AlignmentUtil.GetLinearPointAtThreeDSpace(entity, distanceFromStationString, data.offset_distance.Value, out AltitudeOfAlignment);
        DPoint3d origin = new DPoint3d(linearPointAtThreeDspace.Coordinates.X, linearPointAtThreeDspace.Coordinates.Y, 0.0);
        
        // 9999 marks a relative height. Altitude 9999 with alignment altitude 100 and relative 2.5
        // gives Z 102.5, while altitude 50 gives Z 50.
        if (Math.Abs(data.altitude.Value - 9999.0) < 0.001)     //海拔值默认按9999处理,此时取相对海拔值计算;其他值取海拔值				
          origin.Z = AltitudeOfAlignment + data.relative_altitude.Value;
        else					      
          origin.Z = data.altitude.Value;
        
	  
        // Rotating about the moved origin turns the cell in place. Degrees become radians, so 90
        // becomes π/2.
        MSUtil.Move(baseCell, origin);
        MSUtil.Rotate(baseCell, RotationMode.AROUND_Z, origin, data.angle_with_route.Value * Math.PI / 180.0);
        if (baseCell != null)
        {
          // The base cell gets only the equipment code, while the equipment cell below also gets
          // equipment_no as its Name.
          new ElectricPrjItemType(baseCell)
          {
            Code = data.equipment_code
          }.Attach();
          baseCell.AddToModel();
        }
        // P0 is read from the base cell after its move and rotation, so the equipment lands on the
        // transformed attachment point.
        DPoint3d origin1 = MSUtil.GetBasePointOfCellByCellName(baseCell, "P0");
        string path1;
        string modeName1;
        this.GetpathAndModel(data.equipment_model, out path1, out modeName1);

        string libraryPath1 = EBDSystem.Instance.DgnlibTempaltePath + "\\" + path1;
        KSJCell.AttachLibrary(libraryPath1);
        Element cell = KSJCell.CreateCellFromLib(modeName1, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1.0, 1.0, 1.0), true, libraryPath1);
        MSUtil.Move(cell, origin1);
        MSUtil.Rotate(cell, RotationMode.AROUND_Z, origin1, data.angle_with_route.Value * Math.PI / 180.0);
        if (cell != null)
        {
          new ElectricPrjItemType(cell)
          {
            Code = data.equipment_code,
            Name = data.equipment_no
          }.Attach();
          cell.AddToModel();
        }
      }
      else
      {
        // Without a base model, the equipment cell itself goes to the station, offset and height
        // point.
        string path;
        string modeName;
        this.GetpathAndModel(data.equipment_model, out path, out modeName);
        string libraryPath = EBDSystem.Instance.DgnlibTempaltePath + "\\" + path;
        KSJCell.AttachLibrary(libraryPath);
        Element cell = KSJCell.CreateCellFromLib(modeName, DPoint3d.Zero, DMatrix3d.Identity, new DPoint3d(1.0, 1.0, 1.0), true, libraryPath);
        double distanceFromStationString = StationEquationTools.GetDistanceFromStationString(entity, data.equipment_station);
        double AltitudeOfAlignment;
        LinearPoint linearPointAtThreeDspace = AlignmentUtil.GetLinearPointAtThreeDSpace(entity, distanceFromStationString, data.offset_distance.Value, out AltitudeOfAlignment);
        DPoint3d origin1 = new DPoint3d(linearPointAtThreeDspace.Coordinates.X, linearPointAtThreeDspace.Coordinates.Y, 0.0);

        if (Math.Abs(data.altitude.Value - 9999.0) < 0.001)     //海拔值默认按9999处理,此时取相对海拔值计算;其他值取海拔值				
          origin1.Z = AltitudeOfAlignment + data.relative_altitude.Value;
        else					        
          origin1.Z = data.altitude.Value;


        MSUtil.Move(cell, origin1);
        MSUtil.Rotate(cell, RotationMode.AROUND_Z, origin1, data.angle_with_route.Value * Math.PI / 180.0);
        if (cell != null)
        {
          new ElectricPrjItemType(cell)
          {
            Code = data.equipment_code,
            Name = data.equipment_no
          }.Attach();
          cell.AddToModel();
        }
      }
    }

    /// <summary>
    /// 通过路径获取文件名和单元
    /// </summary>
    /// <param name="str"></param>
    /// <param name="path"></param>
    /// <param name="modeName"></param>
    public void GetpathAndModel(string str, out string path, out string modeName)
    {
      // The last backslash segment is the cell name, and every occurrence of "\"+name is stripped
      // to get the path. With no backslash, both outputs equal the whole input.
      string[] strArray = str.Split('\\');
      modeName = strArray.Last();
      path = str.Replace("\\" + modeName, "");
    }
  }
}
