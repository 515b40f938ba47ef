namespace M_BusWork
{
    /// <summary>
    /// Поле кадра M-Bus, принимаемое побайтно: Add разбирает очередной байт, флаги показывают,
    /// пусто ли поле, ждёт ли оно ещё байт и верно ли принятое значение.
    /// </summary>
    public class MESSAGEBLOCK
    {
        protected bool fEmpty;
        protected bool fNextEnter;
        protected bool fTrueValue;

        public MESSAGEBLOCK()
        {
            fEmpty = true;
            fNextEnter = true;
            fTrueValue = false;
        }

        /// <summary>
        /// Поле, сразу получившее первый байт.
        /// </summary>
        public MESSAGEBLOCK(byte b) : this()
        {
            Add(b);
        }

        protected virtual byte[] GetFieldData()
        {
            return new byte[0];
        }

        public virtual void Add(byte b)
        {
            fEmpty = false;
            fNextEnter = false;
        }
    }
}
