/*
 * Managed mirrors of the flight-control waypoint data and the simulation output.
 * FCS_WPv3_LIST_Managed nests launch, RTR/land, link-reestablish and mission-info records, and
 * holds SRP and waypoint arrays of FCS_WPv3_Managed. SimResultManaged describes one simulated
 * state and reuses the same type and subtype enums through the EWPType and EWPSubType aliases.
 * Sequential layout keeps the fields in declaration order, and C# structs default to that even
 * without the attribute.
 */
using Cpp;
using System;
using System.Runtime.InteropServices;
using EWPType = Cpp.FCS_EWPType;
using EWPSubType = Cpp.FCS_EWPSubType;

namespace Cpp
{
    // 定义 FCS_WP_RTRLand_Managed 结构体
    [StructLayout(LayoutKind.Sequential)]
    public struct FCS_WP_RTRLand_Managed
    {
        // 枚举类型：FCS_ERtrLand
        public FCS_ERtrLand RtrLandType;

        // 枚举类型：FCS_ELandPatternType
        public FCS_ELandPatternType LandingPatternType;

        // 单字节整型
        public byte LandingPatternID;

        // 单精度浮点数
        public float RTR_Lat;
        /// <summary>
        /// Coordinates are stored as float pairs, one pair for the RTR point and one for the land
        /// point.
        /// </summary>
        public float RTR_Lon;
        public float Land_Lat;
        public float Land_Lon;
        public float RetransitionAltitudeAboveLand;
        public float RTR_GroundLevel;
        public float GroundLevel;
        public float Radius;
        public float Speed;
        public float ap_entry_MinAlt;

        // 单字节整型
        public byte ap_count;

        // 数组
        public FCS_AP_Managed[] approach_list;
    }

    // 定义 FCS_WPv3_LIST_Managed 结构体
    [StructLayout(LayoutKind.Sequential)]
    public struct FCS_WPv3_LIST_Managed
    {
        // 16位无符号整数
        public ushort wp_count;

        // 8位无符号整数，字节大小为1
        public byte srp_count;
        /// <summary>
        /// These availability fields are bytes rather than bool, so each is exactly one byte, where
        /// marshaled bool defaults to four.
        /// </summary>
        public byte launch_available;
        public byte retrans_available;
        public byte info_available;
        public byte link_reestablish_available;

        // 单精度浮点数
        public float va_default;

        // 枚举类型：FCS_EMissionType
        public FCS_EMissionType mission_type;

        // 8位无符号整数
        public byte srp_is_loop;

        // 嵌套结构体：FCS_WP_Launch_Managed
        public FCS_WP_Launch_Managed wp_launch;

        // 嵌套结构体：FCS_WP_RTRLand_Managed
        public FCS_WP_RTRLand_Managed wp_RTRLandAtLaunch;
        /// <summary>
        /// The same RTR/land record type serves launch, remote and each entry of the emergency
        /// array.
        /// </summary>
        public FCS_WP_RTRLand_Managed wp_RTRLandAtRemote;

        // 数组
        public FCS_WP_RTRLand_Managed[] wp_RTRLandAtEmergency;

        // 嵌套结构体：FCS_WPv3_Managed
        public FCS_WPv3_Managed wp_linkreestablish;

        // 嵌套结构体：FCS_Template_Managed
        public FCS_Template_Managed mission_info;

        // 数组
        public FCS_WPv3_Managed[] srp_list;

        // 数组
        public FCS_WPv3_Managed[] wp_list;
    }

    // 定义 FCS_WPv3_Managed 结构体
    [StructLayout(LayoutKind.Sequential)]
    public struct FCS_WPv3_Managed
    {
        // 16位无符号整数
        public ushort WpId;

        // 枚举类型：FCS_EWPType
        public FCS_EWPType Type;

        // 枚举类型：FCS_EWPSubType
        public FCS_EWPSubType SubType;

        // 单精度浮点数
        public float Lat;
        /// <summary>
        /// Waypoint latitude and longitude are float here, while SimResultManaged uses double.
        /// </summary>
        public float Lon;
        public float AltMslAto;
        public float GroundLevel;
        public float Speed;
        public float Radius;
        public float LoiterTime;

        // 16位无符号整数
        public ushort Duration;

        /// <summary>
        /// The unit is carried in the name (radians).
        /// </summary>
        public float Direction__rad;
        public byte PayloadBF;

        // 投弹航路长度 [m]
        public float PayloadIngresLength;

        // 投弹航路重叠 [%]
        public float PayloadOverlap;
    }

    public struct SimResultManaged
    {
        // 双精度浮点数
        public double Lat;
        /// <summary>
        /// Position is kept as double, while all other state values below are float.
        /// </summary>
        public double Lon;

        public float AltMsl;
        public float Phi;
        public float Theta;
        public float Psi;
        public float Gamma;
        public float V_N;
        public float V_E;
        public float V_D;
        public float SOC_battery;
        public float C_autoStart;
        public float C_cruise;
        public float C_transition;
        public float C_retransition;
        public float C_RTBhover;

        // 16位无符号整数
        public ushort WpIndex;

        // 8位无符号整数
        public byte PayloadCommand;

        // 枚举类型：EWPType
        public EWPType wp_type;

        // 枚举类型：EWPSubType
        public EWPSubType wp_subtype_original;

        /// <summary>
        /// Holds a second subtype next to wp_subtype_original, so one result can carry two subtype
        /// values for the same step.
        /// </summary>
        public EWPSubType wp_subtype_dubin;

        // 8位无符号整数
        public byte land_at_home;
    }
}
