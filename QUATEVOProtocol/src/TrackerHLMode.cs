/*
 * Names the TrackerHLMode settings: off, on, and z1 to z4 variants of all, eta, speed and range.
 * It also names drange and its pairings.
 */
using StiLocalization;

namespace QUATEVOProtocol
{
    public enum TrackerHLMode
    {
        /// <summary>
        /// Members take implicit values from 0 in declared order, so inserting or reordering one
        /// renumbers every later member.
        /// </summary>
        off,
        on,
        z1all,
        z2all,
        z3all,
        z4all,
        z1eta,
        z2eta,
        z3eta,
        z4eta,
        z1speed,
        z2speed,
        z3speed,
        z4speed,
        z1range,
        z2range,
        z3range,
        z4range,
        drange,
        z1eta_drange,
        z2eta_drange,
        z3eta_drange,
        z4eta_drange,
        z1speed_drange,
        z2speed_drange,
        z3speed_drange,
        z4speed_drange,
        z1range_drange,
        z2range_drange,
        z3range_drange,
        z4range_drange,
        z1eta_speed,
        z2eta_speed,
        z3eta_speed,
        z4eta_speed
    }
}
