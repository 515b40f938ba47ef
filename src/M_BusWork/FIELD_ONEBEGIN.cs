namespace M_BusWork
{
    /// <summary>
    /// Класс описывающий часть сообщения содержащего начало
    /// </summary>
    public class FIELD_ONEBEGIN : MESSAGEBLOCK
    {
        /// <summary>
        /// результат приема данных
        /// </summary>
        byte Item;

        public FIELD_ONEBEGIN()
        {
            Item = 0;
        }

        /// <summary>
        /// Item starts at 0 here too; the passed byte goes only to the base.
        /// </summary>
        public FIELD_ONEBEGIN(byte oneBegin) : base(oneBegin)
        {
            Item = 0;
        }

        public override void Add(byte b)
        {
            // Any byte other than 0xE5 leaves Item, fEmpty and fTrueValue unchanged, so the block
            // stays empty.
            if (b == 0xE5)
            {
                Item = b;
                fEmpty = false;
                fTrueValue = true;
            }
            fNextEnter = false;
        }
    }
}
