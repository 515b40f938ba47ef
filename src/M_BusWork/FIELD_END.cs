namespace M_BusWork
{
    /// <summary>
    /// Класс описывающий часть сообщения с кодом конца
    /// </summary>
    public class FIELD_END : MESSAGEBLOCK
    {
        /// <summary>
        /// результат приема данных
        /// </summary>
        byte Item;

        public FIELD_END()
        {
            Item = 0;
        }

        protected override byte[] GetFieldData()
        {
            return new byte[]{ Item };
        }

        public override void Add(byte b)
        {
            fEmpty= false;
            // Any incoming byte marks the block as filled and closes it, even a wrong one; only
            // fTrueValue tells whether 0x16 arrived.
            fNextEnter = false;
            //если байт от байт перед стоп битами
            if (b == 0x16)
            {
                fTrueValue = true;
                Item = b;
            }
            else
            {
                fTrueValue = false;
            }
        }
    }
}
