namespace milavan.BIMDesign.DB
{
    /// <summary>A substation; its code is the code of its design file.</summary>
    public class es_station : DbTable<es_station>
    {
        public string ESstationCode;
        public string ESstationName;
        public string rail_point_code;
    }

    /// <summary>Outdoor equipment; the *Type fields are cell paths below the template folder.</summary>
    public class es_equipment : DbTable<es_equipment>
    {
        public string EquipmentId;
        public string EquipmentCode;
        public string EquipmentType;
        public string BaseType;
        public int BaseNum;
        public string SupportFrameType;
        public string ClampType1;
        public string ClampType2;
        public double EquipmentCoordinateX;
        public double EquipmentCoordinateY;
        public double OffsetX;
        public double OffsetY;
        public double Width;
        public double Rotation;
        public string ESstationCode;
    }

    /// <summary>Fence corner (FenceCode "1", "2", ...) or the gate (Name "大门").</summary>
    public class es_site : DbTable<es_site>
    {
        public string FenceId;
        public string FenceCode;
        public string Name;
        public double FenceCoordinateX;
        public double FenceCoordinateY;
        public double Hight;
        public double Width;
        public string DoorType;
        public string ESstationCode;
    }

    /// <summary>Indoor cabinets placed in a room (a named point of the building EquipmentCode).</summary>
    public class es_indoor : DbTable<es_indoor>
    {
        public string CabinetNo;
        public string CabinetName;
        public string CabinetType;
        public string EquipmentCode;
        public string RoomName;
        public double CabinetX;
        public double CabinetY;
        public double InstallH;
        public double InstallAngle;
        public int CabinetCopyNum;
        public double CabinetCopyDirection;
        public double CabinetCopyDistance;
        public string ESstationCode;
    }

    /// <summary>A cable ditch; DitchTypeNo refers to distribute_station_ditch_type.</summary>
    public class es_ditch : DbTable<es_ditch>
    {
        public string DitchNameNo;
        public int DitchTypeNo;
        public string DitchRoom;
        public string DitchIntersected;
        public string RackTypeLeft;
        public double RackStartLeft;
        public double RackDistLeft;
        public double InstallHeightLeft;
        public string RackTypeRight;
        public double RackStartRight;
        public double RackDistRight;
        public double install_height_right;
        public string ESstationCode;
    }

    /// <summary>A node of a ditch side; NodeNo is "ditch-side-index" with side 1 = left.</summary>
    public class es_ditch_node : DbTable<es_ditch_node>
    {
        public string NodeNo;
        public string DitchNameNo;
        public int BeginEnd;
        public double MidX;
        public double MidY;
        public double OffsetX;
        public double OffsetY;
        public int SideType;
        public double radius;
        public string ESstationCode;
    }

    /// <summary>A node of a substation cable; a cable is its rows with the same CableNo, by NodeNo.</summary>
    public class es_cable : DbTable<es_cable>
    {
        public string CableNo;
        public int NodeNo;
        public string CableCode;
        public string NodeName;
        public int NodeType;
        public int node_type;
        public int NodeDirection;
        public int Order;
        public int Layer;
        public double CableDiameter;
        public double Angle;
        public int Direction;
        public int IsSpline;
        public string ESstationCode;
    }
}
