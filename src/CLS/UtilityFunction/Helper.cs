/*
 * Decides from a report year whether the 2020 form rules apply, and removes section 1 and 2 rows
 * that no longer belong to a copied version. Is2020Version has overloads for a version, a nullable
 * year and an int, which all end in the int overload. DeleteObsoleteNapr walks each section in
 * PRZ1 and RowIndex order. It deletes rows whose direction code is missing from
 * DbAccess.GetDestinationSave, the uncoded rows that follow such a row, and every row flagged by
 * PRZ2 or PRZ3.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using ERespondent.Entity;
using System.Windows.Forms;
using ERespondent.CLS.Send;
using ERespondent.DAL;
using ERespondent.CLS.Validation;
using Version = ERespondent.Entity.Version;


namespace ERespondent.CLS.UtilityFunction
{
    public static class Helper
    {
        public static bool Is2020Version(Version version)
        {
            return Is2020Version(version.Report.Year);
        }

        public static bool Is2020Version(Int16? year)
        {
            // A null year falls back to 2019, so it never counts as the 2020 form.
            int y = 2019;
            if (year.HasValue)
            {
                y = year.Value;
            }
            return Is2020Version(y);
        }

        public static bool Is2020Version(int year)
        {
            return year >= 2020;
        }

        static readonly int[] ObsoleteNapr = { 1000, 1300, 1604, 1605 };

        /// <summary>
        /// Удаление несуществующих направлений со старой версии справочника
        /// Используется при создании новой копии отчета
        /// </summary>
        /// <param name="version">Версия отчета</param>
        internal static void DeleteObsoleteNapr(Version version)
        {
            DbAccess dbAcc = new DbAccess();
            Boolean hasDeleted = false;

            // Iterating a sorted ToList snapshot lets rows be removed from the live collection
            // inside the loop.
            foreach (Section1_TER itemT1 in version.Section1_TER.ToList().OrderBy(o => o.PRZ1).ThenBy(o => o.RowIndex))
            {
                int kodNapr = itemT1.KodNapr ?? 0;
                // The direction list is queried again for every coded row. Rows with no code, null
                // or 0, never take this branch.
                if(kodNapr != 0 && !dbAcc.GetDestinationSave().Select(ds => ds.CodeDirection).Contains(kodNapr))
                {
                    hasDeleted = true;
                    version.Section1_TER.Remove(itemT1);
                }
                else if(itemT1.PRZ2 == 1 || itemT1.PRZ3 == 1)
                {
                    version.Section1_TER.Remove(itemT1);
                }
                else if (hasDeleted)
                {
                    if (kodNapr == 0)
                        version.Section1_TER.Remove(itemT1);
                    else hasDeleted = false;
                }
            }

            // The flag is reset so that a removal at the end of section 1 does not cascade into
            // section 2.
            hasDeleted = false;

            foreach (Section2_MVT itemT2 in version.Section2_MVT.ToList().OrderBy(o => o.PRZ1).ThenBy(o => o.RowIndex))
            {
                int kodNapr = itemT2.KodNapr ?? 0;
                if (kodNapr != 0 && !dbAcc.GetDestinationSave().Select(ds => ds.CodeDirection).Contains(kodNapr))
                {
                    hasDeleted = true;
                    version.Section2_MVT.Remove(itemT2);
                }
                else if (itemT2.PRZ2 == 1 || itemT2.PRZ3 == 1)
                {
                    version.Section2_MVT.Remove(itemT2);
                }
                else if (hasDeleted)
                {
                    if (kodNapr == 0)
                        version.Section2_MVT.Remove(itemT2);
                    else hasDeleted = false;
                }
            }
        }
    }
}
