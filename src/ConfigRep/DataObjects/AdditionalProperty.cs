/*
 * Turns each additional device property of enAdditionPropDev into a display name by passing a
 * fixed key for that member to StringTable.bw. Any value that matches none of the named members
 * yields an empty string instead.
 */
namespace ConfigRep.DataObjects
{
    public class AdditionalProperty
    {
        /// <summary>
        /// The keys are opaque lookups into StringTable; nothing here depends on their numeric
        /// values, only on each member having its own case.
        /// </summary>
        public static string GetNameAdditionProp(enAdditionPropDev en)
        {
            switch (en)
            {
                case enAdditionPropDev.SerialNumbe:
                    return StringTable.bw(-507689996);
                case enAdditionPropDev.DateLastCheck:
                    return StringTable.bw(-507687913);
                case enAdditionPropDev.DateNextCheck:
                    return StringTable.bw(-507687904);
                case enAdditionPropDev.DateInstal:
                    return StringTable.bw(-507687815);
                case enAdditionPropDev.NumbeAgreement:
                    return StringTable.bw(-507687784);
                case enAdditionPropDev.NameDevelop:
                    return StringTable.bw(-507687749);
                case enAdditionPropDev.AdditionID1:
                    return StringTable.bw(-507687716);
                case enAdditionPropDev.AdditionID2:
                    return StringTable.bw(-507687741);
                case enAdditionPropDev.AdditionID3:
                    return StringTable.bw(-507687702);
                case enAdditionPropDev.AdditionID4:
                    return StringTable.bw(-507687663);
                case enAdditionPropDev.AdditionID5:
                    return StringTable.bw(-507687624);
                case enAdditionPropDev.AdditionComment1:
                    return StringTable.bw(-507687633);
                case enAdditionPropDev.Additioncomment2:
                    return StringTable.bw(-507687612);
                // Reached by any integer cast to the enum that has no named member, for example 9
                // through 13.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The first nine members take 0 to 8; AdditionID4 is pinned to 14, so AdditionID5,
        /// AdditionComment1 and Additioncomment2 become 15, 16 and 17, and the values 9 to 13 are
        /// not used.
        /// </summary>
        public enum enAdditionPropDev
        {
            SerialNumbe,
            DateLastCheck,
            DateNextCheck,
            DateInstal,
            NumbeAgreement,
            NameDevelop,
            AdditionID1,
            AdditionID2,
            AdditionID3,
            AdditionID4 = 14,
            AdditionID5,
            AdditionComment1,
            Additioncomment2
        }
    }
}
