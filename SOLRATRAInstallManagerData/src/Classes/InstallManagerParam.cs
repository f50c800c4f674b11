/*
 * Flag values naming install options, with composites built as bitwise unions. All = 2|4|8|16|32 =
 * 62, AllSilentWithToast = 63, AllSilentWithoutToast = 127, and ArchonUpdateWithoutToast = 128|64
 * = 192.
 */
using System;

namespace SOLRATRA.InstallManagerData.Classes
{
    [Flags]
    public enum InstallManagerParam
    {
        None = 0,
        Silent = 1,
        Core = 2,
        Display = 4,
        OCControl = 8,
        Peripheral = 16,
        Audio = 32,
        ToastDisable = 64,
		ArchonUpdateWithToast = 128,
		All = Core | Display | OCControl | Peripheral | Audio,
        AllSilentWithToast = Silent | All,
        AllSilentWithoutToast = AllSilentWithToast | ToastDisable,
		ArchonUpdateWithoutToast = ArchonUpdateWithToast | ToastDisable
    }
}
