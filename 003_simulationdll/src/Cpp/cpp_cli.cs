#nullable enable
#pragma warning disable CA1401

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Cpp {
   /// <summary>
   ///  Managed structure mirroring native FCS_WP struct for waypoint transfer
   /// </summary>
   public struct FCS_WP_Managed
   {
      // Original fields

      // Original field : ushort
      public ushort WpId;

      // Original field : FCS_EWPType
      public FCS_EWPType Type;

      // Original field : FCS_EWPSubType
      public FCS_EWPSubType SubType;

      // Original field : float
      public float Lat;

      // Original field : float
      public float Lon;

      // Original field : float
      public float AltMslAto;

      // Original field : float
      public float AltAGL;

      // Original field : float
      public float Speed;

      // Original field : float
      public float Radius;

      // Original field : float
      public float LoiterTime;

      // Original field : float
      public float Direction;

      // Original field : ushort
      public ushort Duration;

      // Original field : ushort
      public ushort Capacity;

      // Original field : uint8
      public byte PayloadBF;

      // Original field : float
      public float PayloadIngresLength;

      // Original field : float
      public float PayloadOverlap;
   }

   /// <summary>
   ///  Managed structure mirroring native FCS_WP_LIST struct for waypoint list storage and exchange
   /// </summary>
   public struct FCS_WP_LIST_Managed
   {
      // Original fields

      // Original field : uint16
      public ushort wp_count;

      // Original field : uint8
      public byte srp_count;

      // Original field : uint8
      public byte launch_available;

      // Original field : uint8
      public byte retrans_available;

      // Original field : uint8
      public byte info_available;

      // Original field : uint8
      public byte link_reestablish_available;

      // Original field : FCS_ESRP_Mode
      public FCS_ESRP_Mode srp_mode;

      // Original field : FCS_WP
      public FCS_WP_Managed wp_launch;

      // Original field : FCS_WP
      public FCS_WP_Managed wp_retrans;

      // Original field : FCS_WP
      public FCS_WP_Managed wp_linkreestablish;

      // Original field : FCS_Template
      public FCS_Template_Managed mission_info;

      // Original field : FCS_WP
      public FCS_WP_Managed[] wp_list;

      // Original field : FCS_WP
      public FCS_WP_Managed[] srp_list;
   }

   /// <summary>
   ///  Managed structure mirroring native FCS_WP_Launch struct for launch waypoint exchange
   /// </summary>
   public struct FCS_WP_Launch_Managed
   {
      // Original fields

      // Original field : float
      public float Lat;

      // Original field : float
      public float Lon;

      // Original field : float
      public float TransitionAltitudeAto;

      // Original field : float
      public float GroundLevel;

      // Original field : float
      public float TransitionCone__rad;

      // Original field : float
      public float TransitionDirection__rad;

      // Original field : uint16
      public ushort Duration;
   }

   /// <summary>
   ///  Managed structure mirroring native FCS_AP struct for abort point definition
   /// </summary>
   public struct FCS_AP_Managed
   {
      // Original fields

      // Original field : uint8
      public byte ApId;

      // Original field : float
      public float Lat;

      // Original field : float
      public float Lon;
   }

   /// <summary>
   ///  Managed structure mirroring native FCS_Template struct to exchange mission info
   /// </summary>
   public struct FCS_Template_Managed
   {
      // Original fields

      // Original field : float
      public float PayloadFOV;

      // Original field : float
      public float PayloadTimeOrOverlap;

      // Original field : int16
      public short LinkLossTime;

      // Original field : int16
      public short LinkLossLoiterTime;

      // Original field : float
      public float Declination;

      // Original field : boolean
      public byte isMSL;

      // Original field : uint32
      public uint MissionHash;
   }

   /// <summary>
   ///  Managed structure mirroring native FCS_Init_Values struct for initialization of simulation model
   /// </summary>
   public struct FCS_Init_Values_Managed
   {
      // Original fields

      // Original field : Enum
      public FCS_ACType AircraftType;

      // Original field : float
      public float InitLat;

      // Original field : float
      public float InitLon;

      // Original field : float
      public float InitAltMsl;

      // Original field : float
      public float InitPhi;

      // Original field : float
      public float InitPsi;

      // Original field : float
      public float InitGamma;

      // Original field : float
      public float CameraFOV;

      // Original field : float
      public float AutoStartDuration;

      // Original field : float
      public float RTBHoverDuration;

      // Original field : float
      public float Wind_Direction;

      // Original field : float
      public float Wind_Magnitude;

      public FCS_EOperationMode OperationMode;
   }

   /// <summary>
   ///  Enum mirroring FCS_EWPType for waypoint types
   /// </summary>
   public enum FCS_EWPType
   {
      /// <summary>
      /// Values are set explicitly so each keeps its number. Adding a member must not renumber the
      /// others. FLY_BY = 0 is the default for an unset field.
      /// </summary>
      FLY_BY = 0,
      FLY_OVER = 1,
      DUBIN = 2,
      LOITER = 3,
      SKIP = 4,
      RETRANSITION = 5,
      LAUNCH = 6,
      INTERNAL = 7,
      LINK_REESTABLISH = 8,
   }

   /// <summary>
   ///  Enum mirroring FCS_EWPSubType for waypoint SubTypes
   /// </summary>
   public enum FCS_EWPSubType
   {
      /// <summary>
      /// NO_SUBTYPE = 0 is what a zero-initialized waypoint carries.
      /// </summary>
      NO_SUBTYPE = 0,
      DUBIN_LRL = 1,
      DUBIN_LSL = 2,
      DUBIN_LSR = 3,
      DUBIN_RLR = 4,
      DUBIN_RSL = 5,
      DUBIN_RSR = 6,
      DUBIN_AUTO = 7,
      DUBIN_RIGHT = 8,
      DUBIN_LEFT = 9,
      INTERNAL_ASTART_PSI_MANUAL = 10,
      INTERNAL_TRANSITION_PSI_MANUAL = 11,
      INTERNAL_AERO_RADIUS = 12,
      INTERNAL_COPTER = 13,
      INTERNAL_COMING_HOME_DUBIN = 14,
      INTERNAL_COMING_HOME_LOITER = 15,
      INTERNAL_COPTER_LAND_ASSISTED = 16,
      INTERNAL_AERO_TEARDROP = 17,
      INTERNAL_RETRANSITION_TRACKING = 18,
      INTERNAL_ASTART_PSI_AUTO = 19,
      INTERNAL_TRANSITION_PSI_AUTO = 20,
      INTERNAL_FORCE_FRONT_MOTORS = 21,
      INTERNAL_COPTER_LAND_FORCED = 22,
      INTERNAL_RETRANSITION_NO_TRACKING = 23,
      INTERNAL_RTR_APPROACH = 24,
      INTERNAL_AERO_CH = 25,
      INTERNAL_EAGLE = 26,
      /// <summary>
      /// Numbering jumps from 26 to 30. Casting 27 to 29 to this enum still succeeds but matches no
      /// name.
      /// </summary>
      AUTOSTART_AUTO_HEADING = 30,
      LOITER_TIME = 31,
      LOITER_TO_ALT = 32,
      LOITER_EIGHT = 33,
   }

   /// <summary>
   ///  Enum mirroring FCS_EMissionType for mission type definition
   /// </summary>
   public enum FCS_EMissionType
   {
      /// <summary>
      /// MTYPE_NONE = 0 is the value of mission_type in a default FCS_WPv3_LIST_Managed.
      /// </summary>
      MTYPE_NONE = 0,
      MTYPE_A2A = 1,
      MTYPE_A2B = 2,
      MTYPE_A2AorB = 3,
   }

   /// <summary>
   ///  Enum mirroring FCS_ELandPatternType for landing approach pattern type definition
   /// </summary>
   public enum FCS_ELandPatternType
   {
      /// <summary>
      /// LINEAR_APPROACH = 0 is the default LandingPatternType.
      /// </summary>
      LINEAR_APPROACH = 0,
      CIRCULAR_APPROACH = 1,
   }

   /// <summary>
   /// AC_UNKNOWN is 99, so a zero-initialized FCS_Init_Values_Managed gets AC_QUANTUM, not
   /// AC_UNKNOWN.
   /// </summary>
   public enum FCS_ACType
   {
      AC_QUANTUM = 0,
      AC_TRON = 1,
      AC_TRINITY = 2,
      AC_SCORPION = 3,
      AC_VECTOR = 4,
      AC_TRINITYF90P = 5,
      AC_TRINITYPROTAC = 6,
      AC_VECTOR_SKYNODE = 7,
      AC_SCORPION_SKYNODE = 8,
      AC_TWISTER = 9,
      AC_UNKNOWN = 99,
   }

   // Enum FCS_EOperationMode
   public enum FCS_EOperationMode
   {
      /// <summary>
      /// None = 0 is the OperationMode of an init struct left unset.
      /// </summary>
      None = 0,
      Eco = 1,
      Speed = 2,
      Silent = 3,
   }

   // Enum FCS_ERtrLand
   public enum FCS_ERtrLand
   {
      /// <summary>
      /// LAND_AT_LAUNCH = 0 is the default RtrLandType.
      /// </summary>
      LAND_AT_LAUNCH = 0,
      LAND_AT_REMOTE = 1,
      LAND_AT_EMERGENCY = 2,
   }

   // Enum FCS_ESRP_Mode
   public enum FCS_ESRP_Mode
   {
      /// <summary>
      /// Init = 0 is the default srp_mode.
      /// </summary>
      Init = 0,
      R2Base = 1,
      R2BaseLoop = 2,
      R2BaseLoopBackwards = 3,
      R2BaseLoopForwards = 4,
      R2Start = 5,
      R2StartLand = 6,
      R2Land = 7,
   }
}

namespace Cpp.CLI {
   public partial class CSimInterface : IDisposable
   {
        /// <summary>
        /// Native simulator pointer. Each call that reads it is followed by GC.KeepAlive(this), so
        /// the finalizer cannot run Dispose(false) while native code still works with it.
        /// </summary>
        private unsafe CSim* _impl;
        /// <summary>
        /// Overload for the v3 waypoint list. It passes an extra 0f to SimulationModule that the
        /// FCS_WP_LIST overload does not.
        /// </summary>
        public unsafe List<SimResultManaged> RunSimulation(FCS_WPv3_LIST_Managed waypoints, FCS_Init_Values_Managed initValues, int stepsToSkip)
        {
            List<SimResultManaged> result = SimulationModule.RunSimulation(_impl, waypoints, initValues, stepsToSkip, 0f);
            // Keeps this instance reachable until the native call has returned. Without it, this
            // object could be finalized once _impl has been read.
            GC.KeepAlive(this);
            return result;
        }
        public unsafe List<SimResultManaged> RunSimulation(FCS_WP_LIST_Managed waypoints, FCS_Init_Values_Managed initValues, int stepsToSkip)
        {
           List<SimResultManaged> result = SimulationModule.RunSimulation(_impl, waypoints, initValues, stepsToSkip);
           GC.KeepAlive(this);
           return result;
        }
        /// <summary>
        /// Destroy runs whether disposing is true or false, so the explicit path and the finalizer
        /// path do the same work.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            Destroy();
        }

        /// <summary>
        /// Runs only when Dispose() was not called, since Dispose() suppresses finalization.
        /// </summary>
        ~CSimInterface() => Dispose(false);
        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling Destroy a second time after an explicit Dispose.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
   }
}
