/*
 * Fixed-size managed value types for native C++ structs and Windows runtime types, so managed code
 * can hold them and pass pointers to them without touching their members. Each type sets its total
 * byte count through StructLayout Size and declares one private field at offset 0. That field's
 * type (int, long or float) sets the alignment, and the remaining bytes have no managed name.
 * Because the Size values are the only layout these declarations record, each has to agree with
 * its native definition. CSim at the end is the type that CSimInterface points to through _impl.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 60)]
internal struct FCS_WP {
   /// <summary>
   /// The 60 bytes match LIN_FCS_WP below, and the int field gives 4-byte alignment (60 = 15 × 4).
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 12936)]
internal struct FCS_WP_LIST_Bus {
   /// <summary>
   /// The 12936 bytes are 6612 fewer than the 19548 of LIN_FCS_WP_LIST_Bus.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 216)]
internal struct FCS_SensorCombinedBus {
   /// <summary>
   /// The long field makes this 8-byte aligned; 216 = 27 × 8, so no tail padding is added.
   /// </summary>
   private long _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct FCS_Template_Bus {
   /// <summary>
   /// The 24 bytes are the same as MM_Bus below.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 19548)]
internal struct LIN_FCS_WP_LIST_Bus {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct LIN_FCS_W3_WP_Bus {
   /// <summary>
   /// This type is 52 bytes, 8 fewer than the 60-byte LIN_FCS_WP.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 160)]
internal struct LIN_FCS_SRP_Bus {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 60)]
internal struct LIN_FCS_WP {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct LIN_FCS_WP_Launch_Bus {
   /// <summary>
   /// Its 28 bytes match LIN_FCS_WP_LinkReestablish_Bus, declared next.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct LIN_FCS_WP_LinkReestablish_Bus {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 104)]
internal struct LIN_FCS_WP_RTRLand_Bus {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 184)]
internal struct LIN_FCSaero_StateBus {
   /// <summary>
   /// The long field gives 8-byte alignment, and 184 = 23 × 8.
   /// </summary>
   private long _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct MM_Bus {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 64)]
internal struct MM_Dubin {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct MM_Events_Bus {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 56)]
internal struct stHgAFbBBYtDwnPFPnIxWmB {
   /// <summary>
   /// The name is used exactly as declared; the struct is 56 bytes with 4-byte alignment.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 784)]
internal struct tag_ConstB_SIL_3DOF_DLL_T {
   /// <summary>
   /// The long field gives 8-byte alignment; 784 = 98 × 8.
   /// </summary>
   private long _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID {
   /// <summary>
   /// These 16 bytes are the 128 bits of a GUID, the same size as __s_GUID below.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __s_GUID {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost {
   /// <summary>
   /// This type is 8 bytes, the width of one pointer in a 64-bit process; unlike most types here it
   /// has no UnsafeValueType mark.
   /// </summary>
   private long _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost {
   private long _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IUnknown {
   private long _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 152)]
internal struct struct_pTjTrfOJo219Uv88jew1ZG {
   /// <summary>
   /// The float field gives 4-byte alignment, and 152 bytes is room for 38 floats.
   /// </summary>
   private float _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct NativeHandle {
   private long _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 144)]
internal struct struct_2dJMQXG8WvpocRIaYHvdr {
   /// <summary>
   /// This is 144 bytes, 8 fewer than the similar struct above, or 36 floats.
   /// </summary>
   private float _data;
}

[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct B_Chi_dotcontrolloop_SIL_3DOF_DLL_T {
   /// <summary>
   /// At 8 bytes this is the same size as B_Chi_dotcontrolloop_SIL_3DOF_DLL_i_T; each has a 16-byte
   /// DW_ counterpart.
   /// </summary>
   private float _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DW_Chi_dotcontrolloop_SIL_3DOF_DLL_T {
   private int _data;
}

[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct B_Chi_dotcontrolloop_SIL_3DOF_DLL_i_T {
   private float _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DW_Chi_dotcontrolloop_SIL_3DOF_DLL_h_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct B_Distance_Trigger_SIL_3DOF_DLL_T {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DW_Distance_Trigger_SIL_3DOF_DLL_T {
   private long _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_MAIN_MODINGdchi_abs_SIL_3DOF_DLL_T {
   /// <summary>
   /// At 4 bytes, the single float field covers the whole struct.
   /// </summary>
   private float _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct B_MM_SIL_3DOF_DLL_T {
   /// <summary>
   /// Its 28 bytes are the same as the _a_T variant that follows.
   /// </summary>
   private int _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct B_MM_SIL_3DOF_DLL_a_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_PROCEDUREAUTO_WP_AEROSF_Course_SIL_3DOF_DLL_T {
   private float _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 212)]
internal struct B_Procedures_SIL_3DOF_DLL_T {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct DW_Procedures_SIL_3DOF_DLL_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_RateLimiter_SIL_3DOF_DLL_T {
   private float _data;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DW_RateLimiter_SIL_3DOF_DLL_T {
   private int _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct DW_ReferenceModel_SIL_3DOF_DLL_a_T {
   private int _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct DW_ReferenceModel_SIL_3DOF_DLL_c_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_SF_Course_SIL_3DOF_DLL_T {
   private float _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 228)]
internal struct B_SafeReturnPathcalculation_SIL_3DOF_DLL_T {
   /// <summary>
   /// This is 228 bytes, while the _m_T variant below is 332; the two DW_ variants are both 12.
   /// </summary>
   private int _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct DW_SafeReturnPathcalculation_SIL_3DOF_DLL_T {
   private int _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 332)]
internal struct B_SafeReturnPathcalculation_SIL_3DOF_DLL_m_T {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct DW_SafeReturnPathcalculation_SIL_3DOF_DLL_b_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_turn_distance_SIL_3DOF_DLL_T {
   private float _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_turn_distance_SIL_3DOF_DLL_h_T {
   private float _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_dchi_calc_SIL_3DOF_DLL_T {
   private float _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_dchi_calc_opt1_SIL_3DOF_DLL_T {
   private float _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct B_uHzFiltering_SIL_3DOF_DLL_T {
   private float _data;
}

[NativeCppClass]
[UnsafeValueType]
[StructLayout(LayoutKind.Sequential, Size = 296)]
internal struct P_SIL_3DOF_DLL_T_ {
   /// <summary>
   /// The 296 bytes hold room for 74 floats, with 4-byte alignment from the float field.
   /// </summary>
   private float _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct B_Teardropcontroller1_SIL_3DOF_DLL_T {
   private float _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct IEEESingle {
   /// <summary>
   /// At 4 bytes it is the width of one IEEE 754 single-precision value, although the field is
   /// declared as int.
   /// </summary>
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DW_Teardropcontroller1_SIL_3DOF_DLL_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct DW_Time_Trigger_SIL_3DOF_DLL_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct DW_TECSLEVEL_SIL_3DOF_DLL_T {
   private float _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 54480)]
internal struct SIL_3DOF_DLLModelClass {
   /// <summary>
   /// The largest model block here: 54480 = 6810 × 8, with 8-byte alignment from the long field,
   /// and exactly 16 bytes smaller than CSim.
   /// </summary>
   private long _data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS {
   /// <summary>
   /// The 16 bytes are two 8-byte pointers in a 64-bit process.
   /// </summary>
   private long _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct DW_WPNhorspeedcmdgenerationflyover_SIL_3DOF_DLL_T {
   private int _data;
}

[UnsafeValueType]
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct DW_WPNhorspeedcmdgenerationhover_SIL_3DOF_DLL_T {
   private int _data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct DW_WaypointTrackingV206_SIL_3DOF_DLL_T {
   private int _data;
}

namespace Cpp {
   [NativeCppClass]
   [StructLayout(LayoutKind.Sequential, Size = 54496)]
   [UnsafeValueType]
   internal struct CSim {
      /// <summary>
      /// At 54496 bytes, CSim is the block that CSimInterface reaches through _impl, and both
      /// RunSimulation overloads hand that pointer to SimulationModule.
      /// </summary>
      private long _data;
   }
}

namespace CrtImplementationDetails {
   [NativeCppClass]
   [StructLayout(LayoutKind.Sequential, Size = 8)]
   internal struct LanguageSupport {
      /// <summary>
      /// This is 8 bytes with 8-byte alignment from its long field.
      /// </summary>
      private long _data;
   }
}
