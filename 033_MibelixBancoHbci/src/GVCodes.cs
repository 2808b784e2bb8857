/*
 * Lists the transaction codes as an enum whose members carry implicit consecutive integer values,
 * so each code's number comes only from its position in the list. Because the first member is
 * zero, an unassigned or default GVCodes value reads as NONE, and UNKNOWN follows as one. The
 * blank lines and groupings below are layout only and do not reserve or skip any numbers.
 */
namespace Mibelix.Banco.Hbci
{
    /// <summary>
    /// Code values for geschaeftsvorgang types
    /// </summary>
    public enum GVCodes
    {
        //
        // value = 0: none
        // 
        NONE,       // NONE must be first in list!


        
        //
        // value = 1: unknown
        // 
        UNKNOWN,

        
        
        /// <summary>
        /// With NONE at zero and UNKNOWN at one, DKPAE takes the value two; each later member is
        /// one more than the member above it, so HKPAE is three and HIPAES is four.
        /// </summary>
        DKPAE,
        HKPAE,
        HIPAES,
        DKPSP,
        HKPSP,
        HIPSPS,
        DKPSA,
        HKPSA,
        HKTLA,
        HITLAS,
        HKTLF,
        HITLFS,
        HKTSP,
        HITSPS,
        HKAOM,
        HIAOMS,
        HKAUB,
        HIAUBS,
        HKCCS,
        HICCSS,
        HKDAB,
        HIDAB,
        HIDABS,
        HKDAE,
        HIDAE,
        HIDAES,
        HKDAL,
        HIDALS,
        HKDAN,
        HIDAN,
        HIDANS,
        HKEKA,
        HIEKA,
        HIEKAS,
        HKKAN,
        HIKAN,
        HIKANS,
        HKKAU,
        HIKAU,
        HIKAUS,
        HKKAZ,
        HKCAZ,
        HIKAZ,
        HICAZ,
        HIKAZS,
        HICAZS,
        HKKDM,
        HIKDMS,
        HKLAS,
        HILASS,
        HKLSW,
        HICDES,
        HIDSES,
        HICSES,
        HILSWS,
        HKOAN,
        HIOAN,
        HIOANS,
        HKPPD,
        HIPPDS,
        HKPRO,
        HIPRO,
        HIPROS,
        HKQTG,
        HIQTGS,
        HKSAL,
        HISAL,
        HISALS,
        HKSLA,
        HISLAS,
        HKSLE,
        HISLE,
        HISLES,
        HKSPA,
        HISPA,
        HISPAS,
        HKSTP,
        HISTPS,
        HKSUB,
        HISUBS,
        HKTSE,
        HITSE,
        HITSES,
        HKTUA,
        HITUA,
        HITUAS,
        HKTUB,
        HITUB,
        HITUBS,
        HKTUE,
        HITUE,
        HITUES,
        HKTUL,
        HITULS,
        HKUEB,
        HIUEBS,
        HKUMB,
        HIUMBS,
        HKWPD,
        HIWPD,
        HIWPDS,
        HKWPK,
        HIWPK,
        HIWPKS,
        HKWPO,
        HIWPO,
        HIWPOS,
        HKWPR,
        HIWPR,
        HIWPRS,
        HKWPS,
        HIWPS,
        HIWPSS,
        HKWSD,
        HIWSD,
        HIWSDS,
        HKWSO,
        HIWSO,
        HIWSOS,
        HKVVB,


        /// <summary>
        /// Numbering continues straight across the blank lines, so HKIDN is exactly one more than
        /// HKVVB.
        /// </summary>
        HKIDN,
        HKISA,
        HNSHA,
        HNSHK,
        HNHBK,
        HNHBS,
        HNVSK,
        HNVSD,
        HIISA,
        HKSYN,
        HISYN,
        HIUPD,
        HIBPA,
        HIUPA,
        HIRMS,
        HIRMG,
        HIPINS,
        HITANS,
        HITAN,
        HISHV,
        HKTAN,
        HKEND,
        HKTAB,
        HKTSY,

        HKBME,
        HKBSE,
        HKCCM,
        HKCDB,
        HKCDE,
        HKCDL,
        HKCSB,
        HKCSE,
        HKCSL,
        HKCME,
        HKCUM,
        HKDBS,
        HKDMB,
        HKDME,
        HKDSE,
        HKDSL,

        DKBUM,
        DIBUM,
        DKBKD,
        DKBKU,
        DKKAU,
        DKKKA,
        DKKKS,
        DKKKU,
        DIKKU,

        HICUMS,
        HIDMCS,
        HIDMES,
        HIDSCS,
        HIIPZS,

        HKBMB,
        HKBML,
        HKBSL,
        HKCSA,

        HKCDN,
        HKCMB,
        HKCML,
        HKCUB,
        HKCVB,
        HKDDE,
        HKDDN,
        HKDDB,
        HKDDL,
        HKDSB,
        HKDSW,
        HKDMC,
        HKDML,
        HKDSA,
        HKDSC,

        HKEKP,
        HKIPZ,
        HKKIF,
        HKSSP,
        /// <summary>
        /// HIKIM closes the list and holds the highest value; appending new codes after it keeps
        /// every existing number, whereas inserting or removing a member anywhere earlier shifts
        /// all members below that point by one.
        /// </summary>
        HIKIM,


    }
}
