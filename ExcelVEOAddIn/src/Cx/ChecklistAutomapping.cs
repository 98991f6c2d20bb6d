/*
 * Holds one mapping from a phase, a UPN and an equipment type to a checklist template name, with
 * UPN_UNSPECIFIED and UPN_WILDCARD as the special UPN values. ToString renders all four fields as
 * one labelled line.
 */
using System;

namespace ExcelVEOAddIn.Cx {
    public class ChecklistAutomapping {
        /// <summary>
        /// Represents no constraint on the UPN
        /// </summary>
        public const int UPN_UNSPECIFIED = 0;

          /// <summary>
          /// Represents matching any UPN
          /// </summary>
        public const int UPN_WILDCARD = -1;

        public string Phase;
        public int UPN;
        public string EquipmentType;
        public string ChecklistTemplateName;

        /// <summary>
        /// Starts with empty strings and no UPN constraint, so no field is null until it is
        /// reassigned.
        /// </summary>
        public ChecklistAutomapping() {
            Phase = "";
            UPN = UPN_UNSPECIFIED;
            EquipmentType = "";
            ChecklistTemplateName = "";
        }

        public string ToString() {
            return String.Format("Phase: {0}; UPN: {1}; EquipmentType: {2}; ChecklistTemplateName: {3}", Phase, UPN,
                                 EquipmentType, ChecklistTemplateName);
        }
    }
}
